/*
 * Links an external social account to the logged-in user in two stages. The social provider first
 * performs its own sign-in. The returned user id and access token are then sent to the web server
 * together with the manager's UId. A failed provider bind ends with SERVER_ERROR. A successful
 * server reply may replace Manager.UserInfo before the response object is passed to the caller as
 * payload.
 */
using System;

using PrileTia.Endgods.Net.Web;
using PrileTia.Endgods.Net.Web.Dto;
using PrileTia.Endgods.Net.Result;

namespace PrileTia.Endgods.Net.Operation
{
    public class BindSocialOperation : BaseOperation
    {
        public BindSocialOperation(global::PrileTia.Endgods.Net.ServerManager parent  )
            : base(parent)
        {

        }

        public External.Social.ISocialProvider Provider
        {
            get;
            set;
        }

        public External.Social.ISocialData Data
        {
            get;
            set;
            
        }

        public override void Request()
        {
            Logger.Debug("BindSocialOperation::Request");
            // The handler is attached before BindingAccount because FacebookProvider raises the
            // result event synchronously inside that call when a session already exists.
            Provider.OnBindAccountResult += OnBindAccountResult;
            Provider.BindingAccount(Data);
        }

        private void OnBindAccountResult(External.Social.ISocialResult result)
        {
            Logger.Debug("BindSocialOperation::OnBindAccountResult");
            Provider.OnBindAccountResult -= OnBindAccountResult;
            if (result.Result == External.Social.SocialResult.BindSuccess)
            {
                BindExternalAccountRequest request = new BindExternalAccountRequest()
                {
                    UId = Manager.UId,
                    UserId = result.UserId,
                    AccessToken = result.AccessToken,
                };

                Manager.WebClient.QueueRequest<BindExternalAccountRequest, BindExternalAccountResponse>("BindExternalAccountRequest",
                    request, BindSocialResult, ErrorCallback);
            }
            else
            { 
                this.Response(ServerResult.SERVER_ERROR, null);
            }
            
        }

        public void BindSocialResult( GenericWebResponse response)
        {
            BindExternalAccountResponse res = response.Object as BindExternalAccountResponse;
            Logger.Debug("BindSocialOperation::BindSocialResult:" + res.Result);

            if (res.Result == ServerResult.OK)
            {
                // Manager.UserInfo is only replaced when the server actually sent user info.
                if (res.UserInfo != null)
                {
                    Manager.UserInfo = res.UserInfo;
                }                
            }
            this.Response(res.Result,response.Object);
        }
    }
}
