/*
 * Sends the current referral id to the web server and reports the server's result code back
 * through the BaseOperation response queue. Request builds an AddReferralRequest from ReferralId
 * and the manager's session Token and queues it on the web client. AddReferralResult receives the
 * typed response, and transport errors go to the inherited ErrorCallback, which reports
 * SERVER_ERROR.
 */
using System;
using PrileTia.Endgods.Net.Web;
using PrileTia.Endgods.Net.Operation;
using PrileTia.Endgods.Net.Web.Dto;
using PrileTia.Endgods.Net.Result;

namespace Assets.Scripts.WebServer.Net.Operation
{
    public class AddReferralOperation : BaseOperation
    {
        public AddReferralOperation(global::PrileTia.Endgods.Net.ServerManager parent)
            : base(parent)
        {

        }
        /// <summary>
        /// Must be set before Request, which copies it into the outgoing request.
        /// </summary>
        public string ReferralId
        {
            set;
            get;
        }
       

        public override void Request()
        {
            Logger.Debug("AddReferralOperation::Request");

            AddReferralRequest request = new AddReferralRequest()
            {

                ReferralId = this.ReferralId,
                Token = Manager.Token
                
            };


            Manager.WebClient.QueueRequest<AddReferralRequest, AddReferralResponse>("AddReferralRequest",
                request, AddReferralResult, ErrorCallback);
        }

        private void AddReferralResult(GenericWebResponse webResponse)
        {
            AddReferralResponse response = webResponse.Object as AddReferralResponse;

            if (response != null)
            {
                Logger.Debug("AddReferralOperation::AddReferralResult: " + response.Result);
            }
            this.Response(response.Result, null);
        }

    }
}
