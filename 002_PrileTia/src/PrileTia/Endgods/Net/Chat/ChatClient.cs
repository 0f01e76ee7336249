/*
 * Wraps an XMPP client connection in a Unity component and turns its protocol events into
 * game-level callbacks. Awake builds the client and its roster, presence, multi-user-chat and
 * discovery managers, and wires every handler, so it has to run before LoginAccount or
 * RegisterNewAccount opens the connection. Incoming presences and messages are sorted by type and
 * subject, and each case is forwarded through DoCallback to whichever ServerCallback property the
 * caller has set. Outgoing friend, chat and room requests build their addresses from numeric user
 * IDs or room names. ServerOnline and ProfileHash are shared state that is reset when the
 * connection closes.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using PrileTia.Endgods.Net.Result; 
using Matrix;
using Matrix.Xml;
using Matrix.Xmpp;
using Matrix.Xmpp.Roster;
using Matrix.Xmpp.Client;
using Matrix.Xmpp.Sasl;
using Matrix.Xmpp.Register;
using Matrix.Xmpp.XData;
using Matrix.Xmpp.Muc;
using Matrix.Xmpp.Muc.User;
using Matrix.Xmpp.Delay;
using Matrix.Xmpp.Disco;
using Matrix.Xmpp.XHtmlIM;
using Matrix.License;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Security.Token;
using PrileTia.Endgods.Net.Chat.Dto;
using PrileTia.Endgods.Net.Util;

namespace PrileTia.Endgods.Net.Chat
{
	public class ChatClient : MonoBehaviour
	{
		//---------------------------------------
		private const string LICENSE = "MATRIX_LICENSE_KEY_PLACEHOLDER";
		//--------------------------------------- 
        private XmppClient client;
		/// <summary>
		/// Helper managers constructed in Awake over the same client instance.
		/// </summary>
		private RosterManager rosterMgr;
		private PresenceManager presenceMgr;
		private MucManager mucMgr;
		private DiscoManager discoMgr;
		//---------------------------------------
		public static bool RegisteringNewAccount = false;
		/// <summary>
		/// Set true by HandleOnLogin or HandleOnRegister, and false in Awake, on close and on
		/// Logout; LoginAccount and RegisterNewAccount return early while it is true.
		/// </summary>
		public bool ServerOnline {
			get;
			set;
		}
		/// <summary>
		/// Invoked on a connection error just before Logout, which then sets this property to null,
		/// so it has to be assigned again before the next login.
		/// </summary>
		public ServerCallback OnErrorCallBack {
			get;
			set;
		}
		/// <summary>
		/// Called with SUCCESS from HandleOnRegister or with ERROR from HandleOnRegisterError,
		/// always with a null parameter.
		/// </summary>
		public ServerCallback OnRegisterCallback {
			get;
			set;
		}
		public ServerCallback OnLoginCallback {
			get;
			set;
		}
		/// <summary>
		/// The roster callbacks fire as start, then one item per roster entry carrying a FriendId,
		/// then end.
		/// </summary>
		public ServerCallback OnRosterStartCallback {
			get;
			set;
		}
		public ServerCallback OnRosterItemCallback {
			get;
			set;
		}
		public ServerCallback OnRosterEndCallback {
			get;
			set;
		}
		/// <summary>
		/// Receives a ChatLogEntry whose Sender is only the user part of the sender's JID.
		/// </summary>
		public ServerCallback OnIncomingChatMessageCallback {
			get;
			set;
		}
		/// <summary>
		/// Receives a ChatLogEntry whose Sender is the full sender JID as a string, not just its
		/// user part.
		/// </summary>
		public ServerCallback OnIncomingRoomMessageCallback {
			get;
			set;
		}
		public ServerCallback OnGetChatRoomsCallback {
			get;
			set;
		}
		/// <summary>
		/// The friend request, accept, reject, remove, online and offline callbacks receive the
		/// sender's user part as a string.
		/// </summary>
		public ServerCallback OnIncomingFriendRequestCallback {
			get;
			set;
		}
		public ServerCallback OnIncomingFriendRemoveCallback {
			get;
			set;
		}
		public ServerCallback OnIncomingFriendReqAcceptCallback {
			get;
			set;
		}
		public ServerCallback OnIncomingFriendReqRejectCallback {
			get;
			set;
		}
		public ServerCallback OnIncomingFriendFBAddCallback {
			get;
			set;
		}
		public ServerCallback OnIncomingFriendOnlineCallback {
			get;
			set;
		}
		public ServerCallback OnIncomingFriendOfflineCallback {
			get;
			set;
		}
		/// <summary>
		/// Most of the PvP callbacks receive a FriendPvpRequest; the reset-series callback receives
		/// the sender's user part instead.
		/// </summary>
		public ServerCallback OnIncomingFriendPvpReceiveCallback {
			get;
			set;
		}
		public ServerCallback OnIncomingFriendPvpInviteCallback {
			get;
			set;
		}
		public ServerCallback OnIncomingFriendPvpCancelCallback {
			get;
			set;
		}
		public ServerCallback OnIncomingFriendPvpAcceptCallback {
			get;
			set;
		}
		public ServerCallback OnIncomingFriendPvpRejectCallback {
			get;
			set;
		}
		public ServerCallback OnIncomingFriendPvpResetSeriesCallback {
			get;
			set;
		}
		/// <summary>
		/// Receives the message body string as its parameter.
		/// </summary>
		public ServerCallback OnIncomingPvpRejectCallback {
			get;
			set;
		}
		/// <summary>
		/// Receives only the message subject, for example "Team_Kick".
		/// </summary>
		public ServerCallback OnIncomingTeamMessageCallback {
			get;
			set;
		}
		public ServerCallback OnAuthErrorCallback {
			get;
			set;
		}
		public ServerCallback OnCloseCallback {
			get;
			set;
		}
		/// <summary>
		/// Keyed by long; this class only creates it in Awake and replaces it with an empty
		/// dictionary on close.
		/// </summary>
		public Dictionary<long,ProfileInfo> ProfileHash {
			get;
			set;
		}
		/// <summary>
		/// Supplies the timestamp for chat and room messages that carry no delay element, so it has
		/// to be assigned before such messages arrive.
		/// </summary>
		public ServerTime ServerTime;
		//---------------------------------------
		public string XmppDomain = "chat.example";
		public string XmppChatroomDomain = "conference.chat.example";
		/// <summary>
		/// Copied into client.Hostname only in Awake; a value set after Awake does not reach the
		/// client.
		/// </summary>
		public string ServerAddress;
		public string DevServerAddress;

		
		#region LifeCycle
		/// <summary>
		/// The license is set before the XmppClient is constructed, and SRV lookup is turned off so
		/// the client connects to the host name as given.
		/// </summary>
		public void Awake(){
			Logger.Debug("ChatClient::Awake");

			// Set Matrix license
			LicenseManager.SetLicense(LICENSE);

			ServerOnline = false;
			ProfileHash = new Dictionary<long, ProfileInfo>();
			
			client = new XmppClient();
			client.RegisterNewAccount = false;
			client.ResolveSrvRecords = false;
			client.Hostname = ServerAddress;
			client.XmppDomain = XmppDomain;

			// Client Connection event
			client.OnAuthError += HandleOnAuthError;
			client.OnError += HandleOnError;
			client.OnLogin += HandleOnLogin;
			client.OnClose += HandleOnClose;

			// Roster Events
			client.OnRosterStart += HandleOnRosterStart;
			client.OnRosterItem += HandleOnRosterItem;
			client.OnRosterEnd += HandleOnRosterEnd;

			// Register Events
			client.OnRegister += HandleOnRegister;
			client.OnRegisterError += HandleOnRegisterError;
			client.OnRegisterInformation += HandleOnRegisterInformation;

			// Message Events
			client.OnMessage += HandleOnMessage;
			client.OnPresence += HandleOnPresence;

			client.OnSendXml += HandleOSendXml;
			client.OnReceiveXml += HandleOnReceiveXml;
			
			// The managers are created after the client handlers are attached; the discovery
			// result handler is attached to the disco manager rather than to the client.
			rosterMgr = new RosterManager(client);
			presenceMgr = new PresenceManager(client);
			mucMgr = new MucManager(client);
			discoMgr = new DiscoManager(client);
			discoMgr.OnDiscoItemsResult += HandleDiscoItemsResult;
		}
		
		/// <summary>
		/// A callback that was never set is skipped, so the caller only handles the events it cares
		/// about.
		/// </summary>
		private void DoCallback(ServerCallback callback, ServerResult result, object param){
			if(callback != null){
				callback(result, param);
			}
		}
		
		private void HandleOSendXml(object sender, TextEventArgs e){
		}

		private void HandleOnReceiveXml(object sender, TextEventArgs e){
		}
		
		/// <summary>
		/// Reports the SASL failure condition; unlike HandleOnError, this handler does not log out.
		/// </summary>
		private void HandleOnAuthError(object sender, SaslEventArgs e) {
			Logger.Warn("ChatClient::HandleOnAuthError::" + e.Failure.Condition.ToString());
			DoCallback(OnAuthErrorCallback, ServerResult.ERROR, e);
		}
		
		/// <summary>
		/// Logs the message and stack trace, notifies the caller, then Logout closes the connection
		/// and clears several callbacks, including this one.
		/// </summary>
		private void HandleOnError(object sender, ExceptionEventArgs e){
			Logger.WarnFormat("ChatClient::HandleOnError: {0}", e.Exception.Message);
			Logger.WarnFormat("ChatClient::HandleOnError: {0}", e.Exception.StackTrace);
			DoCallback(OnErrorCallBack, ServerResult.ERROR, e);
			Logout();
		}
		
		/// <summary>
		/// Unsubscribe, Unsubscribed, Probe, Error and Invisible presences are ignored. Room
		/// presences of type Available also reach the online callback, with the room name as the
		/// user part.
		/// </summary>
		private void HandleOnPresence(object sender, PresenceEventArgs e) {
			Logger.DebugFormat("ChatClient::HandleOnPresence: {0} | {1}",e.Presence.Type, e.Presence.From);
			PresenceType pType = e.Presence.Type;
			switch(pType)
			{
			case PresenceType.Available:
				DoCallback(OnIncomingFriendOnlineCallback, ServerResult.SUCCESS, e.Presence.From.User);
				// A presence carrying the room-created status is answered with an instant-room
				// request, which under the multi-user-chat standard accepts the default room
				// configuration.
				if(e.Presence.MucUser != null && e.Presence.MucUser.HasStatus(StatusCode.RoomHasBeenCreated)){
					mucMgr.RequestInstantRoom(e.Presence.From);
				}
				break;
			case PresenceType.Subscribe:
				DoCallback(OnIncomingFriendRequestCallback, ServerResult.SUCCESS, e.Presence.From.User);
				break;
			case PresenceType.Subscribed:
				DoCallback(OnIncomingFriendReqAcceptCallback, ServerResult.SUCCESS, e.Presence.From.User);
				break;
			case PresenceType.Unsubscribe:
				break;
			case PresenceType.Unsubscribed:
				break;
			case PresenceType.Unavailable:
				DoCallback(OnIncomingFriendOfflineCallback, ServerResult.SUCCESS, e.Presence.From.User);
				break;
			case PresenceType.Probe:
				break;
			case PresenceType.Error:
				break;
			case PresenceType.Invisible:
				break;
			}
		}
		
		private void HandleOnMessage(object sender, MessageEventArgs e){
			Logger.DebugFormat("ChatClient::HandleOnMessage: {0} | {1} | {2}", e.Message.From.User, e.Message.Body, e.Message.Type);
			
			// One entry is created up front but is filled only by the plain chat and groupchat
			// paths.
			ChatLogEntry chatRecord = new ChatLogEntry();
			
			MessageType mType = e.Message.Type;
			switch(mType)
			{
			case MessageType.Chat:
			{
				// Known subjects are treated as control signals. Any other subject, or none at
				// all, falls to the default case and is delivered as ordinary chat text.
				switch(e.Message.Subject){
				case "FriendReq_FBAdd":{	// Facebook - add friend
					DoCallback(OnIncomingFriendFBAddCallback, ServerResult.SUCCESS, e.Message.From.User);
					break;
				}
				case "FriendReq_Reject":{
					DoCallback(OnIncomingFriendReqRejectCallback, ServerResult.SUCCESS, e.Message.From.User);
					break;
				}
				case "FriendReq_Remove":{
					DoCallback(OnIncomingFriendRemoveCallback, ServerResult.SUCCESS, e.Message.From.User);
					break;
				}
				case "Team_Join_Accept":
				case "Team_Join_Reject":
				case "Team_Kick":
				case "Team_Disband":
				case "Team_Promote":{
					HandleTeamStatusMessage(e.Message);
					break;
				}
				default:
					chatRecord.Sender = e.Message.From.User;
					chatRecord.Message = e.Message.Body;
					// A stored message keeps its original stamp from the delay element; a live
					// message takes the current server time.
					if (e.Message.XDelay != null){
						chatRecord.TimeStamp = e.Message.XDelay.Stamp;
					}else{
						chatRecord.TimeStamp = this.ServerTime.Now;
					}
					DoCallback(OnIncomingChatMessageCallback, ServerResult.SUCCESS, chatRecord);
					break;
				}
				break;
			}
			case MessageType.GroupChat:
			{
				chatRecord.Sender = e.Message.From.ToString();
				chatRecord.Message = e.Message.Body;
				if (e.Message.XDelay != null){
					chatRecord.TimeStamp = e.Message.XDelay.Stamp;
				}else{
					chatRecord.TimeStamp = this.ServerTime.Now;
				}
				DoCallback(OnIncomingRoomMessageCallback, ServerResult.SUCCESS, chatRecord);
				break;
			}
			case MessageType.Headline:
			{
				FriendPvpRequest friendPvpReq = new FriendPvpRequest();
				long senderUId;
				if(!long.TryParse(e.Message.From.User, out senderUId)){
					Logger.WarnFormat("ChatClient::HandleOnMessage: unexpected headline sender {0}", e.Message.From);
					break;
				}
				friendPvpReq.UId = senderUId;

				switch(e.Message.Subject){
				case "PvpMatch_Reject":
				{
					DoCallback(OnIncomingPvpRejectCallback, ServerResult.SUCCESS, e.Message.Body);
					break;
				}
				case "FriendPvp_Invite":{
					int roomTypeId;
					// The body has to be an integer room type, so "3" gives RoomTypeId 3; any
					// other body is logged and no callback fires.
					if(!int.TryParse(e.Message.Body, out roomTypeId)){
						Logger.WarnFormat("ChatClient::HandleOnMessage: unexpected room type {0}", e.Message.Body);
						break;
					}
					friendPvpReq.RoomTypeId = roomTypeId;
					DoCallback(OnIncomingFriendPvpInviteCallback, ServerResult.SUCCESS, friendPvpReq);
					break;
				}
				case "FriendPvp_Receive":{
					DoCallback(OnIncomingFriendPvpReceiveCallback, ServerResult.SUCCESS, friendPvpReq);
					break;
				}
				case "FriendPvp_Accept":{
					DoCallback(OnIncomingFriendPvpAcceptCallback, ServerResult.SUCCESS, friendPvpReq);
					break;
				}
				case "FriendPvp_Reject":{
					DoCallback(OnIncomingFriendPvpRejectCallback, ServerResult.SUCCESS, friendPvpReq);
					break;
				}
				case "FriendPvp_Cancel":{
					DoCallback(OnIncomingFriendPvpCancelCallback, ServerResult.SUCCESS, friendPvpReq);
					break;
				}
				// String matching is case-sensitive, so this subject has to arrive spelled exactly
				// as written here.
				case "FriendPVP_ResetSeries":{
					DoCallback(OnIncomingFriendPvpResetSeriesCallback, ServerResult.SUCCESS, e.Message.From.User);
					break;
				}
				}
				break;
			}
			}
		}
		
		private void HandleDiscoItemsResult(object sender, DiscoIqEventArgs e)
		{
			List<string> roomList = new List<string>();			
			foreach (Matrix.Xmpp.Disco.Item item in e.Items.GetItems())
			{
				string[] roomFullNames = item.Jid.ToString().Split('@');
				roomList.Add(roomFullNames[0]);
			}
			DoCallback(OnGetChatRoomsCallback, ServerResult.SUCCESS, roomList);
		}
		
		/// <summary>
		/// Clears the profile dictionary and the online flag; the callbacks stay attached.
		/// </summary>
		private void HandleOnClose(object sender, Matrix.EventArgs e){
			Logger.Warn("ChatClient::HandleOnClose");
			ProfileHash = new Dictionary<long, ProfileInfo>();
			ServerOnline = false;
			DoCallback(OnCloseCallback, ServerResult.SUCCESS, e);
		}
		#endregion LifeCycle
		
		#region InternalMethods
		/// <summary>
		/// Decodes the token into a numeric user ID and a password for the connection. When
		/// isNewAccount is true, Open registers the account first. The outcome is reported through
		/// the login, register, auth-error and error handlers rather than returned.
		/// </summary>
		public void LoginAccount(string tokenstring, bool isNewAccount = false){
			if(this.ServerOnline){
				Logger.Warn("ChatClient is already online");
				return;
			}

			// decode token
			TokenData tokendata = TokenData.DecodeToken(tokenstring);

			client.Username = tokendata.UId.ToString();
			client.Password = tokendata.TokenPass;
			client.RegisterNewAccount = isNewAccount;

			client.Open();
		}
		
		/// <summary>
		/// Behaves the same as LoginAccount with isNewAccount set to true.
		/// </summary>
		public void RegisterNewAccount(string tokenstring){
			if(this.ServerOnline){
				Logger.Warn("ChatClient is already online");
				return;
			}

			// decode token
			TokenData tokendata = TokenData.DecodeToken(tokenstring);

			client.Username = tokendata.UId.ToString();
			client.Password = tokendata.TokenPass;
			client.RegisterNewAccount = true;

			client.Open();
		}
		
		private void HandleOnLogin(object sender, Matrix.EventArgs e) {
			Logger.Info("ChatClient::HandleOnLogin");
			ServerOnline = true;
			DoCallback(OnLoginCallback, ServerResult.SUCCESS, null);
		}
		
		private void HandleOnRosterStart(object sender, Matrix.EventArgs e) {
			DoCallback(OnRosterStartCallback, ServerResult.SUCCESS, null);
		}
		
		private void HandleOnRosterItem(object sender, RosterEventArgs e) {
			// The JID user part is parsed as the numeric ID. The entry is marked pending while its
			// ask state is subscribe, meaning the subscription request has not yet been answered.
			DoCallback(OnRosterItemCallback, ServerResult.SUCCESS, new FriendId(){
			                                       	UId = long.Parse(e.RosterItem.Jid.User),
			                                       	IsPendingFriend = (e.RosterItem.Ask == Ask.Subscribe)? true: false});
		}
		
		private void HandleOnRosterEnd(object sender, Matrix.EventArgs e) {
			DoCallback(OnRosterEndCallback, ServerResult.SUCCESS, null);
		}
		
		/// <summary>
		/// Clears only the error, register, login and roster callbacks; the message, presence, PvP,
		/// team and close callbacks stay attached.
		/// </summary>
		public void Logout(){
			client.Close();
			ServerOnline = false;
			OnErrorCallBack = null;
			OnRegisterCallback = null;
			OnLoginCallback = null;
			OnRosterStartCallback = null;
			OnRosterItemCallback = null;
			OnRosterEndCallback = null;
		}
		
		/// <summary>
		/// Unity calls this when the application quits, so the connection is closed on exit.
		/// </summary>
		public void OnApplicationQuit(){
			Logger.Debug("ChatClient::OnApplicationQuit()");
			Logout();
		}
		#endregion InternalMethods
		
		#region Register / Login
		public string GetJId(long uid) {
			return string.Format("{0}@{1}", uid, XmppDomain);
		}
		public string GetRoomJId(string roomName) {
			return string.Format("{0}@{1}", roomName, XmppChatroomDomain);
		}
		/// <summary>
		/// While registering, the data form is removed from the server's registration request, and
		/// the username and password fields are filled from the token credentials.
		/// </summary>
		private void HandleOnRegisterInformation(object sender, RegisterEventArgs e){
			if(client.RegisterNewAccount){
				e.Register.RemoveAll<Data>();
				e.Register.Username = client.Username;
				e.Register.Password = client.Password;
			}
		}
		private void HandleOnRegister(object sender, Matrix.EventArgs e) {
			Logger.Info("ChatClient::HandleOnRegister");
			ServerOnline = true;
			// Clearing the flag makes a later Open log in instead of registering again.
			client.RegisterNewAccount = false;
			DoCallback(OnRegisterCallback, ServerResult.SUCCESS, null);
		}
		
		private void HandleOnRegisterError(object sender, IqEventArgs e){
			Logger.Warn("ChatClient::HandleOnRegisterError");
			client.RegisterNewAccount = false;
			DoCallback(OnRegisterCallback, ServerResult.ERROR, null);				
		}
		#endregion Register / Login
		
		#region FriendManager
		/// <summary>
		/// Adds a roster entry named after the user, then sends a subscription request; the
		/// receiving client sees it as a Subscribe presence in HandleOnPresence.
		/// </summary>
		public void AddFriend(long userId, string username){
			string jId = GetJId(userId);
			Logger.DebugFormat("ChatClient::AddFriend: {0}", jId);
			rosterMgr.Add(jId, username);
			presenceMgr.Subscribe(jId, "Endgods", username);
		}
		
		public void RemoveFriend(long userId){
			Logger.DebugFormat("ChatClient::RemoveFriend: {0}", userId);
			string jId = GetJId(userId);
			// The presence subscription is cancelled before the roster entry is removed.
			presenceMgr.Unsubscribe(jId);
			rosterMgr.Remove(jId);
		}
		
		/// <summary>
		/// Approves their request, then subscribes back so presence flows both ways.
		/// </summary>
		public void FriendReqAccept(long userId){
			presenceMgr.ApproveSubscriptionRequest(GetJId(userId));
			presenceMgr.Subscribe(GetJId(userId));
		}
		
		public void FriendReqReject(long userId){
			presenceMgr.Unsubscribe(GetJId(userId));
			presenceMgr.DenySubscriptionRequest(GetJId(userId));
		}
		
		public void SendChatMessage(long userId, ChatLogEntry chatEntry) {
			Message message = new Message 
			{
				Type = MessageType.Chat,
				To = GetJId(userId),
				Body = chatEntry.Message
			};
			client.Send(message);
		}

		/// <summary>
		/// The headline type routes this to the receiver's headline branch, which expects a numeric
		/// sender and one of the PvP subjects.
		/// </summary>
		public void SendSpecialMessage_Online(long userId, string subject, string message) {
			Message msg = new Message()
			{
				Type = MessageType.Headline,
				To = GetJId(userId),
				Subject = subject,
				Body = message,				
			};
			client.Send(msg);
		}

		/// <summary>
		/// The chat type routes this to the receiver's chat branch, where an unmatched subject
		/// shows up as ordinary chat text.
		/// </summary>
		public void SendSpecialMessage_Offline(long userId, string subject, string message) {
			Message msg = new Message()
			{
				Type = MessageType.Chat,
				To = GetJId(userId),
				Subject = subject,
				Body = message,				
			};
			client.Send(msg);
		}
		#endregion FriendManager
		
		#region ChatroomManager
		public void SendRoomMessage(string roomName, string message) {
			Message msg = new Message()
			{
				Type = MessageType.GroupChat,
				To = GetRoomJId(roomName),
				Body = message,				
			};
			client.Send(msg);
		}

		public void GetChatrooms() {
			// Room names come back through HandleDiscoItemsResult as a list of local parts.
			discoMgr.DiscoverItems(XmppChatroomDomain);
		}
		
		public void JoinRoom(string roomName, string username) {
			// If the room did not exist, its creation presence leads to an instant-room request in
			// HandleOnPresence.
			mucMgr.EnterRoom(GetRoomJId(roomName), username, true);
		}
		
		public void ExitRoom(string roomName, string username) {
			mucMgr.ExitRoom(GetRoomJId(roomName), username);
		}
		#endregion ChatroomManager

		/// <summary>
		/// Only the subject is forwarded; the message body is not passed on.
		/// </summary>
		private void HandleTeamStatusMessage(Message message){
			if(OnIncomingTeamMessageCallback != null){
				DoCallback(OnIncomingTeamMessageCallback, ServerResult.SUCCESS, message.Subject);
			}
		}
	}
}
