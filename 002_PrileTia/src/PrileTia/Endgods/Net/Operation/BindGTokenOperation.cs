/*
 * Binds a GToken id to the current session by sending GTokenBindRequest with GTokenId and the
 * manager Token through the web client, then reports the server result through Response with no
 * payload.
 */
using System;

using PrileTia.Endgods.Net.Web;
using PrileTia.Endgods.Net.Web.Dto;
using PrileTia.Endgods.Net.Result;

namespace PrileTia.Endgods.Net.Operation
{
    public class BindGTokenOperation : BaseOperation
    {
        public BindGTokenOperation(global::PrileTia.Endgods.Net.ServerManager parent)
            : base(parent)
        {
        }

        public string GTokenId
        {
            set;
            get;
        }

        public override void Request()
        {
            Logger.Debug("BindGTokenOperation::Request");

            GTokenBindRequest request = new GTokenBindRequest()
            {
                GTokenId = this.GTokenId,
                Token = Manager.Token
            };


            Manager.WebClient.QueueRequest<GTokenBindRequest, GTokenBindResponse>("GTokenBindRequest",
                request, BindGTokenResult, ErrorCallback);
        }

        private void BindGTokenResult(GenericWebResponse res)
        {
            // A direct cast rather than 'as', so a response object of another type throws
            // InvalidCastException instead of yielding null.
            GTokenBindResponse response = (GTokenBindResponse)res.Object;
            Logger.Debug("BindGTokenOperation::BindGTokenResult: " + response.Result);

            this.Response(response.Result, null);
        }
    }
}
