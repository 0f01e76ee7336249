/*
 * Routes the game client's requests to a ServerManager and sends the server's replies back out to
 * registered callbacks. InitMgr stores the manager, subscribes one private handler per server
 * event, creates the two callback dictionaries and then calls APIManager.Init; the dictionaries
 * start null, so nothing that registers a callback works before it runs. Each public request
 * method queues a one-shot callback under a CallbackType and then calls the matching server
 * method. When the server raises that event, its handler calls DoCallbacks, which empties and runs
 * the one-shot queue for that type and then runs the persistent listeners added through the
 * ListenTo methods. GToken logins and registrations go through the GoPlaySDK singleton first: its
 * result lands in a private handler here, which either passes the profile on to the server manager
 * or reports the failure itself. The remaining accessors read straight through to state held by
 * the server manager.
 */
using System;
using System.Collections.Generic;

using EndgodMessages;

using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Domain.CommandInfo.Util;
using PrileTia.Endgods.UserType;
using PrileTia.Endgods.Util;
using PrileTia.Endgods.Net;
using PrileTia.Endgods.Net.External;
using PrileTia.Endgods.Net.External.Authen;
using PrileTia.Endgods.Net.External.Social;
using PrileTia.Endgods.Net.External.FacebookExternal;
using PrileTia.Endgods.Net.Services;
using PrileTia.Endgods.Net.Services.NiceSocket;
using PrileTia.Endgods.Net.Services.UnitySocket;
using PrileTia.Endgods.Net.Services.WP8Socket;
using PrileTia.Endgods.Net.Services.WinStoreSocket;
using PrileTia.Endgods.Net.Services.LoadBalancer;
using PrileTia.Endgods.Net.Result;

using PrileTia.Endgods.Net.Http;

using Debug = UnityEngine.Debug;
using HeroInfo = PrileTia.Endgods.Domain.HeroInfo;


/// <summary>
/// All state is static, so there is one set of callback queues and one server manager for the whole
/// process, and every screen that registers a callback shares them.
/// </summary>
public static class GameClientMgr
{
	// objects
	public static ServerManager serverMgr = null;

	//Used for invites from clients//
	public static FriendPvpRequest FriendPvpTarget { get; set; }
	/// <summary>
	/// Reads through to the server manager on every access, so it throws NullReferenceException if
	/// read before InitMgr has set serverMgr.
	/// </summary>
	public static bool ChatServerOnline { get { return serverMgr.ChatServerOnline; } }

	//heaven, hell, numbers of decisions example: 1=4
	public static Dictionary<int, HeroInfo.HeroUnlockConditions> HeavenHeroUnlockInfo
	{ 
		// Read through from the server manager on each access; the Heaven and Hell unlock tables
		// are two separate dictionaries there, keyed by int.
		get { return serverMgr.HeavenHeroesUnlockedInfo; }
	}
	public static Dictionary<int, HeroInfo.HeroUnlockConditions> HellHeroUnlockInfo
	{
		get { return serverMgr.HellHeroesUnlockedInfo; }
	}

	/// <summary>
	/// Each member is the key into both callback dictionaries, so a request and its reply must use
	/// the same member. Several methods choose the member at run time (GetUserInfo,
	/// ListenToPlayerStatsChange and the GToken paths), so one member can be queued from more than
	/// one place. Types fed by server pushes rather than replies, such as the INCOMING ones,
	/// FRIEND_ONLINE/OFFLINE and the two message RECEIVE types, have ListenTo methods for
	/// persistent listeners.
	/// </summary>
	public enum CallbackType
	{
		CBT_DISCONNECT,
		/// <summary>
		/// Shared by Login and LoginAsGuest, so a pending guest login and a pending account login
		/// wait in the same queue.
		/// </summary>
		CBT_LOGIN,
		CBT_LOGIN_GTOKEN,
		CBT_LOGIN_EXTERNAL,
		CBT_BIND_EXTERNAL,
		CBT_UNBIND_EXTERNAL,
		/// <summary>
		/// Queued by both Register and UpgradeGuestAcc, and fed by OnRegisterActualAccountCallback.
		/// </summary>
		CBT_REGISTER,
		CBT_REGISTER_GUEST,
		CBT_REGISTER_GTOKEN,
		CBT_UPGRADE_GUEST,
		CBT_UPDATED_PLAYER_PROFILE,
		CBT_UPDATED_PLAYER_INFO,
		CBT_UPDATED_PLAYER_HISTORY,
		CBT_UPDATED_PLAYER_GAMEINFO,
		CBT_UPDATED_PLAYER_USERINFO,
		CBT_UPDATED_FRIENDLIST,
		CBT_UPDATED_TEAM_MEMBERINFO,
		CBT_RESET_PASS,
		CBT_MOD_PASS,
		CBT_MOD_NICK,
		CBT_MOD_EMAIL,
		CBT_MOD_PORTRAIT,
		CBT_MOD_SKIN,
		CBT_MOD_AVATAR,
		
		CBT_GET_PRICEINFO_HERO,
		CBT_GET_PRICEINFO_PORTRAIT,
		/// <summary>
		/// GetPriceInfo queues hero-skin price requests under this member, not under a
		/// skin-specific one.
		/// </summary>
		CBT_GET_PRICEINFO_ITEM,

		CBT_BUY_IAP,
		CBT_BUY_HERO,
		CBT_BUY_SKIN,
		CBT_BUY_PORTRAIT,

		CBT_INCOMING_UNLOCK,
		CBT_UNLOCK_GETCOND,
		CBT_UNLOCK_HERO,
		CBT_WISHLIST_ADD,
		CBT_WISHLIST_REMOVE,
		CBT_GIFT_ITEM,
		CBT_RECIEVE_GIFT,
		CBT_DECK_OVERWRITE,
		CBT_DECK_REMOVE,

		CBT_SAVE_PVEPROGRESS,
		CBT_SAVE_TUTORIAL_PROGRESS,

		CBT_FRIEND_ADD,
		CBT_FRIEND_REMOVE,
		CBT_FRIEND_ACCEPT,
		/// <summary>
		/// Reply to GetFbFriends, delivered through OnGetFbFriendsCallback.
		/// </summary>
		CBT_FRIEND_FBADD,
		CBT_FRIEND_REJECT,

		CBT_FRIEND_ONLINE,
		CBT_FRIEND_OFFLINE,

		CBT_INCOMING_FRIEND_ADD,
		CBT_INCOMING_FRIEND_REMOVE,
		CBT_INCOMING_FRIEND_ACCEPT,
		CBT_INCOMING_FRIEND_REJECT,
		CBT_INCOMING_FRIEND_WISH,
		CBT_INCOMING_FRIEND_GIFT,

		CBT_SEARCH_USER,

		CBT_FRIENDPVP_INVITE,
		CBT_FRIENDPVP_CANCEL,
		CBT_FRIENDPVP_ACCEPT,
		CBT_FRIENDPVP_REJECT,


		CBT_INCOMING_FRIENDPVP_INVITE,
		CBT_INCOMING_FRIENDPVP_CANCEL,
		CBT_INCOMING_FRIENDPVP_ACCEPT,
		CBT_INCOMING_FRIENDPVP_REJECT,
		CBT_INCOMING_PVP_REJECT,

		CBT_DECLINE_MATCH,
		CBT_ACCEPT_MATCH,

		CBT_INCOMING_BATTLE_REWARD,
		CBT_ADD_BATTLE_REWARD,
		CBT_SPIN_BATTLE_REWARD,

		CBT_SEND_CHATMSG,
		CBT_SEND_ROOMMSG,

		CBT_CHATMSG_RECEIVE,
		CBT_ROOMMSG_RECEIVE,
		CBT_JOIN_ROOM,
		CBT_EXIT_ROOM,
		CBT_GET_CHATROOM,
		CBT_GET_PVPROOM,

		CBT_GET_LEADERBOARD,
		CBT_GET_LEADERBOARD_MONTH,
		CBT_GET_LEADERBOARD_FRIEND,

		CBT_GET_USER_PROFILE,
		CBT_GET_USER_INFO,
		CBT_GET_USER_HISTORY,
		CBT_GET_USER_GAMEINFO,
		CBT_GET_USER_TEAMMEMBERINFO,


		CBT_SPAWN_HERO,

		CBT_GET_DONATIONRL,
		CBT_SEND_DONATION,
		CBT_GET_DONATIONSUM,

		CBT_VERIFY_EMAIL,

		CBT_GET_LIVEMATCHES,
		
		/// <summary>
		/// Fed both by the server's GToken login event and directly by _onGtokenLogin when the SDK
		/// login fails while no non-guest account is logged in.
		/// </summary>
		CBT_GOPLAY_LOGIN,
		CBT_GOPLAY_LOGIN_EXTERNAL,
		CBT_GOPLAY_REGISTER,
		CBT_GOPLAY_LOGOUT,
		CBT_GOPLAY_GETPROFILE,
		/// <summary>
		/// Used instead of the GOPLAY login and register types whenever a non-guest account is
		/// already logged in; also fed by the server's bind reply through OnGTokenBindCallback.
		/// </summary>
		CBT_BIND_GOPLAY,
		
		CBT_GET_BOSSLIST,

		CBT_FRIENDPVP_RESETSERIES,
		CBT_INCOMING_FRIENDPVP_RESETSERIES,

		CBT_GET_BOSS_LEADERBOARD,
		CBT_TEAM_CREATE,
		CBT_TEAM_APPROVE,
		CBT_TEAM_JOIN,
		CBT_TEAM_KICK,
		CBT_TEAM_REJECT,
		CBT_GET_TEAM_LEADERBOARD,
		CBT_GET_RECOMMENDED_TEAM_LIST,
		CBT_TEAM_LEAVE,
		CBT_TEAM_DISBAND,
		CBT_GET_TEAM_INFO,
		CBT_GET_MY_TEAM_MEMBER_INFO,
		CBT_TEAM_PROMOTE_LEADER,
		CBT_TEAM_SEARCH,
		CBT_TEAM_CHANGE_LOGO,
		CBT_TEAM_CHANGE_JOIN_METHOD,
		CBT_GET_TEAM_RANK,
		CBT_INCOMING_TEAM_JOIN_ACCEPT,
		CBT_INCOMING_TEAM_JOIN_REJECT,
		CBT_INCOMING_TEAM_KICK,
		CBT_INCOMING_TEAM_DISBAND,
		CBT_INCOMING_TEAM_PROMOTE,
	};
	
	/// <summary>
	/// One-shot queue per type. DoCallbacks swaps the list for a new empty one before running its
	/// entries, so each entry runs at most once. Null until InitMgr assigns it; entries keep call
	/// order and duplicates are kept.
	/// </summary>
	public static Dictionary<CallbackType, List<CallbackObj>> RemoveOnCallbackDictionary { get; set; }
	/// <summary>
	/// Persistent listeners per type. They stay across dispatches until removed with bRemove true,
	/// cleared by FreeMgr, or discarded when InitMgr assigns a new dictionary.
	/// </summary>
	public static Dictionary<CallbackType, List<CallbackObj>> CallbackDictionary { get; set; }
	
	/// <summary>
	/// Leaves the rule itself to Utilities.IsValidUsername and only adds a debug log of the
	/// rejected value. Register, UpgradeGuestAcc and RegisterGTokenAccount turn false into a
	/// ServerResult.InvalidInput dispatch.
	/// </summary>
	private static bool _CheckUsername(string _string)
	{
		// Validate username
		if ( Utilities.IsValidUsername(_string) == false )
		{
			Logger.DebugFormat("Invalid username: {0}", _string);
			return false;
		}
		
		return true;
	}

	/// <summary>
	/// Same shape as _CheckUsername, backed by Utilities.IsValidEmail.
	/// </summary>
	private static bool _CheckEmail(string _string)
	{
		// Validate email
		if ( Utilities.IsValidEmail(_string) == false )
		{
			Logger.DebugFormat("Invalid email: {0}", _string);
			return false;
		}
		
		return true;
	}
	
	/// <summary>
	/// Queues a one-shot callback together with the caller's parameter. A null callback is dropped,
	/// so a request made without a callback is still sent to the server. The list for a type is
	/// created on first use. Duplicates are not filtered: two Login calls before the first reply
	/// leave two entries, and the first CBT_LOGIN result runs both of them.
	/// </summary>
	private static void AddToRemoveOnCallbackDictionary(CallbackType _Id, GameClientMgrCallback _callback, object _callbackParm)
	{
		if ( _callback == null )
			return;
		
		if( RemoveOnCallbackDictionary.ContainsKey( _Id ) == false )
		{
			RemoveOnCallbackDictionary[_Id] = new List<CallbackObj>();
		}
		
		RemoveOnCallbackDictionary[_Id].Add(new CallbackObj(_callback, _callbackParm));
	}
	
	/// <summary>
	/// Adds or removes a persistent listener. With bRemove false the callback is appended even if
	/// already present, so registering it twice makes it run twice per dispatch. With bRemove true
	/// only the first entry whose delegate equals _callback is removed, _callbackParm is ignored,
	/// and if nothing matches nothing happens. A null callback returns early in both modes.
	/// </summary>
	private static void AddToCallbackDictionary(CallbackType _Id, GameClientMgrCallback _callback, object _callbackParm, bool bRemove)
	{
		if ( _callback == null )
			return;
		
		if( CallbackDictionary.ContainsKey(_Id) == false )
		{
			// The list is created even for a removal request, which leaves an empty list under
			// that type.
			CallbackDictionary[_Id] = new List<CallbackObj>();
		}
		if ( bRemove )
		{
			// Delegate equality compares both method and target, so the same instance method
			// registered from two different objects counts as two listeners, and removing one
			// leaves the other in place.
			int index = CallbackDictionary[_Id].FindIndex( x => x.callback == _callback);
			if ( index >= 0 )
				CallbackDictionary[_Id].RemoveAt(index);
		}
		else
		{
			CallbackDictionary[_Id].Add(new CallbackObj(_callback, _callbackParm));
		}
	}


	/// <summary>
	/// Runs the one-shot queue for _Id first and the persistent listeners second, each with the
	/// same result and payload plus its own stored parameter. Example: Login queued A, and a screen
	/// listens on CBT_LOGIN with B; the first login result calls A then B, the next one only B. A
	/// type with no entries in either dictionary is a no-op. Besides the server-event handlers,
	/// several methods call this directly to report local failures such as an invalid username.
	/// </summary>
	private static void DoCallbacks(CallbackType _Id, ServerResult _Result, object _Obj)
	{
		if( RemoveOnCallbackDictionary.ContainsKey(_Id) )
		{
			// The pending one-shot entries are taken off together before any is invoked. A
			// one-shot listener registered by a callback while it runs waits for the next result
			// of this type.
			List<CallbackObj> _pending = RemoveOnCallbackDictionary[_Id];
			RemoveOnCallbackDictionary[_Id] = new List<CallbackObj>();
			foreach( CallbackObj _callbackObj in _pending )
			{
				// If a one-shot callback throws, the later entries of _pending are not run and,
				// since the queue was already replaced, they are lost; the persistent listeners
				// are skipped for that dispatch too.
				_callbackObj.callback(_Result, _Obj, _callbackObj.callbackParam);
			}
		}
		
		if( CallbackDictionary.ContainsKey(_Id) )
		{
			// The listeners are copied before dispatch, so adding or removing listeners during
			// dispatch does not change who is called in this pass.
			foreach( CallbackObj _callbackObj in CallbackDictionary[_Id].ToArray() )
			{
				// Each listener receives the parameter it registered with, so one method can serve
				// several screens that are told apart by that parameter.
				_callbackObj.callback(_Result, _Obj, _callbackObj.callbackParam);
			}
		}
	}

	/// <summary>
	/// Empties both dictionaries in place rather than replacing them, so queued one-shot callbacks
	/// are dropped without ever being called and a caller waiting on a reply will not hear about
	/// it.
	/// </summary>
	private static void CleanUpCallback()
	{
		// Since we are holding reference of objects here, remember to clear it
		CallbackDictionary.Clear();
		RemoveOnCallbackDictionary.Clear();
	}

	#region Handle Responses from Server
	/// <summary>
	/// Each handler below is subscribed to one server-manager event in InitMgr and forwards the
	/// result and payload unchanged to DoCallbacks under one CallbackType. The event name, handler
	/// name and type name do not always line up, so check this mapping when adding a type; for
	/// example the server's GToken login event lands on CBT_GOPLAY_LOGIN, not CBT_LOGIN_GTOKEN.
	/// </summary>
	private static void OnDisconnectCallback(ServerResult result, object obj)
	{
		DoCallbacks(CallbackType.CBT_DISCONNECT, result,obj);
	}

	/// <summary>
	/// Answers both Login and LoginAsGuest, since both queue their callbacks on CBT_LOGIN.
	/// </summary>
	private static void OnLoginCallback(ServerResult result, object obj)
	{
		DoCallbacks(CallbackType.CBT_LOGIN, result, obj);
	}
	/// <summary>
	/// Dispatches under CBT_GOPLAY_LOGIN, the type LoginUsingGToken queues its callback under when
	/// no non-guest account is logged in.
	/// </summary>
	private static void OnLoginGTokenCallback(ServerResult result, object obj)
	{
		DoCallbacks(CallbackType.CBT_GOPLAY_LOGIN, result, obj);
	}
	/// <summary>
	/// Dispatches under CBT_GOPLAY_REGISTER, the type RegisterGTokenAccount uses when not logged
	/// in; the separate OnRegisterGTokenAccountCallback below feeds CBT_REGISTER_GTOKEN instead.
	/// </summary>
	private static void OnRegisterGTokenCallback(ServerResult result, object obj)
	{
		DoCallbacks(CallbackType.CBT_GOPLAY_REGISTER, result, obj);
	}
	/// <summary>
	/// Feeds CBT_BIND_GOPLAY, which BindGTokenToAccount queues on and which the GToken login and
	/// register paths also use when an account is already logged in.
	/// </summary>
	private static void OnGTokenBindCallback(ServerResult result, object obj)
	{
		DoCallbacks(CallbackType.CBT_BIND_GOPLAY, result, obj);
	}
	/// <summary>
	/// Both LoginUsingExternal and the Facebook branch of AutoLogin wait on this type.
	/// </summary>
	private static void OnLoginExternalCallback(ServerResult result, object obj)
	{
		DoCallbacks(CallbackType.CBT_LOGIN_EXTERNAL, result, obj);
	}
	/// <summary>
	/// Subscribed to the server event named OnBindSocialAccountCallback; BindExternal queues on the
	/// same type.
	/// </summary>
	private static void OnBindExternalCallback(ServerResult result, object obj)
	{
		DoCallbacks(CallbackType.CBT_BIND_EXTERNAL, result, obj);
	}
	private static void OnUnbindExternalCallback(ServerResult result, object obj)
	{
		DoCallbacks(CallbackType.CBT_UNBIND_EXTERNAL, result, obj);
	}
	/// <summary>
	/// Both Register and UpgradeGuestAcc wait on CBT_REGISTER, so one reply here drains the
	/// callbacks of either.
	/// </summary>
	private static void OnRegisterActualAccountCallback(ServerResult result, object obj)
	{
		DoCallbacks(CallbackType.CBT_REGISTER, result, obj);
	}
	
	/// <summary>
	/// Reply to RegisterAsGuest, which sends only a nickname.
	/// </summary>
	private static void OnRegisterGuestAccountCallback(ServerResult result, object obj)
	{
		DoCallbacks(CallbackType.CBT_REGISTER_GUEST, result, obj);
	}
	
	private static void OnRegisterGTokenAccountCallback(ServerResult result, object obj)
	{
		DoCallbacks(CallbackType.CBT_REGISTER_GTOKEN, result, obj);
	}
	
	/// <summary>
	/// Subscribed to the server event named OnUpdateGuestAccountCallback.
	/// </summary>
	private static void OnUpgradeGuestAccountCallback(ServerResult result, object obj)
	{
		DoCallbacks(CallbackType.CBT_UPGRADE_GUEST, result, obj);
	}
	
	/// <summary>
	/// The UPDATED_* handlers carry changes to the local player's data; listeners attach to them
	/// through ListenToPlayerStatsChange rather than through a request method.
	/// </summary>
	private static void OnPlayerProfileUpdatedCallback(ServerResult result, object obj)
	{
		DoCallbacks(CallbackType.CBT_UPDATED_PLAYER_PROFILE, result, obj);
	}
	
	private static void OnPlayerInfoUpdatedCallback(ServerResult result, object obj)
	{
		DoCallbacks(CallbackType.CBT_UPDATED_PLAYER_INFO, result, obj);
	}
	
	private static void OnHistoryRecordUpdatedCallback(ServerResult result, object obj)
	{
		DoCallbacks(CallbackType.CBT_UPDATED_PLAYER_HISTORY, result, obj);
	}
	
	private static void OnGameInfoUpdatedCallback(ServerResult result, object obj)
	{
		DoCallbacks(CallbackType.CBT_UPDATED_PLAYER_GAMEINFO, result, obj);
	}
	
	private static void OnUserInfoUpdatedCallback(ServerResult result, object obj)
	{
		DoCallbacks(CallbackType.CBT_UPDATED_PLAYER_USERINFO, result, obj);
	}
	
	private static void OnFriendListUpdatedCallback(ServerResult result, object obj)
	{
		DoCallbacks(CallbackType.CBT_UPDATED_FRIENDLIST, result, obj);
	}

	private static void OnTeamMemberInfoUpdateCallback(ServerResult result, object obj)
	{
		DoCallbacks( CallbackType.CBT_UPDATED_TEAM_MEMBERINFO, result, obj );
	}

	/// <summary>
	/// Reply to ResetPassword, which sends only the username.
	/// </summary>
	private static void OnResetPasswordCallback(ServerResult result, object obj)
	{
		DoCallbacks(CallbackType.CBT_RESET_PASS, result, obj);
	}
	
	private static void OnChangeNicknameCallback(ServerResult result, object obj)
	{
		DoCallbacks(CallbackType.CBT_MOD_NICK, result, obj);
	}
	
	private static void OnChangeEmailCallback(ServerResult result, object obj)
	{
		DoCallbacks(CallbackType.CBT_MOD_EMAIL, result, obj);
	}

	private static void OnVerifyEmailCallback(ServerResult result, object obj)
	{
		DoCallbacks(CallbackType.CBT_VERIFY_EMAIL, result, obj);
	}
	
	private static void OnChangePasswordCallback(ServerResult result, object obj)
	{
		DoCallbacks(CallbackType.CBT_MOD_PASS, result, obj);
	}
	
	private static void OnChangePortraitCallback(ServerResult result, object obj)
	{
		DoCallbacks(CallbackType.CBT_MOD_PORTRAIT, result, obj);
	}
	
	private static void OnChangeSkinCallback(ServerResult result, object obj)
	{
		DoCallbacks(CallbackType.CBT_MOD_SKIN, result, obj);
	}
	
	private static void OnChangeAvatarCallback(ServerResult result, object obj)
	{
		DoCallbacks(CallbackType.CBT_MOD_AVATAR, result, obj);
	}
	
	
	
	private static void OnGetLatestPrice_HeroCallback(ServerResult result, object obj)
	{
		DoCallbacks(CallbackType.CBT_GET_PRICEINFO_HERO, result, obj);
	}

	private static void OnGetLatestPrice_PortraitCallback(ServerResult result, object obj)
	{
		DoCallbacks(CallbackType.CBT_GET_PRICEINFO_PORTRAIT, result, obj);
	}

	/// <summary>
	/// Hero and portrait prices each have their own type; hero-skin prices come back here under
	/// ITEM, matching the mapping in GetPriceInfo.
	/// </summary>
	private static void OnGetLatestPrice_ItemCallback(ServerResult result, object obj)
	{
		DoCallbacks(CallbackType.CBT_GET_PRICEINFO_ITEM, result, obj);
	}


	/// <summary>
	/// Reply to BuyIAP; VerifyIAPPaypalResult queues nothing on this type.
	/// </summary>
	private static void OnBuyIAPCallBack(ServerResult result, object obj)
	{
		DoCallbacks(CallbackType.CBT_BUY_IAP, result, obj);
	}
	
	private static void OnBuyHeroCallback(ServerResult result, object obj)
	{
		DoCallbacks(CallbackType.CBT_BUY_HERO, result, obj);
	}
	
	private static void OnBuySkinCallback(ServerResult result, object obj)
	{
		DoCallbacks(CallbackType.CBT_BUY_SKIN, result, obj);
	}
	
	private static void OnBuyPortraitCallback(ServerResult result, object obj)
	{
		DoCallbacks(CallbackType.CBT_BUY_PORTRAIT, result, obj);
	}
	
	private static void OnAddToWishlistCallback(ServerResult result, object obj)
	{
		DoCallbacks(CallbackType.CBT_WISHLIST_ADD, result, obj);
	}
	
	private static void OnRemoveFromWishlistCallback(ServerResult result, object obj)
	{
		DoCallbacks(CallbackType.CBT_WISHLIST_REMOVE, result, obj);
	}
	
	/// <summary>
	/// Reply to OverwriteDeck; RemoveDeck has its own type below.
	/// </summary>
	private static void OnOverwriteDeckCallback(ServerResult result, object obj)
	{
		DoCallbacks(CallbackType.CBT_DECK_OVERWRITE, result, obj);
	}

	private static void OnRemoveDeckCallback(ServerResult result, object obj)
	{
		DoCallbacks(CallbackType.CBT_DECK_REMOVE, result, obj);
	}
	
	/// <summary>
	/// Unlocks announced by the server; ListenToIncomingUnlockHeroes registers the persistent
	/// listeners for this type.
	/// </summary>
	private static void OnIncomingUnlockHeroesCallback(ServerResult result, object obj)
	{
		DoCallbacks(CallbackType.CBT_INCOMING_UNLOCK, result, obj);
	}
	
	private static void OnGiftItemCallback(ServerResult result, object obj)
	{
		DoCallbacks(CallbackType.CBT_GIFT_ITEM, result, obj);
	}
	
	/// <summary>
	/// Reply to RecieveGift, subscribed to the server event OnRecieveGiftCallback.
	/// </summary>
	private static void OnRecieveGiftCallback(ServerResult result, object obj)
	{
		DoCallbacks(CallbackType.CBT_RECIEVE_GIFT, result, obj);
	}
	
	private static void OnSearchUserCallback(ServerResult result, object obj)
	{
		DoCallbacks(CallbackType.CBT_SEARCH_USER, result, obj);
	}
	
	private static void OnAddFriendCallback(ServerResult result, object obj)
	{
		DoCallbacks(CallbackType.CBT_FRIEND_ADD, result, obj);
	}
	
	private static void OnRemoveFriendCallback(ServerResult result, object obj)
	{
		DoCallbacks(CallbackType.CBT_FRIEND_REMOVE, result, obj);
	}
	private static void OnFriendReqAcceptCallback(ServerResult result, object obj)
	{
		DoCallbacks(CallbackType.CBT_FRIEND_ACCEPT, result, obj);
	}

	private static void OnFriendReqRejectCallback(ServerResult result, object obj)
	{
		DoCallbacks(CallbackType.CBT_FRIEND_REJECT, result, obj);
	}

	/// <summary>
	/// Reply to GetFbFriends, dispatched as CBT_FRIEND_FBADD.
	/// </summary>
	private static void OnGetFbFriendsCallback(ServerResult result, object obj)
	{
		DoCallbacks(CallbackType.CBT_FRIEND_FBADD, result, obj);
	}

	/// <summary>
	/// Logs the payload before dispatching; the rejection handler below logs after dispatching, so
	/// its log line appears only once every callback has returned.
	/// </summary>
	private static void OnIncomingFriendReqAcceptCallback(ServerResult result, object obj)
	{
		Logger.DebugFormat("Client::OnHandleAcceptFReq: {0}", obj);
		DoCallbacks(CallbackType.CBT_INCOMING_FRIEND_ACCEPT, result, obj);
	}

	private static void OnIncomingFriendReqRejectCallback(ServerResult result, object obj)
	{
		DoCallbacks(CallbackType.CBT_INCOMING_FRIEND_REJECT, result, obj);
		Logger.DebugFormat("Client::OnHandleRejectFReq: {0}", obj);
	}

	/// <summary>
	/// Reply to GetChatRooms.
	/// </summary>
	private static void OnGetChatRoomsCallback(ServerResult result, object obj)
	{
		DoCallbacks(CallbackType.CBT_GET_CHATROOM, result, obj);
	}
	
	private static void OnSendChatMessageCallback(ServerResult result, object obj)
	{
		DoCallbacks(CallbackType.CBT_SEND_CHATMSG, result, obj);
	}
	
	private static void OnSendRoomMessageCallback(ServerResult result, object obj)
	{
		DoCallbacks(CallbackType.CBT_SEND_ROOMMSG, result, obj);
	}
	
	/// <summary>
	/// Message pushed from another player; it reaches ListenToIncomingChatMessage listeners and any
	/// one-shot entries queued on CBT_CHATMSG_RECEIVE.
	/// </summary>
	private static void OnIncomingChatMessageCallback(ServerResult result, object obj)
	{
		DoCallbacks(CallbackType.CBT_CHATMSG_RECEIVE, result, obj);
	}
	
	private static void OnIncomingRoomMessageCallback(ServerResult result, object obj)
	{
		DoCallbacks(CallbackType.CBT_ROOMMSG_RECEIVE, result, obj);
	}

	/// <summary>
	/// Reply to JoinRoom; ExitRoom has its own type below.
	/// </summary>
	private static void OnJoinRoomCallback(ServerResult result, object obj)
	{
		DoCallbacks(CallbackType.CBT_JOIN_ROOM, result, obj);
	}
	
	private static void OnExitRoomCallback(ServerResult result, object obj)
	{
		DoCallbacks(CallbackType.CBT_EXIT_ROOM, result, obj);
	}
	
	//Friend Callbacks//
	private static void OnIncomingFriendRequestCallback(ServerResult result, object obj)
	{
		// Friend request sent to this player; ListenToIncomingFriendRequest attaches the
		// listeners.
		DoCallbacks(CallbackType.CBT_INCOMING_FRIEND_ADD, result, obj);
	}


	private static void OnIncomingFriendRemoveCallback(ServerResult result, object obj)
	{
		Logger.DebugFormat("Client::OnHandleIncomingRemoveNotice: {0}", obj);
		DoCallbacks(CallbackType.CBT_INCOMING_FRIEND_REMOVE, result, obj);
	}


	private static void OnIncomingFriendWishCallback(ServerResult result, object obj)
	{
		DoCallbacks(CallbackType.CBT_INCOMING_FRIEND_WISH, result, obj);
	}

	private static void OnIncomingFriendGiftCallback(ServerResult result, object obj)
	{
		DoCallbacks(CallbackType.CBT_INCOMING_FRIEND_GIFT, result, obj);
	}
	
	/// <summary>
	/// Presence pushes map to CBT_FRIEND_ONLINE and CBT_FRIEND_OFFLINE, which carry no INCOMING
	/// prefix despite being unsolicited.
	/// </summary>
	private static void OnIncomingFriendOnlineCallback(ServerResult result, object obj)
	{
		DoCallbacks(CallbackType.CBT_FRIEND_ONLINE, result, obj);
	}

	private static void OnIncomingFriendOfflineCallback(ServerResult result, object obj)
	{
		DoCallbacks(CallbackType.CBT_FRIEND_OFFLINE, result, obj);
	}

	private static void OnGetPvpRoomsCallback(ServerResult result, object obj)
	{
		DoCallbacks(CallbackType.CBT_GET_PVPROOM, result, obj);
	}
	
	/// <summary>
	/// The three leaderboard requests have separate reply types, so a pending monthly or friend
	/// request is not answered by an all-time result.
	/// </summary>
	private static void OnGetLeaderboardCallback(ServerResult result, object obj)
	{
		DoCallbacks(CallbackType.CBT_GET_LEADERBOARD, result, obj);
	}
	
	private static void OnGetLeaderboardMonthCallback(ServerResult result, object obj)
	{
		DoCallbacks(CallbackType.CBT_GET_LEADERBOARD_MONTH, result, obj);
	}

	private static void OnGetFriendLeaderboardCallback(ServerResult result, object obj)
	{
		DoCallbacks(CallbackType.CBT_GET_LEADERBOARD_FRIEND, result, obj);
	}
	
	/// <summary>
	/// Replies to this client's own PvP actions; the INCOMING_FRIENDPVP handlers further down carry
	/// the other player's actions.
	/// </summary>
	private static void OnFriendPvpInviteCallback(ServerResult result, object obj)
	{
		DoCallbacks(CallbackType.CBT_FRIENDPVP_INVITE, result, obj);
	}
	
	private static void OnFriendPvpCancelCallback(ServerResult result, object obj)
	{
		DoCallbacks(CallbackType.CBT_FRIENDPVP_CANCEL, result, obj);
	}
	
	private static void OnFriendPvpAcceptCallback(ServerResult result, object obj)
	{
		DoCallbacks(CallbackType.CBT_FRIENDPVP_ACCEPT, result, obj);
	}
	
	private static void OnFriendPvpRejectCallback(ServerResult result, object obj)
	{
		DoCallbacks(CallbackType.CBT_FRIENDPVP_REJECT, result, obj);
	}
	
	private static void OnIncomingFriendPvpInviteCallback(ServerResult result, object obj)
	{
		DoCallbacks(CallbackType.CBT_INCOMING_FRIENDPVP_INVITE, result, obj);
	}
	
	private static void OnIncomingFriendPvpCancelCallback(ServerResult result, object obj)
	{
		DoCallbacks(CallbackType.CBT_INCOMING_FRIENDPVP_CANCEL, result, obj);
	}

	private static void OnIncomingFriendPvpAcceptCallback(ServerResult result, object obj)
	{
		DoCallbacks(CallbackType.CBT_INCOMING_FRIENDPVP_ACCEPT, result, obj);
	}

	private static void OnIncomingFriendPvpRejectCallback(ServerResult result, object obj)
	{
		DoCallbacks(CallbackType.CBT_INCOMING_FRIENDPVP_REJECT, result, obj);
	}
	
	/// <summary>
	/// Separate from the friend PvP reject push above: CBT_INCOMING_PVP_REJECT has its own listener
	/// method, ListenToIncomingPvpReject.
	/// </summary>
	private static void OnIncomingPvpRejectCallback(ServerResult result, object obj)
	{
		DoCallbacks(CallbackType.CBT_INCOMING_PVP_REJECT, result, obj);
	}

	/// <summary>
	/// Reset-series push from the server; ListenToIncomingFriendPvpResetSeries is the matching
	/// listener entry point.
	/// </summary>
	private static void OnIncomingFriendPvpResetSeriesCallback(ServerResult result, object obj)
	{
		DoCallbacks(CallbackType.CBT_INCOMING_FRIENDPVP_RESETSERIES, result, obj);
	}

	private static void OnDeclineMatchCallback(ServerResult result, object obj)
	{
		DoCallbacks(CallbackType.CBT_DECLINE_MATCH, result, obj);
	}
	
	private static void OnAcceptMatchCallback(ServerResult result, object obj)
	{
		DoCallbacks(CallbackType.CBT_ACCEPT_MATCH, result, obj);
	}
	
	/// <summary>
	/// Reward push from the server; AddBattleReward and SpinBattleReward below have their own reply
	/// types.
	/// </summary>
	private static void OnIncomingBattleRewardCallback(ServerResult result, object obj)
	{
		DoCallbacks(CallbackType.CBT_INCOMING_BATTLE_REWARD, result, obj);
	}
	
	private static void OnAddBattleRewardCallback(ServerResult result, object obj)
	{
		DoCallbacks(CallbackType.CBT_ADD_BATTLE_REWARD, result, obj);
	}
	
	private static void OnSpinBattleRewardCallback(ServerResult result, object obj)
	{
		DoCallbacks(CallbackType.CBT_SPIN_BATTLE_REWARD, result, obj);
	}
	
	/// <summary>
	/// Reply to UnlockHero.
	/// </summary>
	private static void OnUnlockHeroCallback(ServerResult result, object obj)
	{
		DoCallbacks(CallbackType.CBT_UNLOCK_HERO, result, obj);
	}
	
	private static void OnGetUnlockConditionsCallback(ServerResult result, object obj)
	{
		DoCallbacks(CallbackType.CBT_UNLOCK_GETCOND, ServerResult.NoError, null);
	}
	
	/// <summary>
	/// Listeners get the server result and a null payload.
	/// </summary>
	private static void OnCompletePVELevelCallback(ServerResult result, object obj)
	{
		DoCallbacks(CallbackType.CBT_SAVE_PVEPROGRESS, result, null);
	}
	
	/// <summary>
	/// Listeners get the server result and a null payload.
	/// </summary>
	private static void OnCompleteSaveTutorialCallback(ServerResult result, object obj)
	{
		DoCallbacks(CallbackType.CBT_SAVE_TUTORIAL_PROGRESS, result, null);
	}

	private static void OnGetPlayerProfileCallback(ServerResult result, object obj)
	{
		DoCallbacks(CallbackType.CBT_GET_USER_PROFILE, result, obj);
	}

	private static void OnGetPlayerInfoCallback(ServerResult result, object obj)
	{
		DoCallbacks(CallbackType.CBT_GET_USER_INFO, result, obj);
	}

	private static void OnGetHistoryRecordCallback(ServerResult result, object obj)
	{
		DoCallbacks(CallbackType.CBT_GET_USER_HISTORY, result, obj);
	}

	private static void OnGetPlayerGameInfoCallback(ServerResult result, object obj)
	{
		DoCallbacks(CallbackType.CBT_GET_USER_GAMEINFO, result, obj);
	}

	/// <summary>
	/// Logs through UnityEngine.Debug and then dispatches; on the server manager the event it is
	/// subscribed to is named OnSpawnCallback.
	/// </summary>
	private static void OnSpawnHeroCallback(ServerResult result, object obj)
	{
		UnityEngine.Debug.Log("GameClientMgr::OnSpawnHeroCallback");
		DoCallbacks(CallbackType.CBT_SPAWN_HERO, result, obj);
	}
	
	/// <summary>
	/// The three donation handlers answer GetDonationRewardList, SendDonation and
	/// GetDonationSummary respectively.
	/// </summary>
	private static void OnGetDonationRewardListCallback(ServerResult result, object payload)
	{
		DoCallbacks(CallbackType.CBT_GET_DONATIONRL, result, payload);
	}
	
	private static void OnSendDonationCallback(ServerResult result, object payload)
	{
		DoCallbacks(CallbackType.CBT_SEND_DONATION, result, payload);
	}
	
	private static void OnGetDonationSummaryCallback(ServerResult result, object payload)
	{
		DoCallbacks(CallbackType.CBT_GET_DONATIONSUM, result, payload);
	}

	/// <summary>
	/// Reply to GetLiveMatches; the server manager event is named OnGetLiveMatches, without the
	/// Callback suffix.
	/// </summary>
	private static void OnGetLiveMatchesCallback(ServerResult result, object payload)
	{
		DoCallbacks(CallbackType.CBT_GET_LIVEMATCHES, result, payload);
	}

	/// <summary>
	/// Replies to GetBossList and GetBossLeaderboard.
	/// </summary>
	private static void OnGetBossListCallback(ServerResult result, object payload)
	{
		DoCallbacks(CallbackType.CBT_GET_BOSSLIST, result, payload);
	}
	private static void OnGetBossLeaderboardCallback(ServerResult result, object payload)
	{
		DoCallbacks(CallbackType.CBT_GET_BOSS_LEADERBOARD, result, payload);
	}

	/// <summary>
	/// Reply to CreateTeam.
	/// </summary>
	private static void OnCreateTeamCallback(ServerResult result, object payload)
	{
		DoCallbacks(CallbackType.CBT_TEAM_CREATE, result, payload);
	}

	/// <summary>
	/// Reply for another user's team-member lookup, requested through GetUserInfo with
	/// CBT_GET_USER_TEAMMEMBERINFO; the local player's own record comes through
	/// OnGetMyTeamMemberInfoCallback.
	/// </summary>
	private static void OnGetTeamMemberInfoCallback(ServerResult result, object payload)
	{
		DoCallbacks(CallbackType.CBT_GET_USER_TEAMMEMBERINFO, result, payload);
	}



	private static void OnGetTeamInfoCallback(ServerResult result, object payload)
	{
		DoCallbacks(CallbackType.CBT_GET_TEAM_INFO, result, payload);
	}

	private static void OnGetMyTeamMemberInfoCallback(ServerResult result, object payload)
	{
		DoCallbacks(CallbackType.CBT_GET_MY_TEAM_MEMBER_INFO, result, payload);
	}

	private static void OnTeamJoinCallback(ServerResult result, object payload)
	{
		DoCallbacks(CallbackType.CBT_TEAM_JOIN, result, payload);
	}

	private static void OnTeamApproveCallback(ServerResult result, object payload)
	{
		DoCallbacks(CallbackType.CBT_TEAM_APPROVE, result, payload);
	}

	private static void OnTeamKickCallback(ServerResult result, object payload)
	{
		DoCallbacks(CallbackType.CBT_TEAM_KICK, result, payload);
	}

	private static void OnTeamRejectCallback(ServerResult result, object payload)
	{
		DoCallbacks(CallbackType.CBT_TEAM_REJECT, result, payload);
	}

	private static void OnTeamLeaveCallback(ServerResult result, object payload)
	{
		DoCallbacks(CallbackType.CBT_TEAM_LEAVE, result, payload);
	}

	private static void OnTeamDisbandCallback(ServerResult result, object payload)
	{
		DoCallbacks(CallbackType.CBT_TEAM_DISBAND, result, payload);
	}

	/// <summary>
	/// Reply to GetTeamLeaderboard; the server event is spelled OnGetTeamLeaderBoardCallback.
	/// </summary>
	private static void OnGetTeamLeaderboardCallback(ServerResult result, object payload)
	{
		DoCallbacks(CallbackType.CBT_GET_TEAM_LEADERBOARD, result, payload);
	}

	private static void OnGetRecommendedTeamListCallback(ServerResult result, object payload)
	{
		DoCallbacks(CallbackType.CBT_GET_RECOMMENDED_TEAM_LIST, result, payload);
	}

	private static void OnTeamPromoteLeaderCallback(ServerResult result, object payload)
	{
		DoCallbacks(CallbackType.CBT_TEAM_PROMOTE_LEADER, result, payload);
	}


	private static void OnTeamSearchCallback(ServerResult result, object payload)
	{
		DoCallbacks(CallbackType.CBT_TEAM_SEARCH, result, payload);
	}

	private static void OnTeamChangeLogoCallback(ServerResult result, object payload)
	{
		DoCallbacks(CallbackType.CBT_TEAM_CHANGE_LOGO, result, payload);
	}

	private static void OnTeamChangeJoinMethodCallback(ServerResult result, object payload)
	{
		DoCallbacks(CallbackType.CBT_TEAM_CHANGE_JOIN_METHOD, result, payload);
	}

	private static void OnGetTeamRankCallback(ServerResult result, object payload)
	{
		DoCallbacks(CallbackType.CBT_GET_TEAM_RANK, result, payload);
	}

	/// <summary>
	/// The INCOMING_TEAM handlers from here on carry team events pushed by the server; each has a
	/// ListenToIncomingTeam method for persistent listeners.
	/// </summary>
	private static void OnIncomingTeamAcceptCallback(ServerResult result, object payload)
	{
		DoCallbacks(CallbackType.CBT_INCOMING_TEAM_JOIN_ACCEPT, result, payload);
	}

	private static void OnIncomingTeamRejectCallback(ServerResult result, object payload)
	{
		DoCallbacks(CallbackType.CBT_INCOMING_TEAM_JOIN_REJECT, result, payload);
	}

	private static void OnIncomingTeamKickCallback(ServerResult result, object payload)
	{
		DoCallbacks(CallbackType.CBT_INCOMING_TEAM_KICK, result, payload);
	}

	private static void OnIncomingTeamDisbandCallback(ServerResult result, object payload)
	{
		DoCallbacks(CallbackType.CBT_INCOMING_TEAM_DISBAND, result, payload);
	}

	private static void OnIncomingTeamPromoteCallback(ServerResult result, object payload)
	{
		DoCallbacks(CallbackType.CBT_INCOMING_TEAM_PROMOTE, result, payload);
	}
	#endregion

	#region Init Client Manager

	/// <summary>
	/// Must run before any other member, since it creates the callback dictionaries that every
	/// request and listener writes into. Calling it again keeps the first server manager,
	/// subscribes every handler below a second time, so each of those events then dispatches twice,
	/// and replaces both dictionaries, dropping every queued and persistent callback.
	/// </summary>
	public static void InitMgr(ServerManager _serverMgr)
	{
		// Init server manager (Singleton?)
		if( serverMgr == null)
		{
			// A later InitMgr with a different manager is ignored here, and the subscriptions
			// below still go to the first one.
			serverMgr = _serverMgr;
		}

		// A new request object on every init, so any earlier invite target is dropped.
		FriendPvpTarget = new FriendPvpRequest();
		
		// Handle Login Events
		serverMgr.OnDisconnectCallback += OnDisconnectCallback;
		serverMgr.OnLoginCallback += OnLoginCallback;
		serverMgr.OnLoginGTokenCallback += OnLoginGTokenCallback;
		serverMgr.OnRegisterGTokenCallback += OnRegisterGTokenCallback;
		serverMgr.OnLoginExternalCallback += OnLoginExternalCallback;
		serverMgr.OnBindSocialAccountCallback += OnBindExternalCallback;
		serverMgr.OnUnBindSocialAccountCallback += OnUnbindExternalCallback;
		serverMgr.OnRegisterActualAccountCallback += OnRegisterActualAccountCallback;
		serverMgr.OnRegisterGuestAccountCallback += OnRegisterGuestAccountCallback;
		serverMgr.OnRegisterGTokenAccountCallback += OnRegisterGTokenAccountCallback;
		serverMgr.OnUpdateGuestAccountCallback += OnUpgradeGuestAccountCallback;
		serverMgr.OnPlayerProfileUpdatedCallback += OnPlayerProfileUpdatedCallback;
		serverMgr.OnPlayerInfoUpdatedCallback += OnPlayerInfoUpdatedCallback;
		serverMgr.OnHistoryRecordUpdatedCallback += OnHistoryRecordUpdatedCallback;
		serverMgr.OnGameInfoUpdatedCallback += OnGameInfoUpdatedCallback;
		serverMgr.OnUserInfoUpdatedCallback += OnUserInfoUpdatedCallback;
		serverMgr.OnFriendListUpdatedCallback += OnFriendListUpdatedCallback;
		serverMgr.OnTeamMemberInfoUpdateCallback += OnTeamMemberInfoUpdateCallback;

		// Handle PlayerData Update Events
		serverMgr.OnResetPasswordCallback += OnResetPasswordCallback;
		serverMgr.OnChangeNicknameCallback += OnChangeNicknameCallback;
		serverMgr.OnChangeEmailCallback += OnChangeEmailCallback;
		serverMgr.OnVerifyEmailCallback += OnVerifyEmailCallback;
		serverMgr.OnChangePasswordCallback += OnChangePasswordCallback;
		serverMgr.OnChangePortraitCallback += OnChangePortraitCallback;
		serverMgr.OnChangeSkinCallback += OnChangeSkinCallback;
		serverMgr.OnChangeAvatarCallback += OnChangeAvatarCallback;

		// Handle Shopping events
		serverMgr.OnGetLatestPrice_HeroCallback += OnGetLatestPrice_HeroCallback;
		serverMgr.OnGetLatestPrice_ItemCallback += OnGetLatestPrice_ItemCallback;
		serverMgr.OnGetLatestPrice_PortraitCallback += OnGetLatestPrice_PortraitCallback;

		serverMgr.OnBuyIAPCallback += OnBuyIAPCallBack;
		serverMgr.OnBuyPortraitCallback += OnBuyPortraitCallback;
		serverMgr.OnBuyHeroCallback += OnBuyHeroCallback;
		serverMgr.OnBuySkinCallback += OnBuySkinCallback;

		serverMgr.OnAddToWishlistCallback += OnAddToWishlistCallback;
		serverMgr.OnRecieveGiftCallback += OnRecieveGiftCallback;
		serverMgr.OnRemoveFromWishlistCallback += OnRemoveFromWishlistCallback;
		serverMgr.OnOverwriteDeckCallback += OnOverwriteDeckCallback;
		serverMgr.OnRemoveDeckCallback += OnRemoveDeckCallback;

		serverMgr.OnIncomingUnlockHeroesCallback += OnIncomingUnlockHeroesCallback;
		serverMgr.OnUnlockHeroCallback += OnUnlockHeroCallback;
	
		// Others
		serverMgr.OnCompletePVELevelCallback += OnCompletePVELevelCallback;
		serverMgr.OnCompleteTutorialLevelCallback += OnCompleteSaveTutorialCallback;		

		serverMgr.OnSearchUserCallback += OnSearchUserCallback;
		serverMgr.OnGetPlayerProfileCallback += OnGetPlayerProfileCallback;
		serverMgr.OnGetPlayerInfoCallback += OnGetPlayerInfoCallback;
		serverMgr.OnGetHistoryRecordCallback += OnGetHistoryRecordCallback;
		serverMgr.OnGetGameInfoCallback += OnGetPlayerGameInfoCallback;

		serverMgr.OnGiftItemCallback += OnGiftItemCallback;
		
		serverMgr.OnAddFriendCallback += OnAddFriendCallback;
		serverMgr.OnRemoveFriendCallback += OnRemoveFriendCallback;	
		serverMgr.OnGetFbFriendsCallback += OnGetFbFriendsCallback;
		serverMgr.OnFriendReqAcceptCallback += OnFriendReqAcceptCallback;
		serverMgr.OnFriendReqRejectCallback += OnFriendReqRejectCallback;
		serverMgr.OnIncomingFriendReqAcceptCallback += OnIncomingFriendReqAcceptCallback;
		serverMgr.OnIncomingFriendReqRejectCallback += OnIncomingFriendReqRejectCallback;
		
		
		serverMgr.OnGetChatRoomsCallback += OnGetChatRoomsCallback;
		serverMgr.OnJoinRoomCallback += OnJoinRoomCallback;
		serverMgr.OnExitRoomCallback += OnExitRoomCallback;
		serverMgr.OnSendChatMessageCallback += OnSendChatMessageCallback;
		serverMgr.OnSendRoomMessageCallback += OnSendRoomMessageCallback;
		serverMgr.OnIncomingChatMessageCallback += OnIncomingChatMessageCallback;
		serverMgr.OnIncomingRoomMessageCallback += OnIncomingRoomMessageCallback;
		
		serverMgr.OnIncomingFriendRequestCallback += OnIncomingFriendRequestCallback;
		serverMgr.OnIncomingFriendRemoveCallback += OnIncomingFriendRemoveCallback;

		serverMgr.OnIncomingFriendWishCallback += OnIncomingFriendWishCallback;
		serverMgr.OnIncomingFriendGiftCallback += OnIncomingFriendGiftCallback;

		serverMgr.OnIncomingFriendOnlineCallback += OnIncomingFriendOnlineCallback;
		serverMgr.OnIncomingFriendOfflineCallback += OnIncomingFriendOfflineCallback;

		serverMgr.OnGetLeaderboardCallback += OnGetLeaderboardCallback;
		serverMgr.OnGetLeaderboardMonthCallback += OnGetLeaderboardMonthCallback;
		serverMgr.OnGetFriendLeaderboardCallback += OnGetFriendLeaderboardCallback;
		serverMgr.OnGetPvpRoomsCallback += OnGetPvpRoomsCallback;
	
		serverMgr.OnFriendPvpInviteCallback += OnFriendPvpInviteCallback;
		serverMgr.OnFriendPvpCancelCallback += OnFriendPvpCancelCallback;
		serverMgr.OnFriendPvpAcceptCallback += OnFriendPvpAcceptCallback;
		serverMgr.OnFriendPvpRejectCallback += OnFriendPvpRejectCallback;
		
		serverMgr.OnIncomingFriendPvpInviteCallback += OnIncomingFriendPvpInviteCallback;
		serverMgr.OnIncomingFriendPvpCancelCallback += OnIncomingFriendPvpCancelCallback;
		serverMgr.OnIncomingFriendPvpAcceptCallback += OnIncomingFriendPvpAcceptCallback;
		serverMgr.OnIncomingFriendPvpRejectCallback += OnIncomingFriendPvpRejectCallback;
		serverMgr.OnIncomingFriendPvpResetSeriesCallback += OnIncomingFriendPvpResetSeriesCallback;

		serverMgr.OnIncomingPvpRejectCallback += OnIncomingPvpRejectCallback;

		serverMgr.OnIncomingBattleRewardCallback += OnIncomingBattleRewardCallback;
		serverMgr.OnAddBattleRewardCallback += OnAddBattleRewardCallback;
		serverMgr.OnSpinBattleRewardCallback += OnSpinBattleRewardCallback;

		serverMgr.OnSpawnCallback += OnSpawnHeroCallback;
		
		serverMgr.OnGetDonationRewardListCallback += OnGetDonationRewardListCallback;
		serverMgr.OnSendDonationCallback += OnSendDonationCallback;
		serverMgr.OnGetDonationSummaryCallback += OnGetDonationSummaryCallback;

		serverMgr.OnGetLiveMatches += OnGetLiveMatchesCallback;
		serverMgr.OnGTokenBindCallback += OnGTokenBindCallback;

		serverMgr.OnGetBossListCallback += OnGetBossListCallback;
		serverMgr.OnGetBossLeaderboardCallback += OnGetBossLeaderboardCallback;

		serverMgr.OnCreateTeamCallback += OnCreateTeamCallback;
		serverMgr.OnGetTeamInfoCallback += OnGetTeamInfoCallback;
		serverMgr.OnGetTeamMemberInfoCallback += OnGetTeamMemberInfoCallback;
		serverMgr.OnGetMyTeamMemberInfoCallback += OnGetMyTeamMemberInfoCallback;
		serverMgr.OnGetTeamLeaderBoardCallback	+= OnGetTeamLeaderboardCallback;
		serverMgr.OnGetRecommendedTeamListCallback	+= OnGetRecommendedTeamListCallback;
		serverMgr.OnGetTeamRankCallback += OnGetTeamRankCallback;
		serverMgr.OnTeamJoinCallback += OnTeamJoinCallback;
		serverMgr.OnTeamApproveCallback += OnTeamApproveCallback;
		serverMgr.OnTeamDisbandCallback += OnTeamDisbandCallback;
		serverMgr.OnTeamKickCallback += OnTeamKickCallback;
		serverMgr.OnTeamLeaveCallback += OnTeamLeaveCallback;
		serverMgr.OnTeamRejectCallback += OnTeamRejectCallback;
		serverMgr.OnTeamPromoteLeaderCallback += OnTeamPromoteLeaderCallback;
		serverMgr.OnTeamSearchCallback += OnTeamSearchCallback;
		serverMgr.OnTeamChangeLogoCallback += OnTeamChangeLogoCallback;
		serverMgr.OnTeamChangeJoinMethodCallback += OnTeamChangeJoinMethodCallback;
		serverMgr.OnIncomingTeamJoinAcceptCallback += OnIncomingTeamAcceptCallback;
		serverMgr.OnIncomingTeamJoinRejectCallback += OnIncomingTeamRejectCallback;
		serverMgr.OnIncomingTeamKickCallback += OnIncomingTeamKickCallback;
		serverMgr.OnIncomingTeamDisbandCallback += OnIncomingTeamDisbandCallback;
		serverMgr.OnIncomingTeamPromoteCallback += OnIncomingTeamPromoteCallback;
		// Init callback list
		RemoveOnCallbackDictionary		= new Dictionary<CallbackType, List<CallbackObj>>();
		// Fresh dictionaries mean any callback registered before this point is gone, so long-lived
		// ListenTo registrations have to be made after InitMgr.
		CallbackDictionary 				= new Dictionary<CallbackType, List<CallbackObj>>();

		APIManager.Init();
	}
	
	/// <summary>
	/// Clears both callback dictionaries first, so one-shot callbacks still waiting on a reply are
	/// dropped without being called, then unsubscribes the handlers listed below from the server
	/// manager. serverMgr itself stays set, so a later InitMgr reuses the same manager and
	/// subscribes again.
	/// </summary>
	public static void FreeMgr()
	{
		// Clean up callbacks
		CleanUpCallback();
		
		serverMgr.OnLoginCallback -= OnLoginCallback;
		serverMgr.OnLoginGTokenCallback -= OnLoginGTokenCallback;
		serverMgr.OnRegisterGTokenCallback -= OnRegisterGTokenCallback;
		serverMgr.OnLoginExternalCallback -= OnLoginExternalCallback;
		serverMgr.OnBindSocialAccountCallback -= OnBindExternalCallback;
		serverMgr.OnUnBindSocialAccountCallback -= OnUnbindExternalCallback;

		serverMgr.OnRegisterActualAccountCallback -= OnRegisterActualAccountCallback;
		serverMgr.OnRegisterGuestAccountCallback -= OnRegisterGuestAccountCallback;
		serverMgr.OnRegisterGTokenAccountCallback -= OnRegisterGTokenAccountCallback;
		serverMgr.OnUpdateGuestAccountCallback -= OnUpgradeGuestAccountCallback;
		serverMgr.OnPlayerProfileUpdatedCallback -= OnPlayerProfileUpdatedCallback;
		serverMgr.OnPlayerInfoUpdatedCallback -= OnPlayerInfoUpdatedCallback;
		serverMgr.OnHistoryRecordUpdatedCallback -= OnHistoryRecordUpdatedCallback;
		serverMgr.OnGameInfoUpdatedCallback -= OnGameInfoUpdatedCallback;
		serverMgr.OnUserInfoUpdatedCallback -= OnUserInfoUpdatedCallback;
		serverMgr.OnFriendListUpdatedCallback -= OnFriendListUpdatedCallback;
		serverMgr.OnTeamMemberInfoUpdateCallback -= OnTeamMemberInfoUpdateCallback;
		
		serverMgr.OnResetPasswordCallback -= OnResetPasswordCallback;
		serverMgr.OnChangeNicknameCallback -= OnChangeNicknameCallback;
		serverMgr.OnChangeEmailCallback -= OnChangeEmailCallback;
		serverMgr.OnVerifyEmailCallback -= OnVerifyEmailCallback;
		serverMgr.OnChangePasswordCallback -= OnChangePasswordCallback;
		serverMgr.OnChangePortraitCallback -= OnChangePortraitCallback;
		serverMgr.OnChangeSkinCallback -= OnChangeSkinCallback;
		serverMgr.OnChangeAvatarCallback -= OnChangeAvatarCallback;

		serverMgr.OnGetLatestPrice_HeroCallback -= OnGetLatestPrice_HeroCallback;
		serverMgr.OnGetLatestPrice_ItemCallback -= OnGetLatestPrice_ItemCallback;
		serverMgr.OnGetLatestPrice_PortraitCallback -= OnGetLatestPrice_PortraitCallback;

		serverMgr.OnBuyIAPCallback -= OnBuyIAPCallBack;
		serverMgr.OnBuyPortraitCallback -= OnBuyPortraitCallback;
		serverMgr.OnBuyHeroCallback -= OnBuyHeroCallback;
		serverMgr.OnBuySkinCallback -= OnBuySkinCallback;
		
		serverMgr.OnAddToWishlistCallback -= OnAddToWishlistCallback;
		serverMgr.OnRemoveFromWishlistCallback -= OnRemoveFromWishlistCallback;
		serverMgr.OnOverwriteDeckCallback -= OnOverwriteDeckCallback;
		serverMgr.OnRemoveDeckCallback -= OnRemoveDeckCallback;
		
		serverMgr.OnIncomingUnlockHeroesCallback -= OnIncomingUnlockHeroesCallback;
		serverMgr.OnUnlockHeroCallback -= OnUnlockHeroCallback;
		
		serverMgr.OnCompletePVELevelCallback -= OnCompletePVELevelCallback;
		serverMgr.OnCompleteTutorialLevelCallback -= OnCompleteSaveTutorialCallback;

		serverMgr.OnSearchUserCallback -= OnSearchUserCallback;
		serverMgr.OnGetPlayerProfileCallback -= OnGetPlayerProfileCallback;
		serverMgr.OnGetPlayerInfoCallback -= OnGetPlayerInfoCallback;
		serverMgr.OnGetHistoryRecordCallback -= OnGetHistoryRecordCallback;
		serverMgr.OnGetGameInfoCallback -= OnGetPlayerGameInfoCallback;

		serverMgr.OnGiftItemCallback -= OnGiftItemCallback;
		serverMgr.OnRecieveGiftCallback -= OnRecieveGiftCallback;
		
		serverMgr.OnAddFriendCallback -= OnAddFriendCallback;
		serverMgr.OnRemoveFriendCallback -= OnRemoveFriendCallback;
		serverMgr.OnGetFbFriendsCallback -= OnGetFbFriendsCallback;
		serverMgr.OnFriendReqAcceptCallback -= OnFriendReqAcceptCallback;
		serverMgr.OnFriendReqRejectCallback -= OnFriendReqRejectCallback;

		serverMgr.OnIncomingFriendReqAcceptCallback -= OnIncomingFriendReqAcceptCallback;
		serverMgr.OnIncomingFriendReqRejectCallback -= OnIncomingFriendReqRejectCallback;

		serverMgr.OnGetChatRoomsCallback -= OnGetChatRoomsCallback;
		serverMgr.OnJoinRoomCallback -= OnJoinRoomCallback;
		serverMgr.OnExitRoomCallback -= OnExitRoomCallback;
		serverMgr.OnSendChatMessageCallback -= OnSendChatMessageCallback;
		serverMgr.OnSendRoomMessageCallback -= OnSendRoomMessageCallback;
		serverMgr.OnIncomingChatMessageCallback -= OnIncomingChatMessageCallback;
		serverMgr.OnIncomingRoomMessageCallback -= OnIncomingRoomMessageCallback;
	
		serverMgr.OnIncomingFriendRequestCallback -= OnIncomingFriendRequestCallback;
		serverMgr.OnIncomingFriendRemoveCallback -= OnIncomingFriendRemoveCallback;

		serverMgr.OnIncomingFriendWishCallback -= OnIncomingFriendWishCallback;
		serverMgr.OnIncomingFriendGiftCallback -= OnIncomingFriendGiftCallback;

		serverMgr.OnIncomingFriendOnlineCallback -= OnIncomingFriendOnlineCallback;
		serverMgr.OnIncomingFriendOfflineCallback -= OnIncomingFriendOfflineCallback;


		serverMgr.OnGetLeaderboardCallback -= OnGetLeaderboardCallback;
		serverMgr.OnGetLeaderboardMonthCallback -= OnGetLeaderboardMonthCallback;
		serverMgr.OnGetFriendLeaderboardCallback -= OnGetFriendLeaderboardCallback;
		serverMgr.OnGetPvpRoomsCallback -= OnGetPvpRoomsCallback;
		
		serverMgr.OnFriendPvpInviteCallback -= OnFriendPvpInviteCallback;
		serverMgr.OnFriendPvpCancelCallback -= OnFriendPvpCancelCallback;
		serverMgr.OnFriendPvpAcceptCallback -= OnFriendPvpAcceptCallback;
		serverMgr.OnFriendPvpRejectCallback -= OnFriendPvpRejectCallback;
		
		serverMgr.OnIncomingPvpRejectCallback -= OnIncomingPvpRejectCallback;

		serverMgr.OnIncomingFriendPvpInviteCallback -= OnIncomingFriendPvpInviteCallback;
		serverMgr.OnIncomingFriendPvpCancelCallback -= OnIncomingFriendPvpCancelCallback;
		serverMgr.OnIncomingFriendPvpAcceptCallback -= OnIncomingFriendPvpAcceptCallback;
		serverMgr.OnIncomingFriendPvpRejectCallback -= OnIncomingFriendPvpRejectCallback;
		serverMgr.OnIncomingFriendPvpResetSeriesCallback -= OnIncomingFriendPvpResetSeriesCallback;

		serverMgr.OnIncomingBattleRewardCallback -= OnIncomingBattleRewardCallback;
		serverMgr.OnAddBattleRewardCallback -= OnAddBattleRewardCallback;
		serverMgr.OnSpinBattleRewardCallback -= OnSpinBattleRewardCallback;

		serverMgr.OnSpawnCallback -= OnSpawnHeroCallback;

		serverMgr.OnGetLiveMatches -= OnGetLiveMatchesCallback;
		serverMgr.OnGTokenBindCallback -= OnGTokenBindCallback;

		serverMgr.OnGetBossListCallback -= OnGetBossListCallback;
		serverMgr.OnGetBossLeaderboardCallback -= OnGetBossLeaderboardCallback;

		serverMgr.OnCreateTeamCallback -= OnCreateTeamCallback;
		serverMgr.OnGetTeamInfoCallback -= OnGetTeamInfoCallback;
		serverMgr.OnGetTeamMemberInfoCallback -= OnGetTeamMemberInfoCallback;
		serverMgr.OnGetMyTeamMemberInfoCallback -= OnGetMyTeamMemberInfoCallback;
		serverMgr.OnGetTeamLeaderBoardCallback -= OnGetTeamLeaderboardCallback;
		serverMgr.OnGetRecommendedTeamListCallback -= OnGetRecommendedTeamListCallback;
		serverMgr.OnGetTeamRankCallback -= OnGetTeamRankCallback;
		serverMgr.OnTeamJoinCallback -= OnTeamJoinCallback;
		serverMgr.OnTeamApproveCallback -= OnTeamApproveCallback;
		serverMgr.OnTeamDisbandCallback -= OnTeamDisbandCallback;
		serverMgr.OnTeamKickCallback -= OnTeamKickCallback;
		serverMgr.OnTeamLeaveCallback -= OnTeamLeaveCallback;
		serverMgr.OnTeamRejectCallback -= OnTeamRejectCallback;
		serverMgr.OnTeamPromoteLeaderCallback -= OnTeamPromoteLeaderCallback;
		serverMgr.OnTeamSearchCallback -= OnTeamSearchCallback;
		serverMgr.OnTeamChangeLogoCallback -= OnTeamChangeLogoCallback;
		serverMgr.OnTeamChangeJoinMethodCallback -= OnTeamChangeJoinMethodCallback;
		serverMgr.OnIncomingTeamJoinAcceptCallback -= OnIncomingTeamAcceptCallback;
		serverMgr.OnIncomingTeamJoinRejectCallback -= OnIncomingTeamRejectCallback;
		serverMgr.OnIncomingTeamKickCallback -= OnIncomingTeamKickCallback;
		serverMgr.OnIncomingTeamDisbandCallback -= OnIncomingTeamDisbandCallback;
		serverMgr.OnIncomingTeamPromoteCallback -= OnIncomingTeamPromoteCallback;

	}

	#endregion

	#region Get Episodes - Leaderboard, Chatrooms, etc
	/// <summary>
	/// Gets the server time.
	/// This is only useable if the server time has been set - which happens only when
	/// a player logs in.
	/// </summary>
	/// <returns>The server time.</returns>
	public static DateTime GetServerTime()
	{
		return serverMgr.ServerTime.Now;
	}
	
	/// <summary>
	/// These accessors read the server manager's current value on each call; nothing is cached in
	/// this class.
	/// </summary>
	public static ProfileInfo GetMyProfileInfo()
	{
		return serverMgr.ProfileInfo;
	}
	
	public static PlayerInfo GetMyPlayerInfo()
	{
		return serverMgr.PlayerInfo;
	}
	
	public static HistoryRecord GetMyHistoryRecord()
	{
		return serverMgr.HistoryRecord;
	}
	public static GameInfo GetMyGameInfo()
	{
		return serverMgr.GameInfo;
	}
	
	public static UserInfo GetMyUserInfo()
	{
		return serverMgr.UserInfo;
	}

	public static TeamMemberInfo GetMyTeamMemberInfo()
	{
		return serverMgr.TeamMemberInfo;
	}
	// Episode - FRIEND DATA
	public static void FlushFriendEvents()
	{
		// Asks the server manager to flush pending friend requests first and its delayed friend
		// adds second; the delay is chosen per request through AddFriend's delayAddFriend flag.
		serverMgr.AttemptToFlushFriendReq();
		serverMgr.FlushDelayedFriendAdd();
	}

	/// <summary>
	/// True when the hero was purchased in either faction or appears in either unlocked collection.
	/// The purchased collections are keyed by the id as a string, while the unlocked ones are
	/// searched with the int itself: hero 12 is checked as key "12" in the purchased dictionaries
	/// and as 12 in the unlocked ones.
	/// </summary>
	public static bool IsHeroUnlocked(int heroId)
	{
		return IsHeroCollected(heroId) || serverMgr.GameInfo.HeavenHeroesUnlocked.Contains(heroId) || serverMgr.GameInfo.HellHeroesUnlocked.Contains(heroId);
	}

	/// <summary>
	/// Purchase alone decides this, so a hero that is unlocked but not bought counts as unlocked in
	/// IsHeroUnlocked but not as collected here.
	/// </summary>
	public static bool IsHeroCollected(int heroId)
	{
		return serverMgr.GameInfo.HeavenHeroesPurchased.ContainsKey(heroId.ToString()) || serverMgr.GameInfo.HellHeroesPurchased.ContainsKey(heroId.ToString());
	}
	
	public static bool IsHeroSkinCollected(int skinId)
	{
		return serverMgr.GameInfo.HeroSkinCollected.Contains(skinId);
	}
	
	public static bool IsPortraitCollected(int portraitId)
	{
		return serverMgr.GameInfo.PortraitsCollected.Contains(portraitId);
	}
	
	/// <summary>
	/// A stage counts as completed if its id is a key in either the Heaven or the Hell record; ids
	/// are turned into strings, so stage 5 is looked up as "5", and the same id in both factions is
	/// not told apart.
	/// </summary>
	public static bool IsLevelCompleted(int levelId)
	{
		return serverMgr.HistoryRecord.CompletedHeavenStage.ContainsKey(levelId.ToString()) || 
			serverMgr.HistoryRecord.CompletedHellStage.ContainsKey(levelId.ToString());
	}

	/// <summary>
	/// Gets the friend list.
	/// </summary>
	/// <returns>The friend list.</returns>
	public static Dictionary<long, ProfileInfo> GetFriendList()
	{
		// Keyed by the friend's user id.
		return serverMgr.FriendList;
	}	

	// Friend request pending for adds, as well as removing
	/// <summary>
	/// Gets the pending friend add a player (It is not officially an app-friend).
	/// </summary>
	/// <returns>The pending friend add.</returns>
	public static Dictionary<long, ProfileInfo> GetPendingFriendAdd()
	{
		return serverMgr.PendingAdd;
	}

	/// <summary>
	/// Copies only AvatarId, Nickname and Portrait into the stored friend entry and leaves its
	/// other fields as they were; the ref parameter is only read. An id that is not in the friend
	/// list is ignored entirely.
	/// </summary>
	public static void UpdateFriendProfile(long _UId, ref ProfileInfo profile) 
	{
		if (serverMgr.FriendList.ContainsKey (_UId)) {
			serverMgr.FriendList[_UId].AvatarId = profile.AvatarId;
			serverMgr.FriendList[_UId].Nickname = profile.Nickname;
			serverMgr.FriendList[_UId].Portrait = profile.Portrait;
			// Runs after the profile fields are copied, and only for ids that are in the friend
			// list.
			serverMgr.ClearPendingPresenceEvent(_UId);

		}
	}

	/// <summary>
	/// Gets the pending friend deletes.
	/// </summary>
	/// <returns>The pending friend deletes.</returns>
	public static Dictionary<long, ProfileInfo> GetPendingList()
	{
		return serverMgr.PendingAdd;
	}

	/// <summary>
	/// Gets the friend requests (people who sent us a friend request).
	/// </summary>
	/// <returns>The friend requests.</returns>
	public static List<string> GetFriendRequests()
	{
		// Entries are strings, unlike the long-keyed friend dictionaries above.
		return serverMgr.FriendRequest;
	}
	
	/// <summary>
	/// Gets the chat log of other players.
	/// </summary>
	/// <returns>The chat log.</returns>
	/// <param name="_UId">U identifier.</param>
	public static List<ChatLogEntry> GetChatLog(long _UId)
	{
		// Chat logs are keyed by the user id as a string, so user 42 is looked up as "42". Reading
		// a log also marks it read; RemoveFriend calls this and ignores the result, which clears
		// the friend's unread flag before removal.
		if( serverMgr.ChatLog.ContainsKey(_UId.ToString()) )
		{
			// The message is reset back to false.
			serverMgr.ChatLog[_UId.ToString()].NewMsg = false;
			
			return serverMgr.ChatLog[_UId.ToString()].ChatLog;
		}
		
		// A user with no log yields null rather than an empty list, so callers must check before
		// iterating.
		return null;
	}

	/// <summary>
	/// Determines whether you have a new chat msg.
	/// </summary>
	/// <returns><c>true</c> if you have a new chat message; otherwise, <c>false</c>.</returns>
	public static bool IsNewChatMsg(long _UId)
	{
		// Only reads the flag, unlike GetChatLog, which clears it.
		if( serverMgr.ChatLog.ContainsKey(_UId.ToString()) )
		{
			return serverMgr.ChatLog[_UId.ToString()].NewMsg;
		}
		
		return false;
	}

	/// <summary>
	/// Determines whether you have a new chat message.
	/// </summary>
	/// <returns><c>true</c> if you have a new chat message; otherwise, <c>false</c>.</returns>
	public static bool IsNewChatMsg()
	{
		// Stops at the first conversation with its flag set; an empty chat log returns false.
		foreach(KeyValuePair<string, ChatInfo> pair in serverMgr.ChatLog)
		{
			if(pair.Value.NewMsg)
				return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Gets the room log.
	/// </summary>
	/// <returns>The room log.</returns>
	/// <param name="roomName">Room name.</param>
	public static List<ChatLogEntry> GetRoomLog(string roomName)
	{
		// Same read-and-clear behaviour as GetChatLog, but keyed directly by the room name.
		if( serverMgr.RoomLog.ContainsKey(roomName) )
		{
			// The message is reset back to false.
			serverMgr.RoomLog[roomName].NewMsg = false;
			
			return serverMgr.RoomLog[roomName].ChatLog;
		}
		
		return null;
	}

	/// <summary>
	/// Removes the entry at index 0 of the room's log; a missing room or an empty log is left
	/// alone. With entries [a, b, c], one call leaves [b, c].
	/// </summary>
	public static void PopRoomMsg(string roomName)
	{
		if(serverMgr.RoomLog.ContainsKey(roomName) && (serverMgr.RoomLog[roomName].ChatLog.Count > 0))
		{
			serverMgr.RoomLog[roomName].ChatLog.RemoveAt(0);
		}
	}
	
	/// <summary>
	/// Determines whether this instance has login info.
	/// If this returns true, it means that the player account was not reset, so it can
	/// attempt to re-login.
	/// </summary>
	/// <returns><c>true</c> if this instance has login info; otherwise, <c>false</c>.</returns>
	public static bool HasLoginInfo()
	{
		// True when any of the four stored account kinds exists; AutoLogin tries them in its own
		// order: GToken, actual account, Facebook, guest.
		return serverMgr.HasActualAccount || HasGuestLoginInfo() || serverMgr.HasGTokenAccount || serverMgr.HasFacebookAccount;
	}

	public static bool HasGuestLoginInfo()
	{
		return serverMgr.HasGuestAccount;
	}

	/// <summary>
	/// With includeGuestAcc false only a non-guest login counts; the GToken paths use
	/// IsLogin(false) to choose between a fresh login and binding to the current account.
	/// </summary>
	public static bool IsLogin(bool includeGuestAcc = true)
	{
		if( includeGuestAcc ) {
			return serverMgr.IsGuestAccountLogin || serverMgr.IsLogin;
		}

		return serverMgr.IsLogin;
	}
	
	public static bool IsLoginAsGuest()
	{
		return serverMgr.IsGuestAccountLogin;
	}
	
	/// <summary>
	/// ListenTo methods add persistent listeners that stay until the same delegate is passed again
	/// with bRemove true, or until FreeMgr or InitMgr drops them. The parameter does not have to
	/// match on removal.
	/// </summary>
	public static void ListenToDisconnect(GameClientMgrCallback _callback, object _callbackParm = null, bool bRemove = false)
	{
		AddToCallbackDictionary(CallbackType.CBT_DISCONNECT, _callback, _callbackParm, bRemove);
	}
	
	/// <summary>
	/// Registers for whichever type is passed; nothing here rejects a type outside the UPDATED_*
	/// group named in the switch, so any CallbackType can be listened to through this method.
	/// </summary>
	public static void ListenToPlayerStatsChange(CallbackType _infoType, GameClientMgrCallback _callback, object _callbackParm = null, bool bRemove = false)
	{
		AddToCallbackDictionary(_infoType, _callback, _callbackParm, bRemove);
		
		switch(_infoType)
		{
		case CallbackType.CBT_UPDATED_PLAYER_PROFILE:
			break;
		case CallbackType.CBT_UPDATED_PLAYER_INFO:
			break;
		case CallbackType.CBT_UPDATED_PLAYER_HISTORY:
			break;
		case CallbackType.CBT_UPDATED_PLAYER_GAMEINFO:
			break;
		case CallbackType.CBT_UPDATED_PLAYER_USERINFO:
			break;
		case CallbackType.CBT_UPDATED_FRIENDLIST:
			break;
		case CallbackType.CBT_UPDATED_TEAM_MEMBERINFO:
			break;
		}
	}
	
	public static void ListenToIncomingUnlockHeroes(GameClientMgrCallback _callback, object _callbackParm = null, bool bRemove = false)
	{
		AddToCallbackDictionary(CallbackType.CBT_INCOMING_UNLOCK, _callback, _callbackParm, bRemove);
	}
	
	/// <summary>
	/// Listens for chat pushed by individual users; the stored conversation is read afterwards
	/// through GetChatLog, keyed by the sender's id.
	/// </summary>
	public static void ListenToIncomingChatMessage(GameClientMgrCallback _callback, object _callbackParm = null, bool bRemove = false)
	{
		AddToCallbackDictionary(CallbackType.CBT_CHATMSG_RECEIVE, _callback, _callbackParm, bRemove);
	}
	
	/// <summary>
	/// Room messages pushed by the server; GetRoomLog and PopRoomMsg read the stored room log.
	/// </summary>
	public static void ListenToIncomingRoomMessage(GameClientMgrCallback _callback, object _callbackParm = null, bool bRemove = false)
	{
		AddToCallbackDictionary(CallbackType.CBT_ROOMMSG_RECEIVE, _callback, _callbackParm, bRemove);
	}
	
	/// <summary>
	/// Listens for friend requests sent to this player; the current request list is read through
	/// GetFriendRequests.
	/// </summary>
	public static void ListenToIncomingFriendRequest(GameClientMgrCallback _callback, object _callbackParm = null, bool bRemove = false)
	{
		AddToCallbackDictionary(CallbackType.CBT_INCOMING_FRIEND_ADD, _callback, _callbackParm, bRemove);
	}
	
	public static void ListenToIncomingFriendRemove(GameClientMgrCallback _callback, object _callbackParm = null, bool bRemove = false)
	{
		AddToCallbackDictionary(CallbackType.CBT_INCOMING_FRIEND_REMOVE, _callback, _callbackParm, bRemove);
	}
	
	public static void ListenToIncomingFriendReqAccept(GameClientMgrCallback _callback, object _callbackParm = null, bool bRemove = false)
	{
		AddToCallbackDictionary(CallbackType.CBT_INCOMING_FRIEND_ACCEPT, _callback, _callbackParm, bRemove);
	}

	public static void ListenToIncomingFriendReqReject(GameClientMgrCallback _callback, object _callbackParm = null, bool bRemove = false)
	{
		AddToCallbackDictionary(CallbackType.CBT_INCOMING_FRIEND_REJECT, _callback, _callbackParm, bRemove);
	}

	public static void ListenToIncomingFriendWish(GameClientMgrCallback _callback, object _callbackParm = null, bool bRemove = false)
	{
		AddToCallbackDictionary(CallbackType.CBT_INCOMING_FRIEND_WISH, _callback, _callbackParm, bRemove);
	}
	
	public static void ListenToIncomingFriendGift(GameClientMgrCallback _callback, object _callbackParm = null, bool bRemove = false)
	{
		AddToCallbackDictionary(CallbackType.CBT_INCOMING_FRIEND_GIFT, _callback, _callbackParm, bRemove);
	}
	
	/// <summary>
	/// Online and offline presence share no type; a screen that shows both must register on each.
	/// </summary>
	public static void ListenToIncomingFriendOnline(GameClientMgrCallback _callback, object _callbackParm = null, bool bRemove = false)
	{
		AddToCallbackDictionary(CallbackType.CBT_FRIEND_ONLINE, _callback, _callbackParm, bRemove);
	}
	
	public static void ListenToIncomingFriendOffline(GameClientMgrCallback _callback, object _callbackParm = null, bool bRemove = false)
	{
		AddToCallbackDictionary(CallbackType.CBT_FRIEND_OFFLINE, _callback, _callbackParm, bRemove);
	}
	
	public static void ListenToIncomingFriendPvpInvite(GameClientMgrCallback _callback, object _callbackParm = null, bool bRemove = false)
	{
		AddToCallbackDictionary(CallbackType.CBT_INCOMING_FRIENDPVP_INVITE, _callback, _callbackParm, bRemove);
	}
	
	public static void ListenToIncomingFriendPvpCancel(GameClientMgrCallback _callback, object _callbackParm = null, bool bRemove = false)
	{
		AddToCallbackDictionary(CallbackType.CBT_INCOMING_FRIENDPVP_CANCEL, _callback, _callbackParm, bRemove);
	}
	
	public static void ListenToIncomingFriendPvpAccept(GameClientMgrCallback _callback, object _callbackParm = null, bool bRemove = false)
	{
		AddToCallbackDictionary(CallbackType.CBT_INCOMING_FRIENDPVP_ACCEPT, _callback, _callbackParm, bRemove);
	}
	
	public static void ListenToIncomingFriendPvpReject(GameClientMgrCallback _callback, object _callbackParm = null, bool bRemove = false)
	{
		AddToCallbackDictionary(CallbackType.CBT_INCOMING_FRIENDPVP_REJECT, _callback, _callbackParm, bRemove);
	}

	public static void ListenToIncomingPvpReject(GameClientMgrCallback _callback, object _callbackParm = null, bool bRemove = false)
	{
		AddToCallbackDictionary(CallbackType.CBT_INCOMING_PVP_REJECT, _callback, _callbackParm, bRemove);
	}
	
	public static void ListenToIncomingFriendPvpResetSeries(GameClientMgrCallback _callback, object _callbackParm = null, bool bRemove = false)
	{
		AddToCallbackDictionary(CallbackType.CBT_INCOMING_FRIENDPVP_RESETSERIES, _callback, _callbackParm, bRemove);
	}
	
	public static void ListenToIncomingBattleReward(GameClientMgrCallback _callback, object _callbackParm = null, bool bRemove = false)
	{
		AddToCallbackDictionary(CallbackType.CBT_INCOMING_BATTLE_REWARD, _callback, _callbackParm, bRemove);
	}

	/// <summary>
	/// Team pushes each have their own listener method and type, so a screen that shows team state
	/// registers on every one it needs.
	/// </summary>
	public static void ListenToIncomingTeamJoinAccept(GameClientMgrCallback _callback, object _callbackParm = null, bool bRemove = false)
	{
		AddToCallbackDictionary(CallbackType.CBT_INCOMING_TEAM_JOIN_ACCEPT, _callback, _callbackParm, bRemove);
	}

	public static void ListenToIncomingTeamJoinReject(GameClientMgrCallback _callback, object _callbackParm = null, bool bRemove = false)
	{
		AddToCallbackDictionary(CallbackType.CBT_INCOMING_TEAM_JOIN_REJECT, _callback, _callbackParm, bRemove);
	}

	public static void ListenToIncomingTeamKick(GameClientMgrCallback _callback, object _callbackParm = null, bool bRemove = false)
	{
		AddToCallbackDictionary(CallbackType.CBT_INCOMING_TEAM_KICK, _callback, _callbackParm, bRemove);
	}

	public static void ListenToIncomingTeamDisband(GameClientMgrCallback _callback, object _callbackParm = null, bool bRemove = false)
	{
		AddToCallbackDictionary(CallbackType.CBT_INCOMING_TEAM_DISBAND, _callback, _callbackParm, bRemove);
	}

	public static void ListenToIncomingTeamPromote(GameClientMgrCallback _callback, object _callbackParm = null, bool bRemove = false)
	{
		AddToCallbackDictionary(CallbackType.CBT_INCOMING_TEAM_PROMOTE, _callback, _callbackParm, bRemove);
	}

	#endregion
	
	#region LOGIN/REGISTER/LOGOUT

	/// <summary>
	/// Automatically logs in.
	/// Must have HasLoginInfo() et to true.
	/// </summary>
	public static void AutoLogin(GameClientMgrCallback _callback, object callbackParm = null)
	{
		// Returns without calling back when the manager is missing, so a caller waiting on
		// _callback never hears back in that case.
		if( serverMgr == null )
			return;

		//Check for GoPlay Login
		if(serverMgr.HasGTokenAccount)
		{
			// Only the first stored kind is tried: a stored GToken account wins over an actual
			// account, which wins over Facebook, which wins over guest.
			string username, password;
			serverMgr.GetGTokenAccountInfo(out username, out password);
			LoginUsingGToken(username, password, _callback, callbackParm);
		}
		//Else doing same as original, except add one for guest login
		else if(serverMgr.HasActualAccount)
		{
			string username, password;
			serverMgr.GetActualAccountInfo(out username, out password);
			Login(username, password, _callback, callbackParm);
		} else if(serverMgr.HasFacebookAccount) {
			// The external login path is used with null authentication data.
			LoginUsingExternal(FacebookProvider.Instance, null, _callback, callbackParm);
		} else {
			// AutoLoginAsGuest does nothing when no guest account is stored, so with no login info
			// at all the callback is neither queued nor called.
			AutoLoginAsGuest(_callback, callbackParm);
		}
	}

	public static void AutoLoginAsGuest(GameClientMgrCallback _callback, object callbackParm = null) {
		if( serverMgr.HasGuestAccount ) {

			long guestAccountUid;
			string guestAccountPassword;
			
			// Guests are identified by a numeric uid rather than a username.
			serverMgr.GetGuestAccountInfo(out guestAccountUid, out guestAccountPassword);
			
			LoginAsGuest(guestAccountUid, guestAccountPassword, _callback, callbackParm);
		}
	}

	/// <summary>
	/// The callback waits under CBT_LOGIN until the server's login event; unlike Register, no local
	/// validation of the username happens here.
	/// </summary>
	public static void Login(string _username, string _password, GameClientMgrCallback _callback, object _callbackParm = null)
	{
		AddToRemoveOnCallbackDictionary(CallbackType.CBT_LOGIN, _callback, _callbackParm);
		serverMgr.LoginActualAccount(_username, _password);
	}

	/// <summary>
	/// Shares CBT_LOGIN with Login, so a pending guest login and a pending account login are both
	/// answered by the first CBT_LOGIN result.
	/// </summary>
	public static void LoginAsGuest(long userId, string password, GameClientMgrCallback _callback, object _callbackParm = null)
	{
		AddToRemoveOnCallbackDictionary(CallbackType.CBT_LOGIN, _callback, _callbackParm);
		serverMgr.LoginGuestAccount(userId, password);
	}

	/// <summary>
	/// Goes through the GoPlaySDK first: the session id is cleared, the credentials are stored on
	/// the server manager, and _onGtokenLogin is attached before Login is called, so a result
	/// raised during Login itself still reaches it.
	/// </summary>
	public static void LoginUsingGToken(string _username, string _password, GameClientMgrCallback _callback, object _callbackParm = null)
	{
		GoPlaySDK.Singleton<GoPlaySDK.GoPlaySdk>.Instance.UserSession.SessionId = string.Empty;

		// When a non-guest account is already logged in, the callback waits on CBT_BIND_GOPLAY
		// instead; _onGtokenLogin repeats this test when reporting a failure.
		if (IsLogin (false))
		{
			//User previously logged in, still not bind to gotoken,
			//meaning the username &password UI are for linkin to gtoken, not for login
			AddToRemoveOnCallbackDictionary(CallbackType.CBT_BIND_GOPLAY, _callback, _callbackParm);
		}
		else
		{
			AddToRemoveOnCallbackDictionary (CallbackType.CBT_GOPLAY_LOGIN, _callback, _callbackParm);
		}

		Debug.Log ("LOGIN TO GTOKEN : " + _username);
						
		// Stored before the SDK answers; _onGtokenLogin clears it again on any failure path.
		serverMgr.SetGTokenAccountInfo(_username, _password);

		// _onGtokenLogin removes itself when it runs, so each call attaches it for one SDK result.
		GoPlaySDK.Singleton<GoPlaySDK.GoPlaySdk>.Instance.OnLogin += _onGtokenLogin;
		GoPlaySDK.Singleton<GoPlaySDK.GoPlaySdk>.Instance.Login(_username, _password);
	}

	/// <summary>
	/// Logs into the SDK with a Facebook token. The answer arrives only through _onGtokenFBLogin
	/// under CBT_GOPLAY_LOGIN_EXTERNAL, and unlike the username path nothing is passed on to the
	/// server manager.
	/// </summary>
	public static void LoginGTokenUsingFB(string _token, GameClientMgrCallback _callback, object _callbackParm = null)
	{
		AddToRemoveOnCallbackDictionary (CallbackType.CBT_GOPLAY_LOGIN_EXTERNAL, _callback, _callbackParm);

		GoPlaySDK.Singleton<GoPlaySDK.GoPlaySdk>.Instance.OnLogin += _onGtokenFBLogin;
		GoPlaySDK.Singleton<GoPlaySDK.GoPlaySdk>.Instance.Login (GoPlaySDK.SocialPlatforms.FaceBook, _token);
	}
	
	/// <summary>
	/// Chooses the callback type from the login state: CBT_BIND_GOPLAY when a non-guest account is
	/// logged in, otherwise CBT_GOPLAY_REGISTER. The callback is queued before validation, so an
	/// invalid username calls it at once with InvalidInput and a null payload, and neither the SDK
	/// nor the stored credentials are touched.
	/// </summary>
	public static void RegisterGTokenAccount(string _username, string _password, string _referralID,
		string _email, string _nickname, GameClientMgrCallback _callback, object _callbackParm = null)
	{
		Debug.Log ("GTOKEN REGISTER");

		GoPlaySDK.Singleton<GoPlaySDK.GoPlaySdk>.Instance.UserSession.SessionId = string.Empty;

		CallbackType t = IsLogin(false)?CallbackType.CBT_BIND_GOPLAY:CallbackType.CBT_GOPLAY_REGISTER;
		AddToRemoveOnCallbackDictionary(t, _callback, _callbackParm);

		// Validate username
		if( _CheckUsername(_username) == false ) {
			DoCallbacks(t, ServerResult.InvalidInput, null);
			return;
		}

		// Attached only after validation passes; _onGtokenRgister detaches itself when it runs.
		GoPlaySDK.Singleton<GoPlaySDK.GoPlaySdk>.Instance.OnRegister += _onGtokenRgister;

		serverMgr.SetGTokenAccountInfo(_username, _password);

		// Gender is always sent as Other; username, password, email, nickname and referral id come
		// from the caller.
		GoPlaySDK.Singleton<GoPlaySDK.GoPlaySdk>.Instance.Register (_username, _password, _email, _nickname, GoPlaySDK.Gender.Other, _referralID);
	}

	/// <summary>
	/// Goes straight to the server manager without the SDK; the reply arrives through
	/// OnGTokenBindCallback.
	/// </summary>
	public static void BindGTokenToAccount(string gtokenID, GameClientMgrCallback _callback, object _callbackParm = null)
	{
		AddToRemoveOnCallbackDictionary(CallbackType.CBT_BIND_GOPLAY, _callback, _callbackParm);
		serverMgr.BindGTokenToAccount(gtokenID);
	}

	/// <summary>
	/// Handles the SDK's login result. On success it passes the profile's id as a string, username,
	/// nickname and email to the server manager and returns without dispatching, so the queued
	/// callback keeps waiting for the server's reply. On failure it clears the stored GToken
	/// credentials and dispatches ServerResult.Error with the SDK message, or an empty string, as
	/// payload.
	/// </summary>
	private static void _onGtokenLogin(GoPlaySDK.IResult callback)
	{
		Debug.Log ("DONE GTOKEN LOGIN");

		GoPlaySDK.Singleton<GoPlaySDK.GoPlaySdk>.Instance.OnLogin -= _onGtokenLogin;
		
		ServerResult err = ServerResult.Error;
		string dataStr = string.Empty;

		// A result of another type, or null, is handled as a failure with an empty message.
		GoPlaySDK.LoginResult loginResult = callback as GoPlaySDK.LoginResult;
		if (null != loginResult)
		{
			if (loginResult.Succeeded)
			{
				Debug.Log ("GOTKEN LOGIN SUCCESS: " + loginResult.Profile.UserName + " : " + loginResult.Profile.Id);
								
				serverMgr.LoginGTokenAccount (loginResult.Profile.Id.ToString(),
				                              loginResult.Profile.UserName,
				                              loginResult.Profile.NickName,
				                              null,
				                              loginResult.Profile.Email);
				return;
			}
			else
			{
				dataStr = loginResult.Message;
				Debug.Log ("GOTKEN LOGIN FAIL: " + loginResult.Message);
			}
		}
		else
		{
			Debug.Log ("GOTKEN LOGIN FAILED: No result");
		}

		// Reached only on failure; after a success the pair stored by LoginUsingGToken stays in
		// place.
		serverMgr.ClearGTokenAccountInfo();

		// Chooses the queue the same way LoginUsingGToken did, from the login state at this
		// moment.
		if (IsLogin (false))
		{
			DoCallbacks(CallbackType.CBT_BIND_GOPLAY, err, dataStr);
		}
		else
		{
			DoCallbacks(CallbackType.CBT_GOPLAY_LOGIN, err, dataStr);
		}


	}

	/// <summary>
	/// Reports the SDK's Facebook login to CBT_GOPLAY_LOGIN_EXTERNAL without calling the server
	/// manager. A success dispatches NoError with an empty payload; a null or other-typed result
	/// becomes ServerResult.Error; a failed result with error code OauthUserNotExist becomes
	/// EXTERNAL_ACCOUNT_NOT_EXIST, with the SDK message as payload.
	/// </summary>
	private static void _onGtokenFBLogin(GoPlaySDK.IResult callback)
	{
		GoPlaySDK.Singleton<GoPlaySDK.GoPlaySdk>.Instance.OnLogin -= _onGtokenFBLogin;

		ServerResult err = ServerResult.NoError;
		string dataStr = string.Empty;
		
		GoPlaySDK.LoginResult loginResult = callback as GoPlaySDK.LoginResult;
		if (null != loginResult)
		{
			if (!loginResult.Succeeded)
			{
				if (loginResult.ErrorCode == GoPlaySDK.Error.OauthUserNotExist)
				{
					err = ServerResult.EXTERNAL_ACCOUNT_NOT_EXIST;
				}
				dataStr = loginResult.Message;
			}
		} else {
			err = ServerResult.Error;
		}
		
		DoCallbacks(CallbackType.CBT_GOPLAY_LOGIN_EXTERNAL, err, dataStr);
	}

	/// <summary>
	/// Counterpart of _onGtokenLogin for registration: success passes the new profile to the server
	/// manager's RegisterGTOkenAccount and returns; failures clear the stored credentials and
	/// dispatch Error with the SDK message.
	/// </summary>
	private static void _onGtokenRgister(GoPlaySDK.IResult callback)
	{
		Debug.Log ("DONE GTOKEN REGISTER");

		GoPlaySDK.Singleton<GoPlaySDK.GoPlaySdk>.Instance.OnRegister -= _onGtokenRgister;
		
		ServerResult err = ServerResult.Error;
		string dataStr = string.Empty;

		GoPlaySDK.RegisterResult regisResult = callback as GoPlaySDK.RegisterResult;
		if (null != regisResult)
		{
			if (regisResult.Succeeded)
			{
				Debug.Log ("GTOKEN REGISTER SUCCESS : " + regisResult.Profile.UserName + " : " + regisResult.Profile.Id);

				serverMgr.RegisterGTOkenAccount(regisResult.Profile.Id.ToString(),
				                                regisResult.Profile.UserName,
				                                regisResult.Profile.NickName,
				                                null,
				                                regisResult.Profile.Email);
				return;
			}
			else
			{
				Debug.Log ("GTOKEN REGISTER FAILED: " + regisResult.Message + " : " + regisResult.ErrorCode);
				dataStr = regisResult.Message;
				err = ServerResult.Error;
			}
		}
		else
		{
			Debug.Log ("GTOKEN REGISTER FAILED: NO RESULT");
			err = ServerResult.Error;
		}

		serverMgr.ClearGTokenAccountInfo();

		// Chooses between bind and register from the current login state, matching the choice
		// RegisterGTokenAccount made.
		CallbackType t = IsLogin(false)?CallbackType.CBT_BIND_GOPLAY:CallbackType.CBT_GOPLAY_REGISTER;
		DoCallbacks(t, err, dataStr);	//only fail case here
	}
	
	/// <summary>
	/// Only detaches itself; the SDK's logout result is not inspected.
	/// </summary>
	private static void _onGtokenLogout(GoPlaySDK.IResult callback)
	{
		GoPlaySDK.Singleton<GoPlaySDK.GoPlaySdk>.Instance.OnLogOut -= _onGtokenLogout;
	}


	/// <summary>
	/// Provider and data go straight to the server manager; AutoLogin passes the Facebook provider
	/// with null data.
	/// </summary>
	public static void LoginUsingExternal(IAuthenProvider provider, IAuthenData data, GameClientMgrCallback _callback, object _callbackParm = null)
	{
		AddToRemoveOnCallbackDictionary(CallbackType.CBT_LOGIN_EXTERNAL, _callback, _callbackParm);
		serverMgr.LoginExternal(provider, data);
	}

	public static void BindExternal(ISocialProvider provider, ISocialData data, GameClientMgrCallback _callback, object _callbackParm = null)
	{
		AddToRemoveOnCallbackDictionary(CallbackType.CBT_BIND_EXTERNAL, _callback, _callbackParm);
		serverMgr.BindSocialAccount(provider, data);
	}

	/// <summary>
	/// The account username and password are passed after the provider and data, in a different
	/// order from this method's parameters.
	/// </summary>
	public static void UnbindExternal(string _username, string _password, ISocialProvider provider, ISocialData data, GameClientMgrCallback _callback, object _callbackParm = null)
	{
		AddToRemoveOnCallbackDictionary(CallbackType.CBT_UNBIND_EXTERNAL, _callback, _callbackParm);
		serverMgr.UnBindSocialAccount(provider, data, _username, _password);
	}

	/// <summary>
	/// Only the username is checked locally; email and nickname go to the server as given. An
	/// invalid username calls the callback at once with InvalidInput and a null payload, and no
	/// request is sent.
	/// </summary>
	public static void Register(string _username, string _password, string _referralID,
	                            string _email, string _nickname, GameClientMgrCallback _callback, object _callbackParm = null)
	{
		AddToRemoveOnCallbackDictionary(CallbackType.CBT_REGISTER, _callback, _callbackParm);
		
		// Validate username
		if( _CheckUsername(_username) == false ) {
			DoCallbacks(CallbackType.CBT_REGISTER, ServerResult.InvalidInput, null);
			return;
		}
		
		serverMgr.RegisterActualAccount(_username, _password, _referralID, _email, _nickname);
	}

	public static void RegisterAsGuest(string _nickname, GameClientMgrCallback _callback, object _callbackParm = null)
	{
		AddToRemoveOnCallbackDictionary(CallbackType.CBT_REGISTER_GUEST, _callback, _callbackParm);
		serverMgr.RegisterGuestAccount(_nickname);
	}
	
	/// <summary>
	/// Sends the same RegisterActualAccount request as Register, without a nickname, and waits
	/// under CBT_REGISTER. The return value reflects only the local username check: false means
	/// InvalidInput has already been dispatched, true means the request was sent.
	/// </summary>
	public static bool UpgradeGuestAcc(string _username, string _password, string _referralID,
	                            string _email, GameClientMgrCallback _callback, object _callbackParm = null)
	{
		AddToRemoveOnCallbackDictionary(CallbackType.CBT_REGISTER, _callback, _callbackParm);
		
		// Validate username
		if( _CheckUsername(_username) == false ) {
			DoCallbacks(CallbackType.CBT_REGISTER, ServerResult.InvalidInput, null);
			return false;
		}
		serverMgr.RegisterActualAccount(_username, _password, _referralID, _email);
		return true;
	}
	
	/// <summary>
	/// Logouts this instance.
	/// </summary>
	public static void Logout()
	{
		// Clear local saved account (guest or actual)
		// Device might be handed over to another person; should reset shared game data
		serverMgr.LogoutAccount();
	}
	
	/// <summary>
	/// Clears the stored credentials before asking the SDK to log out; _onGtokenLogout only
	/// detaches itself.
	/// </summary>
	public static void ClearGTokenAcc()
	{
		serverMgr.ClearGTokenAccountInfo();

		GoPlaySDK.Singleton<GoPlaySDK.GoPlaySdk>.Instance.OnLogOut += _onGtokenLogout;
		GoPlaySDK.Singleton<GoPlaySDK.GoPlaySdk>.Instance.LogOut ();
	}
	public static void ClearGuestAcc()
	{
		serverMgr.ClearGuestAccountInfo();
	}
	public static void ClearActualAcc()
	{
		serverMgr.ClearActualAccountInfo();
	}
	/// <summary>
	/// Logs out of the Facebook provider with a null argument, then clears the stored Facebook
	/// account on the server manager.
	/// </summary>
	public static void ClearFacebookAcc() {
		FacebookProvider.Instance.LogOut(null);
		serverMgr.ClearFacebookAcc();
	}
	
	#endregion

	#region PLAYER DATA

	// Episode - PLAYER DATA
	/// <summary>
	/// Resets the password of the account.
	/// </summary>
	/// <returns>The password.</returns>
	/// <param name="_username">Accoutn's username.</param>
	/// <param name="_callback">_callback.</param>
	/// <param name="_callbackParm">_callback parameter.</param>
	public static void ResetPassword(string _username, GameClientMgrCallback _callback, object _callbackParm = null)
	{
		// The requests from here on follow one pattern: queue the one-shot callback under its
		// type, then call the server manager; the callback runs when the server's matching event
		// reaches DoCallbacks. A null callback still sends the request.
		AddToRemoveOnCallbackDictionary(CallbackType.CBT_RESET_PASS, _callback, _callbackParm);
		serverMgr.ResetPassword(_username);
	}
	
	public static void ChangeNickname(string _newNick, GameClientMgrCallback _callback, object _callbackParm = null)
	{
		AddToRemoveOnCallbackDictionary(CallbackType.CBT_MOD_NICK, _callback, _callbackParm);
		serverMgr.ChangeNickname(_newNick);
	}
	
	public static void ChangeEmail(string _password, string _newEmail, GameClientMgrCallback _callback, object _callbackParm = null)
	{
		AddToRemoveOnCallbackDictionary(CallbackType.CBT_MOD_EMAIL, _callback, _callbackParm);
		serverMgr.ChangeEmail(_password, _newEmail);
	}

	/// <summary>
	/// Verifies the email.
	/// An email will be sent to the account to confirm.
	/// </summary>
	/// <param name="_callback">_callback parameter.</param>
	/// <param name="_callbackParm">_callback.</param>
	public static void VerifyEmail(GameClientMgrCallback _callback, object _callbackParm = null)
	{
		AddToRemoveOnCallbackDictionary(CallbackType.CBT_VERIFY_EMAIL, _callback, _callbackParm);
		serverMgr.VerifyEmail();
	}
	
	public static void ChangePassword(string _oldPass, string _newPass, GameClientMgrCallback _callback, object _callbackParm = null)
	{
		AddToRemoveOnCallbackDictionary(CallbackType.CBT_MOD_PASS, _callback, _callbackParm);
		serverMgr.ChangePassword(_oldPass, _newPass);
	}
	
	public static void ChangePortrait(int _portraitId, GameClientMgrCallback _callback, object _callbackParm = null)
	{
		AddToRemoveOnCallbackDictionary(CallbackType.CBT_MOD_PORTRAIT, _callback, _callbackParm);
		serverMgr.ChangePortrait(_portraitId);
	}
	
	/// <summary>
	/// The callback defaults to null, which makes a skin change fire-and-forget unless the caller
	/// supplies one.
	/// </summary>
	public static void ChangeSkin(int _heroId, int _SkinId, GameClientMgrCallback _callback = null, object _callbackParm = null)
	{
		AddToRemoveOnCallbackDictionary(CallbackType.CBT_MOD_SKIN, _callback, _callbackParm);
		serverMgr.ChangeSkin(_heroId, _SkinId);
	}
	
	public static void ChangeAvatar(int _avatarId, GameClientMgrCallback _callback = null, object _callbackParm = null)
	{
		AddToRemoveOnCallbackDictionary(CallbackType.CBT_MOD_AVATAR, _callback, _callbackParm);
		serverMgr.ChangeAvatar(_avatarId);
	}


	/// <summary>
	/// Maps the item type to a reply type: HERO to CBT_GET_PRICEINFO_HERO, HERO_SKIN to
	/// CBT_GET_PRICEINFO_ITEM, PORTRAIT to CBT_GET_PRICEINFO_PORTRAIT. Any other ItemType matches
	/// no case, so nothing is queued or sent and the callback never runs.
	/// </summary>
	public static void GetPriceInfo(ItemType _itemType, GameClientMgrCallback _callback, object _callbackParm = null)
	{
		switch(_itemType)
		{
		case ItemType.HERO:
			AddToRemoveOnCallbackDictionary(CallbackType.CBT_GET_PRICEINFO_HERO, _callback, _callbackParm);
			// The hero price call takes no argument; the other two pass the item type through.
			serverMgr.GetLatestPrice_Hero();
			break;
		case ItemType.HERO_SKIN:
			AddToRemoveOnCallbackDictionary(CallbackType.CBT_GET_PRICEINFO_ITEM, _callback, _callbackParm);
			serverMgr.GetLatestPrice_Item(_itemType);
			break;
		case ItemType.PORTRAIT:
			AddToRemoveOnCallbackDictionary(CallbackType.CBT_GET_PRICEINFO_PORTRAIT, _callback, _callbackParm);
			serverMgr.GetLatestPrice_Portrait(_itemType);
			break;
		}
	}

	#endregion
	#region Donations
	
	/// <summary>
	/// Gets the donation reward list.
	/// This is a list of things left to monster kill until you get bonus rewards
	/// </summary>
	/// <param name="_callback">_callback.</param>
	/// <param name="_callbackParm">_callback parameter.</param>
	public static void GetDonationRewardList(GameClientMgrCallback _callback, object _callbackParm = null)
	{
		// The reply arrives as CBT_GET_DONATIONRL through OnGetDonationRewardListCallback.
		AddToRemoveOnCallbackDictionary(CallbackType.CBT_GET_DONATIONRL, _callback, _callbackParm);
		serverMgr.GetDonationRewardList();
	}
	
	/// <summary>
	/// Gets the donation summary.
	/// This is a list of people who have donated.
	/// </summary>
	/// <param name="_callback">_callback.</param>
	/// <param name="_callbackParm">_callback parameter.</param>
	public static void GetDonationSummary(int id, GameClientMgrCallback _callback, object _callbackParm = null)
	{
		AddToRemoveOnCallbackDictionary(CallbackType.CBT_GET_DONATIONSUM, _callback, _callbackParm);
		serverMgr.GetDonationSummary(id);
	}
	
	/// <summary>
	/// Sends the donation.
	/// </summary>
	/// <param name="gems">Gems.</param>
	/// <param name="id">Identifier.</param>
	/// <param name="_callback">_callback.</param>
	/// <param name="_callbackParm">_callback parameter.</param>
	public static void SendDonation(int gems, int id, GameClientMgrCallback _callback, object _callbackParm = null)
	{
		// Gem count and target id are forwarded as given.
		AddToRemoveOnCallbackDictionary(CallbackType.CBT_SEND_DONATION, _callback, _callbackParm);
		serverMgr.SendDonation(gems, id);
	}
	#endregion

	#region SHOPPING
	// Episode - SHOPPING
	/// <summary>
	/// Buys the hero/hero skin/portrait.
	/// </summary>
	/// <param name="_itemType">Item type.</param>
	/// <param name="_itemId">Item identifier.</param>
	/// <param name="_callback">_callback.</param>
	/// <param name="_callbackParm">_callback parameter.</param>
	public static void BuyItem(ItemType _itemType, int _itemId, GameClientMgrCallback _callback, object _callbackParm = null)
	{
		// Same three-way split as GetPriceInfo, but each type has its own reply: HERO to
		// CBT_BUY_HERO, HERO_SKIN to CBT_BUY_SKIN, PORTRAIT to CBT_BUY_PORTRAIT. Any other type is
		// ignored without a callback.
		switch(_itemType)
		{
		case ItemType.HERO:
			AddToRemoveOnCallbackDictionary(CallbackType.CBT_BUY_HERO, _callback, _callbackParm);
			serverMgr.BuyHero(_itemId);
			break;
		case ItemType.HERO_SKIN:
			AddToRemoveOnCallbackDictionary(CallbackType.CBT_BUY_SKIN, _callback, _callbackParm);
			serverMgr.BuySkin(_itemId);
			break;
		case ItemType.PORTRAIT:
			AddToRemoveOnCallbackDictionary(CallbackType.CBT_BUY_PORTRAIT, _callback, _callbackParm);
			serverMgr.BuyPortrait(_itemId);
			break;
		}
	}

	public static void BuyIAP(int iapId, GameClientMgrCallback _callback, object _callbackParm = null) {
		AddToRemoveOnCallbackDictionary (CallbackType.CBT_BUY_IAP, _callback, _callbackParm);
		serverMgr.BuyIAP (iapId);
	}

	public static void VerifyIAPPaypalResult()
	{
		// No callback is queued here.
		serverMgr.IAPPaypalVerify ();
	}

	/// <summary>
	/// Unlocks the hero used for the tutorial.
	/// Must be level 1.
	/// </summary>
	/// <param name="_heroId">Hero identifier.</param>
	/// <param name="_isForce">If set to <c>true</c> force unlock the hero</param>
	/// <param name="_callback">_callback.</param>
	/// <param name="_callbackParm">_callback parameter.</param>
	public static void UnlockHero(int _heroId, bool _isForce, GameClientMgrCallback _callback, object _callbackParm = null)
	{
		AddToRemoveOnCallbackDictionary(CallbackType.CBT_UNLOCK_HERO, _callback, _callbackParm);
		// The force flag is passed straight through to the server manager.
		serverMgr.UnlockHero(_heroId, _isForce);
	}
	
	/// <summary>
	/// Adds an item to wishlist.
	/// </summary>
	/// <param name="_itemType">Item type.</param>
	/// <param name="_itemId">Item identifier.</param>
	/// <param name="_callback">_callback.</param>
	/// <param name="_callbackParm">_callback parameter.</param>
	public static void AddToWishlist(ItemType _itemType, int _itemId, GameClientMgrCallback _callback, object _callbackParm = null)
	{
		// The item type is sent along with the id, but add and remove each wait on a single reply
		// type whatever the item type is.
		AddToRemoveOnCallbackDictionary(CallbackType.CBT_WISHLIST_ADD, _callback, _callbackParm);
		serverMgr.AddToWishlist(_itemType, _itemId);
	}
	
	public static void RemoveFromWishlist(ItemType _itemType, int _itemId, GameClientMgrCallback _callback, object _callbackParm = null)
	{
		AddToRemoveOnCallbackDictionary(CallbackType.CBT_WISHLIST_REMOVE, _callback, _callbackParm);
		serverMgr.RemoveFromWishlist(_itemType, _itemId);
	}

	/// <summary>
	/// Decks are addressed by name; RemoveDeck below uses the same name.
	/// </summary>
	public static void OverwriteDeck(string deckName, Deck deck, GameClientMgrCallback _callback, object _callbackParm = null)
	{
		AddToRemoveOnCallbackDictionary(CallbackType.CBT_DECK_OVERWRITE, _callback, _callbackParm);
		serverMgr.OverwriteDeck(deckName, deck);
	}
	
	public static void RemoveDeck(string deckName, GameClientMgrCallback _callback, object _callbackParm = null)
	{
		AddToRemoveOnCallbackDictionary(CallbackType.CBT_DECK_REMOVE, _callback, _callbackParm);
		serverMgr.RemoveDeck(deckName);
	}
	#endregion

	#region FRIEND LIST EPISODE

	/// <summary>
	/// Searches for a user based on the keyword.
	/// The keyword can be the user's nickname or user id.
	/// </summary>
	/// <param name="_keyword">Keyword.</param>
	/// <param name="_callback">_callback.</param>
	/// <param name="_callbackParm">_callback parameter.</param>
	public static void SearchUser(string _keyword, GameClientMgrCallback _callback, object _callbackParm = null)
	{
		AddToRemoveOnCallbackDictionary(CallbackType.CBT_SEARCH_USER, _callback, _callbackParm);
		serverMgr.SearchUser(_keyword);
	}
	
	/// <summary>
	/// The callback type also selects which lookup is sent. A type outside the five listed still
	/// gets the callback queued but sends nothing, so it runs only if some later result of that
	/// type is dispatched.
	/// </summary>
	public static void GetUserInfo(long _UId, CallbackType _infoType, GameClientMgrCallback _callback, object _callbackParm = null)
	{
		// Queued before the switch, so the callback is in place before any request goes out.
		AddToRemoveOnCallbackDictionary(_infoType, _callback, _callbackParm);
			
		switch(_infoType)
		{
		case CallbackType.CBT_GET_USER_PROFILE:
			serverMgr.GetPlayerProfile(_UId);
			break;
		case CallbackType.CBT_GET_USER_INFO:
			serverMgr.GetPlayerInfo(_UId);
			break;
		case CallbackType.CBT_GET_USER_HISTORY:
			serverMgr.GetHistoryRecord(_UId);
			break;
		case CallbackType.CBT_GET_USER_GAMEINFO:
			serverMgr.GetGameInfo(_UId);
			break;
		case CallbackType.CBT_GET_USER_TEAMMEMBERINFO:
			serverMgr.GetTeamMemberInfo(_UId);
			break;
		}
	}

	/// <summary>
	/// Gifts the item to the specified friend.
	/// </summary>
	/// <param name="_UId">U identifier.</param>
	/// <param name="_itemType">Item type.</param>
	/// <param name="_itemId">Item identifier.</param>
	/// <param name="_callback">_callback.</param>
	/// <param name="_callbackParm">_callback parameter.</param>
	public static void GiftItem(long _UId, ItemType _itemType, int _itemId, GameClientMgrCallback _callback, object _callbackParm = null)
	{
		AddToRemoveOnCallbackDictionary(CallbackType.CBT_GIFT_ITEM, _callback, _callbackParm);
		// Recipient id, item type and item id go to the server manager unchanged.
		serverMgr.GiftItem(_UId, _itemType, _itemId);
	}
	
	/// <summary>
	/// Recieves the gift at the specified position.
	/// Gifts have an index, and you can view it with the method GameClientMgr.GetMyGameInfo().Gifts
	/// which is a Dictionary<int, Item>
	/// </summary>
	/// <param name="_GiftPos">Gift position.</param>
	/// <param name="_callback">_callback.</param>
	/// <param name="_callbackParm">_callback parameter.</param>
	public static void RecieveGift(int _GiftPos, GameClientMgrCallback _callback, object _callbackParm = null)
	{
		AddToRemoveOnCallbackDictionary(CallbackType.CBT_RECIEVE_GIFT, _callback, _callbackParm);
		serverMgr.RecieveGift(_GiftPos);
	}
	
	public static void GetFbFriends(string[] fbFriends, bool autoAdd, GameClientMgrCallback _callback, object _callbackParm = null)
	{
		AddToRemoveOnCallbackDictionary(CallbackType.CBT_FRIEND_FBADD, _callback, _callbackParm);
		// autoAdd is forwarded to the server manager; the reply type is CBT_FRIEND_FBADD.
		serverMgr.GetFbFriendsOperation(fbFriends, autoAdd);
	}

	/// <summary>
	/// Requests to add a friend.
	/// If the friend request is accepted, friend will be added
	/// </summary>
	/// <param name="_friendName">User id of your friend.</param>
	/// <param name="_callback">__callback.</param>
	/// <param name="_callbackParm">_callback parameter.</param>
	public static void AddFriend(long _friendName, bool delayAddFriend, GameClientMgrCallback _callback, object _callbackParm = null)
	{
		AddToRemoveOnCallbackDictionary(CallbackType.CBT_FRIEND_ADD, _callback, _callbackParm);
		// The third argument is always true here; only the delay flag comes from the caller.
		serverMgr.AddFriend(_friendName, delayAddFriend, true);
	}
	
	/// <summary>
	/// Removes a friend.
	/// </summary>
	/// <param name="_callback">_callback.</param>
	/// <param name="_callbackParm">_callback parameter.</param>
	public static void RemoveFriend(long _friendName, GameClientMgrCallback _callback, object _callbackParm = null)
	{
		AddToRemoveOnCallbackDictionary(CallbackType.CBT_FRIEND_REMOVE, _callback, _callbackParm);
		
		// Marks the chat with this friend as read before the removal request; the returned log is
		// not used.
		GetChatLog(_friendName);
		
		serverMgr.RemoveFriend(_friendName);
	}
	
	/// <summary>
	/// Accepts a friend request.
	/// </summary>
	/// <param name="_callback">_callback.</param>
	/// <param name="_callbackParm">_callback parameter.</param>
	public static void FriendReqAccept(long _UId, GameClientMgrCallback _callback, object _callbackParm = null)
	{
		AddToRemoveOnCallbackDictionary(CallbackType.CBT_FRIEND_ACCEPT, _callback, _callbackParm);
		// Accept and reject answer a request from the given user id; each waits on its own reply
		// type.
		serverMgr.FriendReqAccept(_UId);
	}
	
	public static void FriendReqReject(long _UId, GameClientMgrCallback _callback, object _callbackParm = null)
	{
		AddToRemoveOnCallbackDictionary(CallbackType.CBT_FRIEND_REJECT, _callback, _callbackParm);
		serverMgr.FriendReqReject(_UId);
	}
	#endregion

	#region LEADERBOARD EPISODE

	/// <summary>
	///  Gets the pvp rooms.
	/// </summary>
	/// <param name="_callback">_callback.</param>
	/// <param name="_callbackParm">_callback parameter.</param>
	public static void GetPvpRooms(GameClientMgrCallback _callback, object _callbackParm = null)
	{
		AddToRemoveOnCallbackDictionary(CallbackType.CBT_GET_PVPROOM, _callback, _callbackParm);
		serverMgr.GetPvpRooms();
	}
	
	/// <summary>
	/// Gets the leaderboard.
	/// </summary>
	/// <param name="leaderboardType">Leaderboard type All=1, Friend=2.</param>
	/// <param name="roomType">Room type.</param>
	/// <param name="_callback">_callback.</param>
	/// <param name="_callbackParm">_callback parameter.</param>
	public static void GetLeaderboard(int leaderboardType, int roomType, GameClientMgrCallback _callback, object _callbackParm = null)
	{
		AddToRemoveOnCallbackDictionary(CallbackType.CBT_GET_LEADERBOARD, _callback, _callbackParm);
		// Both numbers are forwarded unchanged; the reply type is the same whatever leaderboard or
		// room type is asked for.
		serverMgr.GetLeaderboard(leaderboardType, roomType);
	}
	
	public static void GetLeaderboard_Month(int month, int year, int roomType, GameClientMgrCallback _callback, object _callbackParm = null)
	{
		AddToRemoveOnCallbackDictionary(CallbackType.CBT_GET_LEADERBOARD_MONTH, _callback, _callbackParm);
		// Month and year are forwarded as given.
		serverMgr.GetLeaderboard_Month(month, year, roomType);
	}
	
	public static void GetLeaderboard_Friend(GameClientMgrCallback _callback, object _callbackParm = null)
	{
		AddToRemoveOnCallbackDictionary(CallbackType.CBT_GET_LEADERBOARD_FRIEND, _callback, _callbackParm);
		serverMgr.GetLeaderboard_Friend();
	}
	
	/// <summary>
	/// Invites a friend for a PvP Match.
	/// After sending the invite, you need to wait for the result.
	/// If no response, back out of the wait - it will automatically cancel. 
	/// You can also invite a friend who has rejected. 
	/// The user will have to back out and invite the player again.
	/// </summary>
	/// <param name="userId">User identifier.</param>
	/// <param name="roomTypeId">Room type identifier.</param>
	/// <param name="_callback">_callback.</param>
	/// <param name="_callbackParm">_callback parameter.</param>
	public static void FriendPvpInvite(long userId, int roomTypeId, GameClientMgrCallback _callback, object _callbackParm = null)
	{
		AddToRemoveOnCallbackDictionary(CallbackType.CBT_FRIENDPVP_INVITE, _callback, _callbackParm);
		Debug.LogError ("WHAT");
	}
	
	public static void FriendPvpCancel(long userId, GameClientMgrCallback _callback, object _callbackParm = null)
	{
		AddToRemoveOnCallbackDictionary(CallbackType.CBT_FRIENDPVP_CANCEL, _callback, _callbackParm);
		// Cancel, accept and reject each wait on their own reply type; accept also passes the room
		// type id.
		serverMgr.FriendPvpCancel(userId);
	}
	
	public static void FriendPvpAccept(long userId, int roomTypeId, GameClientMgrCallback _callback, object _callbackParm = null)
	{
		AddToRemoveOnCallbackDictionary(CallbackType.CBT_FRIENDPVP_ACCEPT, _callback, _callbackParm);
		serverMgr.FriendPvpAccept(userId, roomTypeId);
	}
	
	public static void FriendPvpReject(long userId, GameClientMgrCallback _callback, object _callbackParm = null)
	{
		AddToRemoveOnCallbackDictionary(CallbackType.CBT_FRIENDPVP_REJECT, _callback, _callbackParm);
		serverMgr.FriendPvpReject(userId);
	}
	
	public static void ResetFriendPVPSeries(long userId, GameClientMgrCallback _callback, object _callbackParm = null)
	{
		AddToRemoveOnCallbackDictionary(CallbackType.CBT_FRIENDPVP_RESETSERIES, _callback, _callbackParm);
		serverMgr.ResetFriendPVPSeries(userId);
	}
	
	/// <summary>
	/// Adds the battle reward. This will call the spin machine. If rewards are already available,
	/// get the rewards using spin machine
	/// </summary>
	/// <param name="_callback">_callback.</param>
	/// <param name="_callbackParm">_callback parameter.</param>
	public static void AddBattleReward(GameClientMgrCallback _callback, object _callbackParm = null)
	{
		AddToRemoveOnCallbackDictionary(CallbackType.CBT_ADD_BATTLE_REWARD, _callback, _callbackParm);
		// Replies under CBT_ADD_BATTLE_REWARD; the spin that follows is a separate request with
		// its own type.
		serverMgr.AddBattleReward();
	}
	
	/// <summary>
	/// Spins the battle reward. Use this after the add battle reward
	/// Spin the TRUE or FALSE in order to get the reward
	/// </summary>
	/// <param name="_callback">_callback.</param>
	/// <param name="_callbackParm">_callback parameter.</param>
	public static void SpinBattleReward(GameClientMgrCallback _callback, object _callbackParm = null)
	{
		AddToRemoveOnCallbackDictionary(CallbackType.CBT_SPIN_BATTLE_REWARD, _callback, _callbackParm);
		serverMgr.SpinBattleReward();
	}

	#endregion

	#region CHATROOM EPISODE

	/// <summary>
	/// Sends a chat message to a user. The user will receive a chat message of type Incoming_ChatMsg.
	/// To set up a listener, use <c>GameClientMgr.ListenToIncomingChatMessage( yourmethod );</c>, and the method should look like
	/// <c>public static void DoneIncomingChatMessage(ServerResult _serverResult, object obj)</c>.
	/// </summary>
	/// <param name="_UId">The other player's User Id.</param>
	/// <param name="_msg">Message.</param>
	/// <param name="_callback">_callback.</param>
	/// <param name="_callbackParm">_callback parameter.</param>
	public static void SendChatMessage(long _UId, string _msg, GameClientMgrCallback _callback, object _callbackParm = null)
	{
		// An empty or null message returns before queuing, so the callback is never called and
		// nothing is sent.
		if( string.IsNullOrEmpty (_msg) == true )
			return;
		
		AddToRemoveOnCallbackDictionary(CallbackType.CBT_SEND_CHATMSG, _callback, _callbackParm);
		serverMgr.SendChatMessage(_UId, _msg);
	}

	/// <summary>
	/// Sends a room message to users.The other users will receive a chat message of type Incoming_ChatRMsg.
	/// To set up a listener, use <c>GameClientMgr.ListenToIncomingRoomMessage( yourmethod );</c>, and the method should look like
	/// <c>public static void DoneIncomingRoomMessage(ServerResult _serverResult, object obj)</c>.
	/// </summary>
	/// <param name="_roomName">Room name.</param>
	/// <param name="_msg">Message.</param>
	/// <param name="_callback">_callback.</param>
	/// <param name="_callbackParm">_callback parameter.</param>
	public static void SendRoomMessage(string _roomName, string _msg, GameClientMgrCallback _callback, object _callbackParm = null)
	{
		// Same early return for an empty or null message as SendChatMessage.
		if( string.IsNullOrEmpty (_msg) == true )
			return;
		
		AddToRemoveOnCallbackDictionary(CallbackType.CBT_SEND_ROOMMSG, _callback, _callbackParm);
		serverMgr.SendRoomMessage(_roomName, _msg);
	}

	/// <summary>
	/// Gets the chat rooms' names.
	/// This gets the names of all rooms on the server. Not player-created rooms like guilds.
	/// </summary>
	/// <param name="_callback">_callback.</param>
	/// <param name="_callbackParm">_callback parameter.</param>
	public static void GetChatRooms(GameClientMgrCallback _callback, object _callbackParm = null)
	{
		AddToRemoveOnCallbackDictionary(CallbackType.CBT_GET_CHATROOM, _callback, _callbackParm);
		serverMgr.GetChatRooms();
	}

	/// <summary>
	/// Joins the room.
	/// </summary>
	/// <param name="_roomName">Room name.</param>
	/// <param name="_callback">_callback.</param>
	/// <param name="_callbackParm">_callback parameter.</param>
	public static void JoinRoom(string _roomName, GameClientMgrCallback _callback, object _callbackParm = null)
	{
		AddToRemoveOnCallbackDictionary(CallbackType.CBT_JOIN_ROOM, _callback, _callbackParm);
		// Rooms are addressed by name, the same key GetRoomLog uses.
		serverMgr.JoinRoom(_roomName);
	}
	
	/// <summary>
	/// Exits the room.
	/// </summary>
	/// <param name="_roomName">Room name.</param>
	/// <param name="_callback">_callback.</param>
	/// <param name="_callbackParm">_callback parameter.</param>
	public static void ExitRoom(string _roomName, GameClientMgrCallback _callback, object _callbackParm = null)
	{
		AddToRemoveOnCallbackDictionary(CallbackType.CBT_EXIT_ROOM, _callback, _callbackParm);
		serverMgr.ExitRoom(_roomName);
	}
	#endregion
	
	#region Misc. Events
	
	/// <summary>
	/// Completes the PVE level.
	/// </summary>
	/// <param name="stageId">Stage identifier.</param>
	/// <param name="_callback">_callback.</param>
	/// <param name="_callbackParm">_callback parameter.</param>
	public static void CompletePVELevel(Faction faction, int stageId, int starRating, GameClientMgrCallback _callback, object _callbackParm = null)
	{
		AddToRemoveOnCallbackDictionary(CallbackType.CBT_SAVE_PVEPROGRESS, _callback, _callbackParm);
		// Faction, stage id and star rating go to the server; OnCompletePVELevelCallback hands a
		// null payload to whoever waits here.
		serverMgr.CompletePVELevel(faction, stageId, starRating);
	}
	
	/// <summary>
	/// Saves the tutorial progress.
	/// </summary>
	/// <param name="progress">Progress.</param>
	/// <param name="_callback">_callback.</param>
	/// <param name="_callbackParm">_callback parameter.</param>
	public static void SaveTutorialProgress(int progress, GameClientMgrCallback _callback = null, object _callbackParm = null)
	{
		// The callback defaults to null, making this fire-and-forget unless the caller supplies
		// one.
		AddToRemoveOnCallbackDictionary(CallbackType.CBT_SAVE_TUTORIAL_PROGRESS, _callback, _callbackParm);
		serverMgr.CompleteTutorialLevel(progress);
	}

	public static void GetLiveMatches(int roomTypeId, GameClientMgrCallback _callback, object _callbackParm = null)
	{
		AddToRemoveOnCallbackDictionary(CallbackType.CBT_GET_LIVEMATCHES, _callback, _callbackParm);
		// The room type id selects which matches are asked for; the reply type is
		// CBT_GET_LIVEMATCHES.
		serverMgr.GetLiveMatches(roomTypeId);
	}

	public static void GetBossList(GameClientMgrCallback _callback, object _callbackParm = null)
	{
		AddToRemoveOnCallbackDictionary(CallbackType.CBT_GET_BOSSLIST, _callback, _callbackParm);
		serverMgr.GetBossList();
	}

	public static void GetBossLeaderboard(int bossId, GameClientMgrCallback _callback, object _callbackParm = null)
	{
		AddToRemoveOnCallbackDictionary(CallbackType.CBT_GET_BOSS_LEADERBOARD, _callback, _callbackParm);
		serverMgr.GetBossLeaderboard(bossId);
	}

	public static void CreateTeam(string name, PrileTia.Endgods.Domain.Enum.TeamMode mode, TeamLogo logo, GameClientMgrCallback _callback, object _callbackParm = null)
	{
		AddToRemoveOnCallbackDictionary(CallbackType.CBT_TEAM_CREATE, _callback, _callbackParm);
		// The team requests below all follow the queue-then-send pattern; their replies arrive
		// through the team handlers subscribed in InitMgr.
		serverMgr.CreateTeam(name, mode, logo);
	}

	public static void JoinTeam(int teamId, GameClientMgrCallback _callback, object _callbackParm = null)
	{
		AddToRemoveOnCallbackDictionary(CallbackType.CBT_TEAM_JOIN, _callback, _callbackParm);
		serverMgr.TeamJoin(teamId);
	}

	public static void GetTeamInfo(int teamId, GameClientMgrCallback _callback, object _callbackParm = null)
	{
		AddToRemoveOnCallbackDictionary(CallbackType.CBT_GET_TEAM_INFO, _callback, _callbackParm);
		serverMgr.GetTeamInfo(teamId);
	}

	/// <summary>
	/// This overload sends a request; the parameterless GetMyTeamMemberInfo returns the server
	/// manager's current value instead.
	/// </summary>
	public static void GetMyTeamMemberInfo(GameClientMgrCallback _callback, object _callbackParm = null)
	{
		AddToRemoveOnCallbackDictionary(CallbackType.CBT_GET_MY_TEAM_MEMBER_INFO, _callback, _callbackParm);
		serverMgr.GetMyTeamMemberInfo();
	}

	public static void TeamApprove(long userId, GameClientMgrCallback _callback, object _callbackParm = null)
	{
		AddToRemoveOnCallbackDictionary(CallbackType.CBT_TEAM_APPROVE, _callback, _callbackParm);
		serverMgr.TeamApprove(userId);
	}

	public static void TeamLeave(GameClientMgrCallback _callback, object _callbackParm = null)
	{
		AddToRemoveOnCallbackDictionary(CallbackType.CBT_TEAM_LEAVE, _callback, _callbackParm);
		serverMgr.TeamLeave();
	}

	public static void TeamKick(long userId, GameClientMgrCallback _callback, object _callbackParm = null)
	{
		AddToRemoveOnCallbackDictionary(CallbackType.CBT_TEAM_KICK, _callback, _callbackParm);
		serverMgr.TeamKick(userId);
	}

	public static void TeamDisband(GameClientMgrCallback _callback, object _callbackParm = null)
	{
		AddToRemoveOnCallbackDictionary(CallbackType.CBT_TEAM_DISBAND, _callback, _callbackParm);
		serverMgr.TeamDisband();
	}

	public static void TeamReject(long userId, GameClientMgrCallback _callback, object _callbackParm = null)
	{
		AddToRemoveOnCallbackDictionary(CallbackType.CBT_TEAM_REJECT, _callback, _callbackParm);
		serverMgr.TeamReject(userId);
	}

	public static void GetTeamLeaderboard(int limit, GameClientMgrCallback _callback, object _callbackParm = null)
	{
		AddToRemoveOnCallbackDictionary(CallbackType.CBT_GET_TEAM_LEADERBOARD, _callback, _callbackParm);
		// limit is forwarded unchanged.
		serverMgr.GetTeamLeaderboard(limit);
	}

	public static void GetRecommendedTeamList(GameClientMgrCallback _callback, object _callbackParm = null)
	{
		AddToRemoveOnCallbackDictionary(CallbackType.CBT_GET_RECOMMENDED_TEAM_LIST, _callback, _callbackParm);
		serverMgr.GetRecommendedTeamList();

	}

	public static void GetTeamRank(int teamId, GameClientMgrCallback _callback, object _callbackParm = null)
	{
		AddToRemoveOnCallbackDictionary(CallbackType.CBT_GET_TEAM_RANK, _callback, _callbackParm);
		serverMgr.GetTeamRank(teamId);
	}

	public static void TeamPromoteLeader(long UID, GameClientMgrCallback _callback, object _callbackParm = null)
	{
		AddToRemoveOnCallbackDictionary(CallbackType.CBT_TEAM_PROMOTE_LEADER, _callback, _callbackParm);
		// The new leader is named by user id.
		serverMgr.TeamPromoteLeader(UID);
	}

	public static void TeamChangeLogo(TeamLogo teamLogo, GameClientMgrCallback _callback, object _callbackParm = null)
	{
		AddToRemoveOnCallbackDictionary(CallbackType.CBT_TEAM_CHANGE_LOGO, _callback, _callbackParm);
		serverMgr.TeamChangeLogo(teamLogo);
	}

	public static void TeamChangeJoinMethod(PrileTia.Endgods.Domain.Enum.TeamMode mode, GameClientMgrCallback _callback, object _callbackParm = null)
	{
		AddToRemoveOnCallbackDictionary(CallbackType.CBT_TEAM_CHANGE_JOIN_METHOD, _callback, _callbackParm);
		// The join mode uses the same TeamMode enum as CreateTeam.
		serverMgr.TeamChangeJoinMethod(mode);
	}

	public static void TeamSearch(string teamName, GameClientMgrCallback _callback, object _callbackParm = null)
	{
		AddToRemoveOnCallbackDictionary(CallbackType.CBT_TEAM_SEARCH, _callback, _callbackParm);
		serverMgr.TeamSearch(teamName);
	}
	#endregion
}
