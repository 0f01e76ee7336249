/*
 * Registers a username and password account on the web server. On success it chains a
 * LoginActualOperation with the same credentials, so the caller hears one result for both steps. A
 * failed registration is reported at once and no login is attempted. Otherwise the login's own
 * result, success or not, becomes this operation's result.
 */
using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.Net.Result;
using PrileTia.Endgods.Net.Web;
using PrileTia.Endgods.Net.Web.Dto;

namespace PrileTia.Endgods.Net.Operation
{
	/// <summary>
	/// Creates a username and password account, then signs in with it, which also stores the
	/// login for the next start.
	/// </summary>
	public class RegisterActualOperation : BaseOperation
	{
		public RegisterActualOperation (ServerManager parent) : base (parent)
		{
		}

		public string Username { get; set; }

		public string Password { get; set; }

		public string Email { get; set; }

		public string Nickname { get; set; }

		public string ReferralId { get; set; }

		public override void Request ()
		{
			Logger.Debug ("RegisterActualOperation::Request");
			RegisterActualRequest request = new RegisterActualRequest ();
			request.Username = Username;
			request.Password = Password;
			request.ReferralId = ReferralId;
			request.Nickname = Nickname;
			request.Email = Email;
			// The platform is fixed to Android whatever device runs the code.
			request.Platform = RuntimePlatform.Android;
			Manager.WebClient.QueueRequest<RegisterActualRequest, RegisterActualResponse> ("RegisterActualRequest", request, RegisterActualResult, ErrorCallback);
		}

		void RegisterActualResult (GenericWebResponse response)
		{
			RegisterActualResponse r = response.Object as RegisterActualResponse;
			Logger.Debug ("RegisterActualOperation::RegisterActualResult:" + r.Result);
			if (r.Result == ServerResult.Success) {
				LoginActualOperation op = new LoginActualOperation (Manager);
				op.Username = Username;
				op.Password = Password;
				// The nested operation's callback passes the operation itself as param, which
				// LoginActualResult uses to detach.
				op.Callback += LoginActualResult;
				op.Request ();
			} else {
				Response (r.Result);
			}
		}

		void LoginActualResult (ServerResult result, object param)
		{
			BaseOperation op = param as BaseOperation;
			op.Callback -= LoginActualResult;
			// Only the result is forwarded; any payload from the login is dropped.
			Response (result);
		}
	}
}
