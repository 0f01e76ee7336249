/*
 * Request sends the old and new passwords with the session token through the web client.
 * ChangePasswordResult handles answers and the base ErrorCallback handles failures.
 */
using PrileTia.Endgods.Net.Result;
using PrileTia.Endgods.Net.Web;
using PrileTia.Endgods.Net.Web.Dto;

namespace PrileTia.Endgods.Net.Operation
{
	/// <summary>
	/// Changes the account password. The stored login is updated so the next auto-login uses the new
	/// password.
	/// </summary>
	public class ChangePasswordOperation : BaseOperation
	{
		public ChangePasswordOperation (ServerManager parent) : base (parent)
		{
		}

		public string OldPassword { get; set; }

		public string NewPassword { get; set; }

		public override void Request ()
		{
			Logger.Debug ("ChangePasswordOperation::Request");
			ChangePasswordRequest request = new ChangePasswordRequest ();
			request.NewPassword = NewPassword;
			request.Token = Manager.Token;
			request.OldPassword = OldPassword;
			Manager.WebClient.QueueRequest<ChangePasswordRequest, ChangePasswordResponse> ("ChangePasswordRequest", request, ChangePasswordResult, ErrorCallback);
		}

		void ChangePasswordResult (GenericWebResponse response)
		{
			ChangePasswordResponse r = response.Object as ChangePasswordResponse;
			Logger.Debug ("ChangePasswordOperation::ChangePasswordResult:" + r.Result);
			if (r.Result == ServerResult.Success) {
				// This runs only when a stored login exists. The username is read back and saved
				// again beside NewPassword, so the stored pair stays usable; without a stored
				// login nothing is saved.
				if (Manager.HasActualAccount) {
					string username, password;
					Manager.GetActualAccountInfo (out username, out password);
					Manager.SetActualAccountInfo (username, NewPassword);
				}
			}
			// The result and full response are reported whether or not the change succeeded.
			Response (r.Result, r);
		}
	}
}
