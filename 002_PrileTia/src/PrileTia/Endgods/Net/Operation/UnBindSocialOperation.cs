/*
 * Unbinds the signed-in account from its social login in three chained asynchronous steps. Each
 * step waits on a one-shot handler that detaches itself before acting. The provider's answer
 * supplies the social user id and access token, which go to the web server with the account's own
 * credentials. A provider result other than UnBindSuccess is reported as SERVER_ERROR, and a
 * server failure as the server's own result.
 */
using PrileTia.Endgods.Net.External.Social;
using PrileTia.Endgods.Net.Result;
using PrileTia.Endgods.Net.Web;
using PrileTia.Endgods.Net.Web.Dto;
using PrileTia.Endgods.Net.Web.Enum;

namespace PrileTia.Endgods.Net.Operation
{
	/// <summary>
	/// Unbinds the account from a social network. The provider signs in first to prove the
	/// binding; the account server then drops it, checking the account's own username and
	/// password, and last the game's access on the social network is revoked.
	/// </summary>
	public class UnBindSocialOperation : BaseOperation
	{
		public UnBindSocialOperation (ServerManager parent) : base (parent)
		{
		}

		public ISocialProvider Provider { get; set; }

		public ISocialData Data { get; set; }

		public string Username { get; set; }

		public string Password { get; set; }

		public override void Request ()
		{
			Logger.Debug ("UnBindSocialOperation::Request");
			Provider.OnUnBindAccount += OnUnBindAccount;
			Provider.UnBindingAccount (Data);
		}

		void OnUnBindAccount (ISocialResult result)
		{
			Logger.Debug ("UnBindSocialOperation::OnUnBindAccount:" + result.Result);
			Provider.OnUnBindAccount -= OnUnBindAccount;
			if (result.Result == SocialResult.UnBindSuccess) {
				UnBindExternalAccountRequest request = new UnBindExternalAccountRequest ();
				request.UId = Manager.UId;
				request.UserId = result.UserId;
				request.AccessToken = result.AccessToken;
				// The provider sent to the server is always Facebook, whatever Provider is set.
				request.ExternalProvider = ExternalProvider.Facebook;
				request.Username = Username;
				request.Password = Password;
				Manager.WebClient.QueueRequest<UnBindExternalAccountRequest, UnBindExternalAccountResponse> ("UnBindExternalAccountRequest", request, UnBindSocialResult, ErrorCallback);
			} else {
				Response (ServerResult.SERVER_ERROR);
			}
		}

		void UnBindSocialResult (GenericWebResponse response)
		{
			UnBindExternalAccountResponse r = response.Object as UnBindExternalAccountResponse;
			Logger.Debug ("UnBindSocialOperation::UnBindSocialResult:" + r.Result);
			if (r.Result == ServerResult.Success) {
				// A null UserInfo leaves the cached account info as it was.
				if (r.UserInfo != null) {
					Manager.UserInfo = r.UserInfo;
				}
				// The local Facebook account is cleared before revocation starts, so it is gone
				// even if revocation never answers.
				Manager.ClearFacebookAcc ();
				Provider.OnUnBindAccountResult += OnAccessRevoked;
				Provider.ExternalUnbind ();
			} else {
				Response (r.Result);
			}
		}

		void OnAccessRevoked (ISocialResult result)
		{
			Provider.OnUnBindAccountResult -= OnAccessRevoked;
			// The revoke result is not inspected; once the server has dropped the binding the
			// operation reports Success.
			Response (ServerResult.Success);
		}
	}
}
