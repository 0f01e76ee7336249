/*
 * Posts the guest's chosen username, password, email and referral id, with the current session
 * token, through WebClientJson. The answer reaches UpgradeGuestResult on the frame loop. A
 * transport or HTTP failure goes to ErrorCallback instead.
 */
using PrileTia.Endgods.Net.Result;
using PrileTia.Endgods.Net.Web;
using PrileTia.Endgods.Net.Web.Dto;
using PrileTia.Endgods.UserType;

namespace PrileTia.Endgods.Net.Operation
{
	/// <summary>
	/// Turns the signed-in guest account into a username and password account. On success the new
	/// login replaces the stored guest login.
	/// </summary>
	public class UpgradeGuestOperation : BaseOperation
	{
		public UpgradeGuestOperation (ServerManager parent) : base (parent)
		{
		}

		public string Username { get; set; }

		public string Password { get; set; }

		public string Email { get; set; }

		public string ReferralId { get; set; }

		public override void Request ()
		{
			Logger.Debug ("UpgradeGuestOperation::Request");
			UpgradeGuestRequest request = new UpgradeGuestRequest ();
			request.Username = Username;
			request.Password = Password;
			request.ReferralId = ReferralId;
			request.UserEmail = Email;
			request.Token = Manager.Token;
			// The call goes to ServerAddress/UpgradeGuestRequest, and the body is read as
			// UpgradeGuestResponse. If ErrorCallback returns true after a failure, the same
			// request is queued again.
			Manager.WebClient.QueueRequest<UpgradeGuestRequest, UpgradeGuestResponse> ("UpgradeGuestRequest", request, UpgradeGuestResult, ErrorCallback);
		}

		void UpgradeGuestResult (GenericWebResponse response)
		{
			UpgradeGuestResponse r = response.Object as UpgradeGuestResponse;
			Logger.Debug ("UpgradeGuestOperation::UpgradeGuestResult:" + r.Result);
			// The stored login comes from this operation's properties, not from the answer.
			// Username, Password and Email must therefore stay unchanged between Request and the
			// answer.
			if (r.Result == ServerResult.Success) {
				Manager.SetActualAccountInfo (Username, Password);
				Manager.ClearGuestAccountInfo ();
				Manager.AccountType = AccountType.ActualAccount;
				Manager.UserInfo.Email = Email;
			}
			// Response runs for every result, failures included.
			Response (r.Result, r);
		}
	}
}
