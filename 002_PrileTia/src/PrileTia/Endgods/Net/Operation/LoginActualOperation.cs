/*
 * Logs in with a username and password through the web client, then hands off to
 * LoginCommonOperation for the shared post-login steps. Request sends a LoginActualRequest marked
 * as Android. On success, the returned token is decoded to get the user id. Server time, token, id
 * and the account credentials are then stored on the manager, and a LoginCommonOperation runs
 * whose result becomes this operation's result. A failed login reports the server's result
 * directly, and transport errors go to the base ErrorCallback.
 */
using System;
using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.Net.Chat;
using PrileTia.Endgods.Net.Chat.Dto;
using PrileTia.Endgods.Net.External.Authen;
using PrileTia.Endgods.Net.Leaderboard.Dto;
using PrileTia.Endgods.Net.Result;
using PrileTia.Endgods.Net.Web;
using PrileTia.Endgods.Net.Web.Dto;
using PrileTia.Endgods.Net.Web.Enum;
using PrileTia.Endgods.Preference;
using PrileTia.Endgods.Security.Token;
using PrileTia.Endgods.UserType;
using PrileTia.Endgods.Util;
using Matrix;
using Matrix.Extensions;
using Matrix.Xml;
using Matrix.Util;
using Matrix.Collections;
using Matrix.Xml.Client;
using Matrix.Xmpp;
using Matrix.Xmpp.Stream;
using Matrix.Xmpp.Sasl;
using Matrix.Xmpp.Client;
using Matrix.Xmpp.Roster;
using Matrix.Xmpp.XHtmlIM;
using Matrix.Xmpp.PrivateStorage;
using Matrix.Xmpp.InstantMessaging;
using Matrix.Xmpp.DiscoNoSql;
using Matrix.Xmpp.MucNoSql;

namespace PrileTia.Endgods.Net.Operation
{
	public class LoginActualOperation : BaseOperation
	{
		public string Username { get; set; }
		public string Password { get; set; }

		public LoginActualOperation (ServerManager parent) : base (parent)
		{
		}

		public override void Request ()
		{
			Logger.Debug ("LoginActualOperation::Request");
			LoginActualRequest request = new LoginActualRequest ();
			request.Username = Username;
			request.Password = Password;
			request.Platform = RuntimePlatform.Android;
			Manager.WebClient.QueueRequest<LoginActualRequest, LoginActualResponse> ("LoginActualRequest", request, LoginAccountResult, ErrorCallback);
		}

		void LoginAccountResult (GenericWebResponse response)
		{
			Logger.Debug ("LoginActualOperation::LoginAccountResult");
			LoginActualResponse r = (LoginActualResponse)response.Object;
			if (r.Result == ServerResult.Success) {
				// The token is decoded only to read UId; the raw token string is kept on the
				// manager so later requests can send it.
				TokenData td = TokenData.DecodeToken (r.Token);
				// The server time arrives as an ISO 8601 string and is parsed before it is stored.
				Manager.ServerTime.SetServerTime (r.ServerTime.FromIso8601String ());
				Manager.Token = r.Token;
				Manager.UId = td.UId;
				Manager.SetActualAccountInfo (Username, Password);

				LoginCommonOperation op = new LoginCommonOperation (Manager);
				// The callback is attached before Request so that the common stage's result
				// reaches LoginCommonResult.
				op.Callback += LoginCommonResult;
				op.Request ();
			} else {
				Response (r.Result);
			}
		}

		void LoginCommonResult (ServerResult result, object param)
		{
			// The common operation passes itself as param, which is how the handler finds the
			// event to detach from.
			LoginCommonOperation op = param as LoginCommonOperation;
			op.Callback -= LoginCommonResult;
			Response (result);
		}
	}
}
