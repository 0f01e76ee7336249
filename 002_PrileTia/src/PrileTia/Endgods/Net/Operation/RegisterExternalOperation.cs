/*
 * Creates a Facebook-bound account through the web server, then sets up the session from the
 * returned token before running a LoginCommonOperation. On failure the server's result is reported
 * and no session state is touched. On success the login's result becomes this operation's result.
 */
using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.Net.Result;
using PrileTia.Endgods.Net.Web;
using PrileTia.Endgods.Net.Web.Dto;
using PrileTia.Endgods.Net.Web.Enum;
using PrileTia.Endgods.Security.Token;
using PrileTia.Endgods.Util;

namespace PrileTia.Endgods.Net.Operation
{
	/// <summary>
	/// Creates an account bound to a Facebook user, named after the Facebook name, and signs in
	/// with it like an external login.
	/// </summary>
	public class RegisterExternalOperation : BaseOperation
	{
		public RegisterExternalOperation (ServerManager parent) : base (parent)
		{
		}

		public string UserId { get; set; }

		public string AccessToken { get; set; }

		public string FBName { get; set; }

		public override void Request ()
		{
			Logger.Debug ("RegisterExternalOperation::Request");
			RegisterExternalRequest request = new RegisterExternalRequest ();
			request.UserId = UserId;
			request.AccessToken = AccessToken;
			// The provider is fixed to Facebook, the Facebook name becomes the nickname and the
			// platform is fixed to Android.
			request.ExternalProvider = ExternalProvider.Facebook;
			request.Nickname = FBName;
			request.Platform = RuntimePlatform.Android;
			Manager.WebClient.QueueRequest<RegisterExternalRequest, RegisterExternalResponse> ("RegisterExternalRequest", request, RegisterExternalResult, ErrorCallback);
		}

		void RegisterExternalResult (GenericWebResponse response)
		{
			RegisterExternalResponse r = response.Object as RegisterExternalResponse;
			Logger.Debug ("RegisterExternalOperation::RegisterExternalResult:" + r.Result);
			if (r.Result == ServerResult.Success) {
				// The user id is read out of the returned token itself, not from a separate
				// response field.
				TokenData td = TokenData.DecodeToken (r.Token);
				Manager.ServerTime.SetServerTime (r.ServerTime.FromIso8601String ());
				Manager.Token = r.Token;
				Manager.UId = td.UId;
				Manager.SetFacebookInfo ();

				// The login is given no properties, so whatever it needs comes from the manager.
				// That is why the token, user id and server time are stored first.
				LoginCommonOperation op = new LoginCommonOperation (Manager);
				op.Callback += LoginCommonResult;
				op.Request ();
			} else {
				Response (r.Result);
			}
		}

		void LoginCommonResult (ServerResult result, object param)
		{
			BaseOperation op = param as BaseOperation;
			op.Callback -= LoginCommonResult;
			Response (result);
		}
	}
}
