/*
 * Request sends the new address, nickname, password and session token through the web client.
 * ChangeEmailResult takes answers and the base ErrorCallback takes failures. The result updates
 * the locally cached user info before it is reported.
 */
using PrileTia.Endgods.Net.Result;
using PrileTia.Endgods.Net.Web;
using PrileTia.Endgods.Net.Web.Dto;

namespace PrileTia.Endgods.Net.Operation
{
	/// <summary>
	/// Changes the account's e-mail address, which then needs verifying again.
	/// </summary>
	public class ChangeEmailOperation : BaseOperation
	{
		public ChangeEmailOperation (ServerManager parent) : base (parent)
		{
		}

		public string Email { get; set; }

		public string Nickname { get; set; }

		public string Password { get; set; }

		public override void Request ()
		{
			Logger.Debug ("ChangeEmailOperation::Request");
			ChangeEmailRequest request = new ChangeEmailRequest ();
			request.NewEmail = Email;
			request.Username = Nickname;
			request.Token = Manager.Token;
			request.Password = Password;
			Manager.WebClient.QueueRequest<ChangeEmailRequest, ChangeEmailResponse> ("ChangeEmailRequest", request, ChangeEmailResult, ErrorCallback);
		}

		void ChangeEmailResult (GenericWebResponse response)
		{
			ChangeEmailResponse r = response.Object as ChangeEmailResponse;
			Logger.Debug ("ChangeEmailOperation::ChangeEmailResult:" + r.Result);
			// Only a successful change touches the cache: the address is stored and marked
			// unverified. The whole response goes out as the payload either way.
			if (r.Result == ServerResult.Success) {
				Manager.UserInfo.Email = Email;
				Manager.UserInfo.EmailVerified = false;
			}
			Response (r.Result, r);
		}
	}
}
