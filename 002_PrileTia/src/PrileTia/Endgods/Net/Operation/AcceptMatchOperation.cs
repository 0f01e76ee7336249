/*
 * Asks the Photon server to accept a match by id and reports only failures back through
 * BaseOperation. Request subscribes to the shared PhotonClient response event before queuing the
 * request. The handler filters for the ACCEPT_MATCH response code, because the same event also
 * carries responses meant for other operations.
 */
using System;

using global::PrileTia.Endgods.Net.Result;
using global::PrileTia.Endgods.Net.Photon.Dto;
using global::PrileTia.Endgods.Net.Photon.Enum;

namespace PrileTia.Endgods.Net.Operation
{
    public class AcceptMatchOperation : BaseOperation
    {
        public AcceptMatchOperation(global::PrileTia.Endgods.Net.ServerManager parent)
            : base(parent)
        {

        }

        public long MatchId
        {
            get; set;
        }

        public override void Request()
        {
            Logger.Debug("AcceptMatchOperation::Request");
            AcceptMatchRequest request = new AcceptMatchRequest();
            request.MatchId = MatchId;

            Manager.PhotonClient.OnResponseCallback += AcceptMatchResult;
            Manager.PhotonClient.QueueRequest<AcceptMatchRequest, AcceptMatchResponse>((byte)ClientRequestCode.ACCEPT_MATCH, request, Manager.Token);
        }

        private void AcceptMatchResult(ServerResult result, object param)
        {
            PhotonResponse response = param as PhotonResponse;

            if (response.ResponseCode == ClientResponseCode.ACCEPT_MATCH)
            {
                Manager.PhotonClient.OnResponseCallback -= AcceptMatchResult;
                // A successful accept queues no Response here; only non-OK results reach the
                // caller's Callback.
                if (result != ServerResult.OK)
                {
                    Response( result, param);
                }

            }
        }
    }
}
