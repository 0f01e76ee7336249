/*
 * Second stage shared by the login operations shown. It tags analytics with the user's ids and
 * account type, joins the lobby, then logs into chat, and reports chat's result. Request reads
 * Manager.UserInfo, so UserInfo must be non-null by then. If joining the lobby fails, that result
 * is reported and chat login is skipped. On lobby success the server flag is set as soon as the
 * chat login starts, before its result is known.
 */
using PrileTia.Endgods.Net.Result;
using PrileTia.Endgods.Net.Web;
using PrileTia.Endgods.Net.Web.Dto;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Net.Chat;
using PrileTia.Endgods.Net.Chat.Dto;
using PrileTia.Endgods.Net.Photon.Dto;
using PrileTia.Endgods.UserType;
using PrileTia.Endgods.Preference;
using PrileTia.Endgods.Net.Photon;
using PrileTia.Endgods.Net.Leaderboard.Dto;
using Matrix;
using Matrix.Extensions;
using Matrix.Xml;
using Matrix.Util;
using Matrix.Collections;
using Matrix.Xml.Client;
using Matrix.Xmpp;
using Matrix.Xmpp.Stream;
using Matrix.Xmpp.Caps;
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
	public class LoginCommonOperation : BaseOperation
	{
		public LoginCommonOperation (ServerManager parent) : base (parent)
		{
		}

		public override void Request ()
		{
			
			// Every UserInfo property is read directly, so a null UserInfo throws here.
			global::AnalyticsManager.Instance.SetCustomUserID (Manager.UserInfo.UId.ToString());
			// Facebook and GToken ids are sent to analytics only when they are non-empty; the
			// custom id and account type are always sent.
			if(!string.IsNullOrEmpty(Manager.UserInfo.FbUserId))
			{
				global::AnalyticsManager.Instance.SetFacebookUserID (Manager.UserInfo.FbUserId.ToString());
			}
			if(!string.IsNullOrEmpty(Manager.UserInfo.GTokenId))
			{
				global::AnalyticsManager.Instance.SetGTokenUserID (Manager.UserInfo.GTokenId.ToString());
			}
			global::AnalyticsManager.Instance.SetAccountType (Manager.UserInfo.AccountType.ToString());
			JoinLobbyOperation op = new JoinLobbyOperation (Manager);
			op.Callback += LobbyConnectResult;
			op.Request ();
			
			if (Preferences.HasKey(string.Format("pendingIAPItem{0}",Manager.UId))) {
				IAPOperation iap = new IAPOperation (Manager);
			}
		}

		void LobbyConnectResult (ServerResult result, object param)
		{
			Logger.Debug ("LoginCommonOperation::LobbyConnectResult:" + result);
			// The lobby operation passes itself as param, which lets the handler detach from the
			// right event.
			BaseOperation op = param as BaseOperation;
			op.Callback -= LobbyConnectResult;
			if (result == ServerResult.Success) {
				LoginChatOperation chatOp = new LoginChatOperation (Manager);
				chatOp.Callback += LoginChatResult;
				chatOp.Request ();	
				
				// set login network flags
				global::UISetFlag.SetFlag(Manager.FlagID_Server, true, string.Empty);
				
			} else {
				Response (result);
			}
		}

		/// <summary>
		/// Chat's result, whether success or failure, is the final result of the whole common
		/// stage.
		/// </summary>
		void LoginChatResult (ServerResult result, object param)
		{
			BaseOperation op = param as BaseOperation;
			op.Callback -= LoginChatResult;
			Response (result);
		}
	}
}
