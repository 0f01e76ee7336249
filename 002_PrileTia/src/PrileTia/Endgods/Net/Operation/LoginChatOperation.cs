/*
 * Logs into the chat server with the session token and rebuilds the friend and pending-friend
 * lists from the roster. It then fetches friend profiles, account info and leaderboard rank, and
 * reports Success only after all three replies have arrived. Request records the current user id
 * in UID, and every roster and web handler compares it with Manager.UId, ignoring data when they
 * differ. Roster start clears the lists, each roster item adds an id with a null placeholder, and
 * roster end detaches the roster handlers, queues the three requests and joins the public room. An
 * InvalidUsername authentication failure logs out and, once the connection closes, logs in again
 * with the registration flag set.
 */
using System;
using System.Collections.Generic;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Net.Chat;
using PrileTia.Endgods.Net.Chat.Dto;
using PrileTia.Endgods.Net.Leaderboard.Dto;
using PrileTia.Endgods.Net.Result;
using PrileTia.Endgods.Net.Web;
using PrileTia.Endgods.Net.Web.Dto;
using PrileTia.Endgods.UserType;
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
	public class LoginChatOperation : BaseOperation
	{

		/// <summary>
		/// Captured in Request; handlers compare it with Manager.UId so callbacks arriving after
		/// the manager's user id has changed leave the lists alone.
		/// </summary>
		public long UID;
		/// <summary>
		/// One of three completion flags CheckCanDispose waits on; also set directly at roster end
		/// when the roster has no ids.
		/// </summary>
		public bool friendInfoReq = false;
		public bool rankReq = false;
		public bool acctReq = false;
		/// <summary>
		/// Filled from roster items and sent as a single GetProfileInfoRequest at roster end.
		/// </summary>
		public List<long> friendIdList;


		public LoginChatOperation (ServerManager parent) : base (parent)
		{
		}

		public override void Request ()
		{
			Logger.Debug ("LoginChatOperation:Request");
			UID = Manager.UId;

			Manager.ChatClient.OnRosterStartCallback += XMPPRosterStartResult;
			Manager.ChatClient.OnRosterItemCallback += XMPPRosterItemResult;
			Manager.ChatClient.OnRosterEndCallback += XMPPRosterEndResult;
			Manager.ChatClient.OnAuthErrorCallback += XMPPAuthErrorResult;

			Manager.ChatClient.LoginAccount (Manager.Token, ChatClient.RegisteringNewAccount);

			friendIdList = new List<long>();
		}

		/// <summary>
		/// Called after each of the three result handlers, and only the call that finds all flags
		/// true responds. Example: if rank, then profiles, then account info arrive, the first two
		/// calls do nothing and the third responds Success.
		/// </summary>
		private void CheckCanDispose()
		{
			if (rankReq && acctReq && friendInfoReq) {
				Response (ServerResult.Success);
			}
		}

		/// <summary>
		/// Detaches itself, so only the first authentication failure is handled. Only
		/// InvalidUsername leads to a logout and retry; other conditions are logged and nothing
		/// else happens here.
		/// </summary>
		void XMPPAuthErrorResult (ServerResult result, object obj)
		{
			Manager.ChatClient.OnAuthErrorCallback -= XMPPAuthErrorResult;
			Matrix.Xmpp.Sasl.SaslEventArgs authEvent = (Matrix.Xmpp.Sasl.SaslEventArgs)obj;
			Logger.Debug ("LoginChatOperation:AUTH ERROR " + authEvent.Failure.Condition);
			if (authEvent.Failure.Condition == Matrix.Xmpp.Sasl.FailureCondition.InvalidUsername) {
				Manager.ChatClient.OnCloseCallback += XMPPCloseResult;
				Manager.ChatClient.Logout ();
			}
		}

		/// <summary>
		/// The four handlers are removed and then added again, so each stays attached exactly once:
		/// the roster handlers were still subscribed, and the auth handler had detached itself. The
		/// second login passes true for registering.
		/// </summary>
		void XMPPCloseResult (ServerResult result, object obj)
		{
			Logger.Debug ("LoginChatOperation:XMPPCloseResult");
			Manager.ChatClient.OnCloseCallback -= XMPPCloseResult;

			Manager.ChatClient.OnRosterStartCallback -= XMPPRosterStartResult;
			Manager.ChatClient.OnRosterItemCallback -= XMPPRosterItemResult;
			Manager.ChatClient.OnRosterEndCallback -= XMPPRosterEndResult;
			Manager.ChatClient.OnAuthErrorCallback -= XMPPAuthErrorResult;
			Manager.ChatClient.OnRosterStartCallback += XMPPRosterStartResult;
			Manager.ChatClient.OnRosterItemCallback += XMPPRosterItemResult;
			Manager.ChatClient.OnRosterEndCallback += XMPPRosterEndResult;
			Manager.ChatClient.OnAuthErrorCallback += XMPPAuthErrorResult;
			Manager.ChatClient.LoginAccount (Manager.Token, true);
		}

		/// <summary>
		/// A roster arriving means authentication succeeded, so the auth-error handler is no longer
		/// needed. Friends and messages are cleared so the roster rebuilds them from scratch.
		/// </summary>
		void XMPPRosterStartResult (ServerResult result, object obj)
		{
			if(UID == Manager.UId)
			{
				Logger.Debug ("LoginChatOperation::XMPPRosterStartResult:" + result);
				Manager.ChatClient.OnAuthErrorCallback -= XMPPAuthErrorResult;
				Manager.ClearFriendList ();
				Manager.ClearMessageLog ();
			}
			else
			{
				Logger.Debug ("LoginChatOperation::OLD OPERATION? UID did not match!");
			}

		}

		void XMPPRosterItemResult (ServerResult result, object obj)
		{
			if(UID == Manager.UId)
			{
				FriendId f = obj as FriendId;
				Logger.Debug ("LoginChatOperation::XMPPRosterItemResult: " + f.UId);
				if (f.IsPendingFriend) {
					// The profile stays null until GetProfileOtherInfoResult fills it in; pending
					// and confirmed friends are kept in separate maps.
					Manager.PendingAdd [f.UId] = null;
				} else {
					Manager.FriendList [f.UId] = null;
				}
				friendIdList.Add (f.UId);
			}
			else
			{
				Logger.Debug ("LoginChatOperation::OLD OPERATION? UID did not match!");
			}
		}

		void XMPPRosterEndResult (ServerResult result, object obj)
		{
			Logger.Debug ("LoginChatOperation::XMPPRosterEndResult:" + result);
			if(UID == Manager.UId)
			{
				// Resets the shared registration flag so later logins do not register again.
				ChatClient.RegisteringNewAccount = false;
				Manager.ChatClient.OnRosterStartCallback -= XMPPRosterStartResult;
				Manager.ChatClient.OnRosterItemCallback -= XMPPRosterItemResult;
				Manager.ChatClient.OnRosterEndCallback -= XMPPRosterEndResult;

				if (result == ServerResult.Success) {

					// GETTING FRIEND INFO
					if (friendIdList.Count > 0) {
						GetProfileInfoRequest request = new GetProfileInfoRequest ();
						request.UIdList = friendIdList;
						request.Token = Manager.Token;
						Manager.WebClient.QueueRequest<GetProfileInfoRequest, GetProfileInfoResponse> ("GetProfileInfoRequest", request, GetProfileOtherInfoResult, ErrorCallback);
					} else {
						friendInfoReq = true;
					}

					// GETTING ACCT INFO
					GetAccountInfoRequest accountinforequest = new GetAccountInfoRequest ();
					accountinforequest.Token = Manager.Token;
					Manager.WebClient.QueueRequest<GetAccountInfoRequest, GetAccountInfoResponse> ("GetAccountInfoRequest", accountinforequest, GetAccountInfoResult, ErrorCallback);					

					// GETTING RANK
					GetRankRequest rankrequest = new GetRankRequest ();
					rankrequest.LeaderboardType = LeaderboardType.Short_Term;
					rankrequest.UId = Manager.UId;
					Manager.LeaderboardClient.QueueRequest<GetRankRequest, GetRankResponse> ("GetRankRequest", rankrequest, GetRankResult, ErrorCallback);
					

					// Joining the public room is not counted by CheckCanDispose, so Success does
					// not wait for it.
					Manager.JoinRoom(LanguageManager.GetString( APIManager.Instance.MSGID_PublicRoomname)); 

				} else {
					// On roster failure none of the three requests are sent; the operation
					// responds with the failure right away.
					Response (result);
				}
			}
			else
			{
				Logger.Debug ("LoginChatOperation::OLD OPERATION? UID did not match!");
			}
		}

		private void GetAccountInfoResult( GenericWebResponse response)
		{
			GetAccountInfoResponse r = response.Object as GetAccountInfoResponse;
			Logger.Debug ("LoginChatOperation::GetAccountInfoResult:" + r.Result);
			if(UID == Manager.UId)
			{
			
				if (r.Result == ServerResult.Success) {
					Logger.Debug ("GetAccountInfoResult::SUCCESS " + r.userInfo.UId);
					Manager.UserInfo = r.userInfo;
					
				} else {
					// A failure responds early and returns without setting acctReq, so CheckCanDispose
					// does not respond a second time.
					Response (r.Result);
					return;
				}
			}
			else
			{
				Logger.Debug ("LoginChatOperation::OLD OPERATION? UID did not match!");
			}			
			
			// Also reached when UID no longer matches Manager.UId, so a stale reply still counts
			// toward completion.
			acctReq = true;
			CheckCanDispose ();
			
		}

		void GetProfileOtherInfoResult (GenericWebResponse response)
		{
			GetProfileInfoResponse r = response.Object as GetProfileInfoResponse;
			Logger.Debug ("LoginChatOperation::GetProfileOtherInfoResult:" + r.Result);
			if(UID == Manager.UId)
			{
				if (r.Result == ServerResult.Success) {
					for(int i = 0; i < r.ProfileInfoList.Count;i++)
					{
						ProfileInfo profileInfo = r.ProfileInfoList[i];
						// A profile whose id is pending updates the pending entry; any other id is
						// stored as a friend, and presence events held for that id are cleared.
						if (Manager.PendingAdd.ContainsKey(profileInfo.UId)){
							Manager.PendingAdd[profileInfo.UId] = profileInfo;
						} else {
							Manager.FriendList[profileInfo.UId] = profileInfo;
							Manager.ClearPendingPresenceEvent(profileInfo.UId);
						}
					}

				}
			}
			else
			{
				Logger.Debug ("LoginChatOperation::OLD OPERATION? UID did not match!");
			}
			
			// Set even when the request fails, in which case friend profiles stay null.
			friendInfoReq = true;
			CheckCanDispose ();
		}
		
		void GetRankResult (GenericWebResponse response)
		{
			GetRankResponse r = response.Object as GetRankResponse;
			Logger.Debug ("LoginChatOperation::GetRankResult: " + r.Result);
			if(UID == Manager.UId)
			{
				// A failed rank lookup leaves the ranking as it was but still counts as done.
				if (r.Result == ServerResult.Success) {
					Manager.PlayerInfo.Ranking.World = r.Rank.World;
					Manager.PlayerInfo.Ranking.League = r.Rank.League;
				}	
			}
			else
			{
				Logger.Debug ("LoginChatOperation::OLD OPERATION? UID did not match!");
			}	
			rankReq = true;	
			CheckCanDispose ();	
		}
	}
}
