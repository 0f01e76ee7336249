/*
 * Sends a username to the web server's password reset call and reports the server's result with
 * the whole response as payload. Only the success path is handled here; call failures go to the
 * inherited ErrorCallback.
 */
using PrileTia.Endgods.Net.Result;
using PrileTia.Endgods.Net.Web;
using PrileTia.Endgods.Net.Web.Dto;

namespace PrileTia.Endgods.Net.Operation
{
	/// <summary>
	/// Asks the account server to mail a password reset to the account's address.
	/// </summary>
	public class ResetPasswordOperation : BaseOperation
	{
		public ResetPasswordOperation (ServerManager parent) : base (parent)
		{
		}

		public string Username { get; set; }

		public override void Request ()
		{
			Logger.Debug ("ResetPasswordOperation::Request");
			ResetPasswordRequest request = new ResetPasswordRequest ();
			// The username is the only field set on the request; no session token is attached.
			request.Username = Username;
			Manager.WebClient.QueueRequest<ResetPasswordRequest, ResetPasswordResponse> ("ResetPasswordRequest", request, ResetPasswordResult, ErrorCallback);
		}

		void ResetPasswordResult (GenericWebResponse response)
		{
			ResetPasswordResponse r = response.Object as ResetPasswordResponse;
			Logger.Debug ("ResetPasswordOperation::ResetPasswordResult:" + r.Result);
			Response (r.Result, r);
		}
	}
}
