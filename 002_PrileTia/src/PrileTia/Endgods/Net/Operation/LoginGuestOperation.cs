/*
 * Logs in as a guest with a numeric user id and password through the web client, marked as
 * Android. On success the token, decoded user id and server time are stored on the manager, and a
 * LoginCommonOperation finishes the login; its result is reported as this operation's result. A
 * failed guest login reports the server's result directly.
 */
using System;
using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.Net.Result;
using PrileTia.Endgods.Net.Web;
using PrileTia.Endgods.Net.Web.Dto;
using PrileTia.Endgods.Net.Web.Enum;
using PrileTia.Endgods.Security.Token;
using PrileTia.Endgods.UserType;
using PrileTia.Endgods.Util;

namespace PrileTia.Endgods.Net.Operation
{
	public class LoginGuestOperation : BaseOperation
	{
		public LoginGuestOperation (ServerManager parent) : base (parent)
		{
		}

		/// <summary>
		/// Sent as the guest id; after login, Manager.UId is taken from the decoded token, not from
		/// this property.
		/// </summary>
		public long UId { get; set; }

		public string Password { get; set; }

		public override void Request ()
		{
			Logger.Debug ("LoginGuestOperation::Request");
			LoginGuestRequest request = new LoginGuestRequest ();
			request.UId = UId;
			request.Password = Password;
			request.Platform = RuntimePlatform.Android;
			Manager.WebClient.QueueRequest<LoginGuestRequest, LoginGuestResponse> ("LoginGuestRequest", request, LoginAccountResult, ErrorCallback);
		}

		void LoginAccountResult (GenericWebResponse response)
		{
			LoginGuestResponse r = response.Object as LoginGuestResponse;
			Logger.Debug ("LoginGuestOperation::LoginAccountResult:" + r.Result);
			if (r.Result == ServerResult.Success) {
				// The decoded token is the source of the user id that the later login stages read
				// from the manager.
				TokenData td = TokenData.DecodeToken (r.Token);
				Manager.ServerTime.SetServerTime (r.ServerTime.FromIso8601String ());
				Manager.Token = r.Token;
				Manager.UId = td.UId;

				LoginCommonOperation op = new LoginCommonOperation (Manager);
				op.Callback += LoginCommonResult;
				op.Request ();
			} else {
				Response (r.Result);
			}
		}

		void LoginCommonResult (ServerResult result, object param)
		{
			LoginCommonOperation op = param as LoginCommonOperation;
			op.Callback -= LoginCommonResult;
			Response (result);
		}
	}
}
