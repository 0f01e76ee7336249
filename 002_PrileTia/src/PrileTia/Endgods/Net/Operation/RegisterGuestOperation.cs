using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.Net.Result;
using PrileTia.Endgods.Net.Web;
using PrileTia.Endgods.Net.Web.Dto;
using PrileTia.Endgods.Security.Token;

namespace PrileTia.Endgods.Net.Operation
{
	/// <summary>
	/// Creates a guest account with a nickname and signs in with it. The token the server returns is
	/// the guest's password too: the user id read from it and the token are stored as the guest
	/// login, then the guest login runs.
	/// </summary>
	public class RegisterGuestOperation : BaseOperation
	{
		public RegisterGuestOperation (ServerManager parent) : base (parent)
		{
		}

		public string Nickname { get; set; }

		public override void Request ()
		{
			Logger.Debug ("RegisterGuestOperation::Request");
			RegisterGuestRequest request = new RegisterGuestRequest ();
			request.Nickname = Nickname;
			request.Platform = RuntimePlatform.Android;
			Manager.WebClient.QueueRequest<RegisterGuestRequest, RegisterGuestResponse> ("RegisterGuestRequest", request, RegisterGuestResult, ErrorCallback);
		}

		void RegisterGuestResult (GenericWebResponse response)
		{
			RegisterGuestResponse r = response.Object as RegisterGuestResponse;
			Logger.Debug ("RegisterGuestOperation::RegisterGuestResult:" + r.Result);
			if (r.Result == ServerResult.Success) {
				TokenData td = TokenData.DecodeToken (r.Token);
				Manager.SetGuestAccountInfo (td.UId, r.Token);

				LoginGuestOperation op = new LoginGuestOperation (Manager);
				op.UId = td.UId;
				op.Password = r.Token;
				op.Callback += LoginGuestResult;
				op.Request ();
			} else {
				Response (r.Result);
			}
		}

		void LoginGuestResult (ServerResult result, object param)
		{
			BaseOperation op = param as BaseOperation;
			op.Callback -= LoginGuestResult;
			Response (result);
		}
	}
}
