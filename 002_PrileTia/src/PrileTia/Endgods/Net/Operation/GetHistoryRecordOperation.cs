/*
 * Requests this player's history record over Photon, keyed by Manager.UId, and forwards the whole
 * payload to Response once the matching reply arrives.
 */
using PrileTia.Endgods.Net.Result;
using PrileTia.Endgods.Net.Photon.Dto;
using PrileTia.Endgods.Net.Photon.Enum;

namespace PrileTia.Endgods.Net.Operation
{
	/// <summary>
	/// Fetches this player's levels and completed stages, for the player data cache.
	/// </summary>
	public class GetHistoryRecordOperation : BaseOperation
	{
		public GetHistoryRecordOperation (ServerManager server) : base (server)
		{
		}

		public override void Request ()
		{
			Logger.Debug("GetHistoryRecordOperation::Request");
			HistoryRecordRequest req = new HistoryRecordRequest();
			req.UId = Manager.UId;
			Manager.PhotonClient.OnResponseCallback += GetHistoryRecordResult;
			Manager.PhotonClient.QueueRequest<HistoryRecordRequest,HistoryRecordResponse>((byte)ClientRequestCode.GetHistoryRecordRequest, req, Manager.Token);
		}

		private void GetHistoryRecordResult(ServerResult result,object param)
		{
			PhotonResponse response = param as PhotonResponse;
			// The handler is detached only on a GetHistoryRecordResponse, so replies to other
			// operations leave it waiting. Detaching here also stops a later reply with this code
			// from reaching this finished operation.
			if(response.ResponseCode == ClientResponseCode.GetHistoryRecordResponse)
			{
				Manager.PhotonClient.OnResponseCallback -= GetHistoryRecordResult;
				Response(result, response.Payload);
			}
		}
	}
}
