/*
 * Logs in with a GToken id plus optional Facebook id, username, nickname and email. The request is
 * marked as Android and sent through the web client. On success the token is decoded to get the
 * user id, and token, id and server time are stored on the manager. A LoginCommonOperation then
 * runs, and its result becomes this operation's result. On failure the server's result is reported
 * directly, with no common stage.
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
	public class LoginGTokenOperation : BaseOperation
	{

		public LoginGTokenOperation (ServerManager parent) : base (parent)
		{
		}
		
		public string GTokenId { get; set; }
		public string FbId { get; set; }
		/// <summary>
		/// May be null; LoginExternalOperation passes null and relies on the GoPlay profile fields.
		/// </summary>
		public string Username { get; set; }


		/// <summary>
		/// Not copied into the request; Request sends only the other five fields.
		/// </summary>
		[System.Obsolete("Use GoPlay UnitySDK to register so no longer need password")]
		public string Password { get; set; }

		public string Nickname { get; set; }
		public string Email { get; set; }

		public override void Request ()
		{
			Logger.Debug ("LoginGTokenOperation::Request");
			GTokenLoginRequest request = new GTokenLoginRequest ();
			request.GTokenId = GTokenId;
			request.FbId = FbId;
			request.Username = Username;
			request.Nickname = Nickname;
			request.Email = Email;
			request.Platform = RuntimePlatform.Android;
			Manager.WebClient.QueueRequest<GTokenLoginRequest, GTokenLoginResponse> ("GTokenLoginRequest", request, LoginGTokenResult, ErrorCallback);
		}

		private void LoginGTokenResult (GenericWebResponse res)
		{
			GTokenLoginResponse r = (GTokenLoginResponse)res.Object;
			Logger.Debug ("LoginGTokenOperation::LoginGTokenResult: "+r.Result);
			if (r.Result == ServerResult.Success) {
				// As in the other logins, the decoded token supplies UId, and the raw token is
				// kept for later requests.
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

		/// <summary>
		/// The common operation passes itself as param so the handler can detach from it.
		/// </summary>
		void LoginCommonResult (ServerResult result, object param)
		{
			LoginCommonOperation op = param as LoginCommonOperation;
			op.Callback -= LoginCommonResult;
			Response (result);
		}
	}
}
