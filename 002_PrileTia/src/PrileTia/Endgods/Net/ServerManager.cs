/*
 * Acts as the client's networking hub. A Unity component persists across scenes, owns the web,
 * Photon, chat and leaderboard clients, exposes one public ServerCallback hook per server event,
 * and keeps session state: friends, chat logs, friend PvP invites, team data and hero unlock
 * progress. Most requests follow one shape. A public method builds an operation bound to this
 * manager, fills its fields, subscribes a private result handler and calls Request. The handler
 * receives the operation itself, unsubscribes, updates state and forwards to the matching hook.
 * Chat pushes usually go through a callback queue that a coroutine drains once per frame, and
 * Start must run before anything else is used.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PrileTia.Endgods.Net.Photon;
using PrileTia.Endgods.Net.Photon.Dto;
using PrileTia.Endgods.Net.Operation;
using PrileTia.Endgods.Net.Result;
using PrileTia.Endgods.Net.Web;
using PrileTia.Endgods.Net.Chat;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.Net.Util;
using PrileTia.Endgods.UserType;
using PrileTia.Endgods.Net.External.Social;
using PrileTia.Endgods.Net.External.Authen;
using PrileTia.Endgods.Preference;
using HeroInfo = PrileTia.Endgods.Domain.HeroInfo;

using PrileTia.Endgods.Net.External.FacebookExternal;

/// <summary>
/// Shared signature for every notification in this class. result carries success or the failure
/// kind. payload carries whatever that event has to offer: the finished operation, its PayLoad, a
/// user id, a message string, or null when listeners only need the outcome.
/// </summary>
public delegate void ServerCallback(ServerResult result, System.Object payload);

namespace PrileTia.Endgods.Net
{
    /// <summary>
    /// A MonoBehaviour, so Unity creates it and calls Start, OnDestroy and the coroutines on the
    /// main thread. It must sit on a scene object whose client fields are assigned, because Start
    /// dereferences each of them while wiring handlers.
    /// </summary>
    public class ServerManager : MonoBehaviour
    {

        /// <summary>
        /// Assigned only as the last step of Start, so it stays null until every client handler is
        /// wired, DataManager is initialised and the message pump is running.
        /// </summary>
        public static ServerManager Instance { get; private set; }

        /// <summary>
        /// These client references are public fields that Unity serializes for the Inspector.
        /// Nothing in this class creates them, so they must be assigned on the scene object before
        /// Start runs.
        /// </summary>
        public WebClientJson WebClient;
        public PhotonClient PhotonClient;
        public ChatClient ChatClient;
        public WebClientJson LeaderboardClient;
        public ServerTime ServerTime;
        /// <summary>
        /// Created in the constructor with a back reference to this manager. Start subscribes all
        /// of its update events before calling its init, so any update it raises from init onward
        /// reaches the relay handlers below.
        /// </summary>
        public PhotonDataManager DataManager { get; set; }

        /// <summary>
        /// Run flag for the MessageThreadMain coroutine. StartMessagePumpThread refuses to start a
        /// second coroutine while it is true. Clearing it lets the running loop exit at its next
        /// check.
        /// </summary>
        private bool PumpMessages;

        /// <summary>
        /// Taken from PhotonClient.ServerAddress when Start runs, after the Photon client has been
        /// assigned and before any request is made from this manager.
        /// </summary>
        public string LobbyServerIp { get; set; }
        /// <summary>
        /// Public hooks, one per outcome, for UI code to assign. Call sites test a hook for null
        /// before invoking it, so an unassigned hook just means nobody hears that event. Hooks
        /// invoked directly fire synchronously inside the operation or client callback. Hooks
        /// passed to DoQueueCallback fire later, on the message pump.
        /// </summary>
        public ServerCallback OnDisconnectCallback { get; set; }
        public ServerCallback OnLoginCallback { get; set; }
        public ServerCallback OnLoginGTokenCallback { get; set; }
        public ServerCallback OnRegisterGTokenCallback { get; set; }
        public ServerCallback OnLoginExternalCallback { get; set; }
        public ServerCallback OnRegisterActualAccountCallback { get; set; }
        public ServerCallback OnRegisterExternalAccountCallback { get; set; }
        public ServerCallback OnRegisterGuestAccountCallback { get; set; }
        public ServerCallback OnRegisterGTokenAccountCallback { get; set; }
        public ServerCallback OnUpdateGuestAccountCallback { get; set; }
        public ServerCallback OnPlayerProfileUpdatedCallback { get; set; }
        public ServerCallback OnPlayerInfoUpdatedCallback { get; set; }
        public ServerCallback OnHistoryRecordUpdatedCallback { get; set; }
        public ServerCallback OnGameInfoUpdatedCallback { get; set; }
        public ServerCallback OnUserInfoUpdatedCallback { get; set; }
        public ServerCallback OnFriendListUpdatedCallback { get; set; }
        public ServerCallback OnTeamMemberInfoUpdateCallback { get; set; }
        public ServerCallback OnResetPasswordCallback { get; set; }
        public ServerCallback OnChangeNicknameCallback { get; set; }
        public ServerCallback OnChangeEmailCallback { get; set; }
        public ServerCallback OnVerifyEmailCallback { get; set; }
        public ServerCallback OnChangePasswordCallback { get; set; }
        public ServerCallback OnChangePortraitCallback { get; set; }
        public ServerCallback OnChangeSkinCallback { get; set; }
        public ServerCallback OnChangeAvatarCallback { get; set; }
        public ServerCallback OnGetLatestPrice_HeroCallback { get; set; }
        public ServerCallback OnGetLatestPrice_PortraitCallback { get; set; }
        public ServerCallback OnGetLatestPrice_ItemCallback { get; set; }
        public ServerCallback OnBuyPortraitCallback { get; set; }
        public ServerCallback OnBuyHeroCallback { get; set; }
        public ServerCallback OnBuySkinCallback { get; set; }
        public ServerCallback OnBuyIAPCallback { get; set; }
        public ServerCallback OnAddToWishlistCallback { get; set; }
        public ServerCallback OnRemoveFromWishlistCallback { get; set; }
        public ServerCallback OnOverwriteDeckCallback { get; set; }
        public ServerCallback OnRemoveDeckCallback { get; set; }
        public ServerCallback OnIncomingUnlockHeroesCallback { get; set; }
        public ServerCallback OnUnlockHeroCallback { get; set; }
        public ServerCallback OnSearchUserCallback { get; set; }
        public ServerCallback OnGetPlayerProfileCallback { get; set; }
        public ServerCallback OnGetPlayerInfoCallback { get; set; }
        public ServerCallback OnGetHistoryRecordCallback { get; set; }
        public ServerCallback OnGetGameInfoCallback { get; set; }
        public ServerCallback OnGetPvpRoomsCallback { get; set; }
        public ServerCallback OnGetChatRoomsCallback { get; set; }
        public ServerCallback OnGiftItemCallback { get; set; }
        public ServerCallback OnRecieveGiftCallback { get; set; }
        public ServerCallback OnAddFriendCallback { get; set; }
        public ServerCallback OnGetFbFriendsCallback { get; set; }
        public ServerCallback OnRemoveFriendCallback { get; set; }
        public ServerCallback OnFriendReqAcceptCallback { get; set; }
        public ServerCallback OnFriendReqRejectCallback { get; set; }
        public ServerCallback OnIncomingFriendReqAcceptCallback { get; set; }
        public ServerCallback OnIncomingFriendReqRejectCallback { get; set; }
        public ServerCallback OnSendChatMessageCallback { get; set; }
        public ServerCallback OnSendRoomMessageCallback { get; set; }
        public ServerCallback OnIncomingChatMessageCallback { get; set; }
        public ServerCallback OnIncomingRoomMessageCallback { get; set; }
        public ServerCallback OnJoinRoomCallback { get; set; }
        public ServerCallback OnExitRoomCallback { get; set; }
        public ServerCallback OnIncomingFriendRequestCallback { get; set; }
        public ServerCallback OnIncomingFriendRemoveCallback { get; set; }
        public ServerCallback OnIncomingFriendWishCallback { get; set; }
        public ServerCallback OnIncomingFriendGiftCallback { get; set; }
        public ServerCallback OnIncomingFriendOnlineCallback { get; set; }
        public ServerCallback OnIncomingFriendOfflineCallback { get; set; }
        public ServerCallback OnFriendPvpInviteCallback { get; set; }
        public ServerCallback OnFriendPvpCancelCallback { get; set; }
        public ServerCallback OnFriendPvpAcceptCallback { get; set; }
        public ServerCallback OnFriendPvpRejectCallback { get; set; }
        public ServerCallback OnIncomingFriendPvpInviteCallback { get; set; }
        public ServerCallback OnIncomingFriendPvpCancelCallback { get; set; }
        public ServerCallback OnIncomingFriendPvpAcceptCallback { get; set; }
        public ServerCallback OnIncomingFriendPvpRejectCallback { get; set; }
        public ServerCallback OnIncomingFriendPvpResetSeriesCallback { get; set; }
        public ServerCallback OnIncomingPvpRejectCallback { get; set; }
        public ServerCallback OnPvpRejectCallback { get; set; }
        public ServerCallback OnPvpAcceptCallback { get; set; }
        public ServerCallback OnBindSocialAccountCallback { get; set; }
        public ServerCallback OnUnBindSocialAccountCallback { get; set; }
        public ServerCallback OnFbFriendsInEndgodsCallback { get; set; }
        public ServerCallback OnIncomingBattleRewardCallback { get; set; }
        public ServerCallback OnAddBattleRewardCallback { get; set; }
        public ServerCallback OnSpinBattleRewardCallback { get; set; }
        public ServerCallback OnFindMatchMakingCallback { get; set; }
        public ServerCallback OnLeaveMatchMakingCallback { get; set; }
        public ServerCallback OnConnectToMatchCallback { get; set; }
        public ServerCallback OnDeclineMatchCallback { get; set; }
        public ServerCallback OnAcceptMatchCallback { get; set; }
        public ServerCallback OnGetLeaderboardCallback { get; set; }
        public ServerCallback OnGetLeaderboardMonthCallback { get; set; }
        public ServerCallback OnGetFriendLeaderboardCallback { get; set; }
        public ServerCallback OnCompletePVELevelCallback { get; set; }
        public ServerCallback OnCompleteTutorialLevelCallback { get; set; }
        public ServerCallback OnSpawnCallback { get; set; }
        public ServerCallback OnUpdateTeamInfoCallback { get; set; }
        public ServerCallback OnProjectileCreatedCallback { get; set; }
        public ServerCallback OnProjectileFlyingCallback { get; set; }
        public ServerCallback OnProjectileHitCallback { get; set; }
        public ServerCallback OnHeroDeadCallback { get; set; }
        public ServerCallback OnBattleStartCallback { get; set; }
        public ServerCallback OnGetDonationRewardListCallback { get; set; }
        public ServerCallback OnSendDonationCallback { get; set; }
        public ServerCallback OnGetDonationSummaryCallback { get; set; }
        public ServerCallback OnGTokenBindCallback { get; set; }
        public ServerCallback OnGetLiveMatches { get; set; }
        public ServerCallback OnGetBossListCallback { get; set; }
        public ServerCallback OnStartBossFightCallback { get; set; }
        public ServerCallback OnEndBossFightCallback { get; set; }
        public ServerCallback OnGetBossLeaderboardCallback { get; set; }
        public ServerCallback OnCreateTeamCallback { get; set; }
        public ServerCallback OnTeamJoinCallback { get; set; }
        public ServerCallback OnTeamApproveCallback { get; set; }
        public ServerCallback OnTeamRejectCallback { get; set; }
        public ServerCallback OnTeamKickCallback { get; set; }
        public ServerCallback OnGetTeamLeaderBoardCallback { get; set; }
        public ServerCallback OnGetRecommendedTeamListCallback { get; set; }
        public ServerCallback OnGetTeamInfoCallback { get; set; }
        public ServerCallback OnGetTeamMemberInfoCallback { get; set; }
        public ServerCallback OnGetMyTeamMemberInfoCallback { get; set; }
        public ServerCallback OnTeamDisbandCallback { get; set; }
        public ServerCallback OnTeamLeaveCallback { get; set; }
        public ServerCallback OnTeamPromoteLeaderCallback { get; set; }
        public ServerCallback OnTeamSearchCallback { get; set; }
        public ServerCallback OnTeamChangeLogoCallback { get; set; }
        public ServerCallback OnTeamChangeJoinMethodCallback { get; set; }
        public ServerCallback OnGetTeamRankCallback { get; set; }
        public ServerCallback OnIncomingTeamJoinAcceptCallback { get; set; }
        public ServerCallback OnIncomingTeamJoinRejectCallback { get; set; }
        public ServerCallback OnIncomingTeamKickCallback { get; set; }
        public ServerCallback OnIncomingTeamDisbandCallback { get; set; }
        public ServerCallback OnIncomingTeamPromoteCallback { get; set; }

        /// <summary>
        /// Upper bound on entries kept per conversation in ChatLog. When a sixth entry is appended,
        /// the one at index 0 is removed, so each list holds the latest five. RoomLog entries are
        /// not trimmed by this value.
        /// </summary>
        private readonly int MAX_CHATMSG = 5;

        /// <summary>
        /// Event and flag ids handed to UIRaiseEvent and UISetFlag. As public fields they are
        /// serialized by Unity, so a value set in the Inspector replaces these initializers.
        /// </summary>
        public int EventID_CloseDCDialog = 59;
        public int EventID_ReloginNewLobby = 104;
        public int FlagID_Server = 13;
        public int LeftGameServerEventID = 111;

        /// <summary>
        /// Reset to 0 by LogoutAccount. SendChatMessage turns it into the sender string of outgoing
        /// chat entries.
        /// </summary>
        public long UId { get; set; }
        /// <summary>
        /// Forwards to UserInfo, which the constructor creates, so it can be read and set even
        /// before any login. Replacing UserInfo with null would make both accessors throw.
        /// </summary>
        public AccountType AccountType { get { return UserInfo.AccountType; } set { UserInfo.AccountType = value; } }
        /// <summary>
        /// LogoutAccount sets this to string.Empty, and IsLogin reports logged in whenever it
        /// differs from that value.
        /// </summary>
        public String Token { get; set; }
        public long MatchId { get; set; }

        public ProfileInfo ProfileInfo { get; set; }
        /// <summary>
        /// Friends keyed by user id. A value can be null when the entry was moved over from
        /// PendingAdd, whose placeholders are null. The presence handlers check for a null profile
        /// and defer the event instead of touching it. Replaced with a new dictionary by
        /// ClearFriendList.
        /// </summary>
        public Dictionary<long, ProfileInfo> FriendList { get; private set; }
        /// <summary>
        /// Outgoing friend requests still waiting for an answer, filled with null placeholders by
        /// AddFriend. An incoming accept moves the entry into FriendList. An incoming reject or a
        /// removal drops it.
        /// </summary>
        public Dictionary<long, ProfileInfo> PendingAdd { get; private set; }
        /// <summary>
        /// Direct-chat history keyed by the other user's id as a string, for both sent and received
        /// entries, each list trimmed to MAX_CHATMSG. RoomLog is keyed by the room part of the
        /// sender string instead.
        /// </summary>
        public Dictionary<string, ChatInfo> ChatLog { get; private set; }
        public Dictionary<string, ChatInfo> RoomLog { get; private set; }
        /// <summary>
        /// Ids whose add request is to be sent again by FlushDelayedFriendAdd. Unlike the friend
        /// dictionaries, it is created once in the constructor and LogoutAccount does not empty it.
        /// </summary>
        public List<long> DelayedFriendAdd { get; private set; }
        /// <summary>
        /// Incoming friend requests stored as id strings in arrival order, with no duplicates.
        /// AttemptToFlushFriendReq replays the head. FriendReqAccept and FriendReqReject remove
        /// answered ids.
        /// </summary>
        public List<string> FriendRequest { get; private set; }
        /// <summary>
        /// Friend PvP invites received, keyed by sender id. A newer invite from the same sender
        /// overwrites the older one, so there is at most one entry per user.
        /// </summary>
        public Dictionary<long, FriendPvpRequest> FriendPvpRequest { get; private set; }
        /// <summary>
        /// Team event subjects received through chat, appended in arrival order. Only
        /// ClearTeamEventMessages, via LogoutAccount, empties it.
        /// </summary>
        public List<string> TeamEventMessages { get; private set; }
        /// <summary>
        /// Holds the leader-side team member operations (approve, kick, reject, promote) from the
        /// moment they are sent until their result arrives, so the result handler can still read
        /// the affected MemberID. Entries are matched by action type, first in first out.
        /// </summary>
        private List<BaseOperation> TeamOperationsCache { get; set; }

        /// <summary>
        /// Gate used by every chat-dependent action below. When false, those methods answer at once
        /// with ServerResult.ChatLobbyOffline instead of sending anything.
        /// </summary>
        public bool ChatServerOnline
        {
            get
            {
                return this.ChatClient.ServerOnline;
            }
        }

        /// <summary>
        /// Latest online or offline event per user that could not be applied yet, because the user
        /// is not a friend or the friend's profile is still null. A later event for the same id
        /// overwrites the earlier one. ClearPendingPresenceEvent replays the stored event.
        /// </summary>
        private Dictionary<long, ServerCallbackInfo> PendingPresenceEventDic { get; set; }

        public PlayerInfo PlayerInfo { get; set; }
        public HistoryRecord HistoryRecord { get; set; }
        public GameInfo GameInfo { get; set; }

        /// <summary>
        /// Reset to 0 at the start of every _buyIAP. IAPPaypalVerify sends whatever value it holds
        /// when that method runs.
        /// </summary>
        public long RecentIAPOrderId { get; set; }

        /// <summary>
        /// Lock guarding QueueCallbackInfo. Both enqueuing in QueueCallback and dequeuing in
        /// MessageThreadMain take it, so producers on other threads do not corrupt the queue.
        /// </summary>
        private readonly object QueueSemaphore = new object();
        /// <summary>
        /// Created in Start, so queuing a callback is only possible once Start has run.
        /// </summary>
        private Queue<ServerCallbackInfo> QueueCallbackInfo { get; set; }

        /// <summary>
        /// Runs when Unity instantiates the component, before Start. It builds only what other
        /// members read without a null check: DataManager, the player, history, game, profile and
        /// user records, the presence map, the delayed-add list and the team cache. The per-session
        /// collections are left for LogoutAccount in Start.
        /// </summary>
        public ServerManager()
        {
            DataManager = new PhotonDataManager(this);
            PlayerInfo = new PlayerInfo();
            HistoryRecord = new HistoryRecord();
            GameInfo = new GameInfo();
            ProfileInfo = new ProfileInfo();
            UserInfo = new UserInfo();
            PendingPresenceEventDic = new Dictionary<long, ServerCallbackInfo>();
            DelayedFriendAdd = new List<long>();
            TeamOperationsCache = new List<BaseOperation>();
        }

        /// <summary>
        /// Order matters in this method. The queue comes first, so anything queued during setup has
        /// somewhere to go. LogoutAccount then creates the session collections and disconnects the
        /// clients, before any handler of this class is attached. Client and DataManager handlers
        /// are wired next, and DataManager.init follows its subscriptions. The pump then starts,
        /// and Instance is published last.
        /// </summary>
        public void Start()
        {
            lock (QueueSemaphore)
            {
                QueueCallbackInfo = new Queue<ServerCallbackInfo>();
            }

            // Passing the component keeps its whole GameObject alive across scene loads, and with
            // it the clients and session state.
            DontDestroyOnLoad(this);

            // Besides resetting login state, this is the first place FriendList, PendingAdd,
            // FriendRequest, FriendPvpRequest, TeamEventMessages, ChatLog, RoomLog and the unlock
            // maps are created. Every chat handler wired below relies on them existing.
            LogoutAccount();

            // Routes the web clients' diagnostic messages to the debug logger.
            WebClient.OnMessage = Logger.Debug;
            LeaderboardClient.OnMessage = Logger.Debug;

            LobbyServerIp = PhotonClient.ServerAddress;
            // Photon disconnects, connects and unsolicited events all land in handlers of this
            // class.
            PhotonClient.OnDisconnectCallback += OnDisconnect;
            PhotonClient.OnConnectCallback += OnConnectionCallback;
            PhotonClient.OnEventCallback+=GlobalPhotonEventHandler;

            // Each chat push is sent to a handler below. The handler updates friend, chat, room or
            // invite state first, then forwards or queues the public hook, so listeners see the
            // updated collections.
            ChatClient.OnIncomingChatMessageCallback += OnIncomingChatMessage;
            ChatClient.OnIncomingRoomMessageCallback += OnIncomingRoomMessage;
            ChatClient.OnGetChatRoomsCallback += GetChatRoomsResult;
            ChatClient.OnIncomingFriendRequestCallback += OnIncomingFriendRequest;
            ChatClient.OnIncomingFriendRemoveCallback += OnIncomingFriendRemove;
            ChatClient.OnIncomingFriendReqAcceptCallback += OnIncomingFriendReqAccept;
            ChatClient.OnIncomingFriendReqRejectCallback += OnIncomingFriendReqReject;
            ChatClient.OnIncomingFriendFBAddCallback += OnIncomingFriendFBAdd;
            ChatClient.OnIncomingFriendOnlineCallback += OnIncomingFriendOnline;
            ChatClient.OnIncomingFriendOfflineCallback += OnIncomingFriendOffline;
            ChatClient.OnIncomingFriendPvpInviteCallback += OnIncomingFriendPvpInvite;
            ChatClient.OnIncomingFriendPvpCancelCallback += OnIncomingFriendPvpCancel;
            ChatClient.OnIncomingFriendPvpAcceptCallback += OnIncomingFriendPvpAccept;
            ChatClient.OnIncomingFriendPvpRejectCallback += OnIncomingFriendPvpReject;
            ChatClient.OnIncomingFriendPvpResetSeriesCallback += OnIncomingFriendPVPResetSeries;
			ChatClient.OnIncomingTeamMessageCallback += OnIncomingTeamMessage;

            // Paired with GameClientMgr.FreeMgr in OnDestroy.
            GameClientMgr.InitMgr (this);

			ChatClient.OnIncomingPvpRejectCallback += OnIncomingPvpRejectCallback;

			// These relays forward DataManager refreshes to the public hooks. The history and game
			// relays also re-run UpdateUnlockProgress, because both records feed the unlock
			// condition checks.
			DataManager.OnUserInfoUpdateCallback += OnUserInfoUpdated;
			DataManager.OnGameInfoUpdateCallback += OnGameInfoUpdated;
			DataManager.OnHistoryRecordUpdateCallback += OnHistoryRecordUpdated;
			DataManager.OnPlayerInfoUpdateCallback += OnPlayerInfoUpdated;
			DataManager.OnProfileInfoUpdateCallback += OnPlayerProfileUpdated;
            DataManager.OnTeamMemberInfoUpdateCallback += OnTeamMemberInfoUpdated;
            DataManager.init();

			StartMessagePumpThread();

            Instance = this;
        }

        /// <summary>
        /// Handles events pushed over Photon that are not replies to a request. The payload is cast
        /// to PhotonEvent only when result is Success. Event codes not listed below are ignored,
        /// and a non-success result is only logged.
        /// </summary>
        void GlobalPhotonEventHandler(PrileTia.Endgods.Net.Result.ServerResult result, object payload)
        {
            
            if (result== PrileTia.Endgods.Net.Result.ServerResult.Success)
            {
                PhotonEvent evt=(PhotonEvent)payload;

                switch (evt.EventCode)
                {
                    // Match accept and decline pushes are forwarded directly, not queued, with the
                    // raw PhotonEvent as payload. This is how OnAcceptMatchCallback hears about
                    // accepts.
                    case Photon.Enum.ClientEventCode.AcceptPvp:
                        if (OnAcceptMatchCallback != null)
                        {
                            OnAcceptMatchCallback(result, payload);

                        }
                        break;
                    case Photon.Enum.ClientEventCode.DeclinePvp:
                        if (OnDeclineMatchCallback != null)
                        {
                            OnDeclineMatchCallback(result, payload);

                        }
                        break;
                    case Photon.Enum.ClientEventCode.AccountUsedOtherDevice:
                        // Builds a DATASET with a single "message" entry and hands it to
                        // APIManager.NotifyAndKick, which receives true as its second argument.
                        DATASET dialogDataset = new DATASET();
                        dialogDataset.Add("message", "Account was used on another device");
                        APIManager.NotifyAndKick(dialogDataset, true);                        
                        break;

                    case Photon.Enum.ClientEventCode.ForceRelogin:
                        // relogin 
                        UIRaiseEvent.RaiseEventByID(EventID_ReloginNewLobby, null);
                        break;
                    default:
                        break;
                }
            }
            else
            {
                Debug.LogError(result);
            }
        }

        /// <summary>
        /// Defers a hook to the message pump. A null hook is dropped at queue time, so a hook
        /// assigned after this call does not run. The delegate is captured as it is now, so
        /// reassigning the property before the pump runs still invokes the earlier delegate.
        /// </summary>
        private void DoQueueCallback(ServerCallback callback, ServerResult result, System.Object obj)
        {
            if (callback != null)
            {
                QueueCallback(new ServerCallbackInfo
                {
                    Callback = callback,
                    Result = result,
                    Params = obj
                });
            }
        }

        /// <summary>
        /// Public entry to the same queue, for callers that build their own ServerCallbackInfo. It
        /// takes the lock, so it can be called from any thread.
        /// </summary>
        public void QueueCallback(ServerCallbackInfo callbackInfo)
        {
            lock (QueueSemaphore)
            {
                QueueCallbackInfo.Enqueue(callbackInfo);
            }
        }

        /// <summary>
        /// Only lowers the flag. The coroutine notices at its next loop check, after the drain and
        /// frame wait already in progress, and then ends.
        /// </summary>
        protected void StopMessagePumpThread()
        {
            if (PumpMessages)
            {
                PumpMessages = false;
            }
        }

        /// <summary>
        /// The flag check keeps repeated calls from running two pumps at once, while the coroutine
        /// it started is still active.
        /// </summary>
        protected void StartMessagePumpThread()
        {
            if (!PumpMessages)
            {
                PumpMessages = true;
                StartCoroutine(MessageThreadMain());
            }
        }

        /// <summary>
        /// A Unity coroutine running on the main thread, not a separate thread. Each pass empties
        /// the whole queue, including callbacks enqueued by callbacks run during that same pass,
        /// and then waits until the end of the frame. An exception thrown by a callback ends the
        /// coroutine, as Unity does for any coroutine step that throws, and the rest of the queue
        /// is left undelivered.
        /// </summary>
        private IEnumerator MessageThreadMain()
        {

            while (PumpMessages)
            {
                while (QueueCallbackInfo.Count > 0)
                {
                    ServerCallbackInfo callbackInfo;
                    lock (QueueSemaphore)
                    {
                        // Only the dequeue holds the lock. The callback below runs after it is
                        // released, so other threads can keep enqueuing while a slow callback
                        // runs.
                        callbackInfo = QueueCallbackInfo.Dequeue();
                    }
                    callbackInfo.Callback(callbackInfo.Result, callbackInfo.Params);
                }

                yield return new WaitForEndOfFrame();
            }

            yield return null;
        }

        private void OnDestroy()
        {
            // Releases the GameClientMgr set up in Start with this manager.
            GameClientMgr.FreeMgr ();
        }

        void OnDisconnect(ServerResult result, object obj)
        {
            // Photon disconnects are forwarded directly with Photon's own payload, not queued.
            if (OnDisconnectCallback != null)
            {
                OnDisconnectCallback(result, obj);
            }
        }

        /// <summary>
        /// The DataManager relays pass null instead of the DataManager payload, so listeners
        /// receive only the result.
        /// </summary>
        void OnPlayerProfileUpdated(ServerResult result, object obj)
        {
            if (OnPlayerProfileUpdatedCallback != null)
            {
                OnPlayerProfileUpdatedCallback(result, null);
            }
        }

        void OnPlayerInfoUpdated(ServerResult result, object obj)
        {
            if (OnPlayerInfoUpdatedCallback != null)
            {
                OnPlayerInfoUpdatedCallback(result, null);
            }
        }

        void OnHistoryRecordUpdated(ServerResult result, object obj)
        {
            if (OnHistoryRecordUpdatedCallback != null)
            {
                OnHistoryRecordUpdatedCallback(result, null);
            }

            // The history record feeds the player-level unlock check, so a change to it can make a
            // tracked hero eligible.
            UpdateUnlockProgress();
        }

        void OnGameInfoUpdated(ServerResult result, object obj)
        {
            if (OnGameInfoUpdatedCallback != null)
            {
                OnGameInfoUpdatedCallback(result, null);
            }

            // Game info feeds both the player-level and the hero-requirement checks in
            // UpdateUnlockProgress.
            UpdateUnlockProgress();
        }

        void OnUserInfoUpdated(ServerResult result, object obj)
        {
            if (OnUserInfoUpdatedCallback != null)
            {
                OnUserInfoUpdatedCallback(result, null);
            }
        }

        void OnTeamMemberInfoUpdated(ServerResult result, object obj)
        {
            if (OnTeamMemberInfoUpdateCallback != null)
            {
                OnTeamMemberInfoUpdateCallback(result, null);
            }
        }

        public void ReconnectToChatServer()
        {
            // Logs back into chat without touching the rest of the session. Its result handler
            // only unsubscribes, and no public hook is notified.
            LoginChatOperation op = new LoginChatOperation(this);
            op.Callback += ReconnectToChatServerResult;
            op.Request();
        }

        public void ReconnectToChatServerResult(ServerResult result, System.Object obj)
        {
            BaseOperation baseOp = obj as BaseOperation;
            baseOp.Callback -= ReconnectToChatServerResult;
        }

        public void LoginActualAccount(string username, string password)
        {
            // Every fresh login or registration starts from LogoutAccount. That clears the
            // previous token, friends, chat, invites and unlock progress, and disconnects Photon
            // and chat before the new operation runs.
            LogoutAccount();

            LoginActualOperation op = new LoginActualOperation (this);
            op.Username = username;
            op.Password = password;
            op.Callback += LoginActualAccountResult;
            op.Request();
        }

        void LoginActualAccountResult(ServerResult result, System.Object obj)
        {
            // The operation passes itself as the payload, which is how each result handler finds
            // the delegate list to unsubscribe from. Without the unsubscribe, a reused operation
            // would call this handler again.
            BaseOperation baseOp = obj as BaseOperation;
            baseOp.Callback -= LoginActualAccountResult;

            // The login hook is invoked before PopulateUnlockProgress, so any
            // OnIncomingUnlockHeroesCallback raised during populating arrives after listeners have
            // seen the login result.
            if (OnLoginCallback != null)
            {

                OnLoginCallback(result, null);
            }
            if (result == ServerResult.Success)
            {
                PopulateUnlockProgress();
            }
        }

        public void LoginGuestAccount(long userId, string password)
        {
            // Guest login shares OnLoginCallback with the username login and sends the stored user
            // id with its password.
            LogoutAccount();

            LoginGuestOperation op = new LoginGuestOperation(this);
            Logger.DebugFormat("Using Guest {0}", userId);
            op.UId = userId;
            op.Password = password;
            op.Callback += LoginGuestAccountResult;
            op.Request();
        }

        void LoginGuestAccountResult(ServerResult result, System.Object obj)
        {
            BaseOperation baseOp = obj as BaseOperation;
            baseOp.Callback -= LoginGuestAccountResult;

            if (OnLoginCallback != null)
            {
                OnLoginCallback(result, null);
            }
            if (result == ServerResult.Success)
            {
                PopulateUnlockProgress();
            }
        }


		public void BindGTokenToAccount(string gtokenId)
		{
			// Links a GToken id to the session already logged in. It does not log out, and it
			// reports through OnGTokenBindCallback.
			BindGTokenOperation op = new BindGTokenOperation(this);
			op.GTokenId= gtokenId;
			op.Callback+= BindGtokenAccountResult;
			op.Request();
		}

		void BindGtokenAccountResult(ServerResult result, System.Object obj)
		{
			BaseOperation baseOp = obj as BaseOperation;
			baseOp.Callback-= BindGtokenAccountResult;
			
			if (OnGTokenBindCallback != null)
			{
				OnGTokenBindCallback(result, null);
			}
		}

        public void LoginGTokenAccount(string gtokenid, string username, string nickname, string fbid=null, string email=null)
        {
            // When GameClientMgr says a login is active, the GToken is bound to that account
            // instead. The result then arrives on OnGTokenBindCallback, not OnLoginGTokenCallback,
            // and the session is kept.
            if (GameClientMgr.IsLogin(false))
            {
                BindGTokenToAccount(gtokenid);
                return;
            }

            LogoutAccount();

            LoginGTokenOperation op = new LoginGTokenOperation(this);
            op.Callback += LoginGTokenAccountResult;

            _startGtokenLogin(op, gtokenid, username, nickname, fbid, email);
        }

		public void RegisterGTOkenAccount(string gtokenid, string username, string nickname, string fbid=null, string email=null)
		{
			// Register and login send the same LoginGTokenOperation through _startGtokenLogin.
			// Only the result handler, and so the hook that fires, differs.
			if (GameClientMgr.IsLogin(false))
			{
				BindGTokenToAccount(gtokenid);
				return;
			}
			
			LogoutAccount();
			
			LoginGTokenOperation op = new LoginGTokenOperation(this);
			op.Callback+= RegisterGTokenAccountResult;
            _startGtokenLogin(op, gtokenid, username, nickname, fbid, email);
		}

        /// <summary>
        /// Fills the shared GToken operation and sends it. Callers subscribe their own result
        /// handler before calling, so the reply cannot arrive before a handler is attached.
        /// </summary>
        private void _startGtokenLogin(LoginGTokenOperation op, string gtokenid, string username, string nickname, string fbid = null, string email = null)
        {
            Logger.Debug("server::LoginGTokenAccount: ");
            op.Username = null;
			op.Email = email;
			op.FbId = fbid;
			op.GTokenId = gtokenid;
			op.Nickname = nickname;
			op.Request();
        }

        void LoginGTokenAccountResult(ServerResult result, System.Object obj)
        {

            Logger.Debug("server::LoginGTokenAccount: ");

            BaseOperation baseOp = obj as BaseOperation;
            baseOp.Callback -= LoginGTokenAccountResult;

            if (OnLoginGTokenCallback != null) {
				OnLoginGTokenCallback(result, null);
			}

			if (result == ServerResult.Success) {
				PopulateUnlockProgress ();
			}


        }

		/// <summary>
		/// Mirrors LoginGTokenAccountResult but notifies OnRegisterGTokenCallback. On success it
		/// still populates unlock progress.
		/// </summary>
		void RegisterGTokenAccountResult(ServerResult result, System.Object obj)
		{
			
			Logger.Debug("server::RegisterGTokenAccount: ");
			
			BaseOperation baseOp = obj as BaseOperation;
			baseOp.Callback -= RegisterGTokenAccountResult;
			
			if (OnRegisterGTokenCallback != null) {
				OnRegisterGTokenCallback(result, null);
			}
			
			if (result == ServerResult.Success) {
				PopulateUnlockProgress ();
			}
			
			
		}

        public void LoginExternal (IAuthenProvider provider, IAuthenData data)
        {
            // External-provider login. The provider and its data ride on the operation, and the
            // previous session is cleared first as for other logins.
            Logger.Debug("server::LoginExternal: ");

            LogoutAccount();

            LoginExternalOperation op = new LoginExternalOperation(this);
            op.Provider = provider;
            op.Data = data;
            op.Callback += LoginExternalAccountResult;
            op.Request();
        }

        void LoginExternalAccountResult(ServerResult result, System.Object obj)
        {
            Logger.Debug("server::LoginExternalAccountResult: ");

            BaseOperation baseOp = obj as BaseOperation;
            baseOp.Callback -= LoginExternalAccountResult;

            // Unlike the other login handlers, this one populates unlock progress before invoking
            // its hook. Listeners of OnLoginExternalCallback therefore already see filled unlock
            // maps, and any unlock notification comes before the login notification.
            if (result == ServerResult.Success)
            {
                PopulateUnlockProgress ();
            }

            if (OnLoginExternalCallback != null)
            {               
                OnLoginExternalCallback(result, null);
            }
        }

		public void BindSocialAccount(ISocialProvider provider, ISocialData data)
		{
			// Attaches a social account to the current session without logging out.
			Logger.Debug("server::BindSocialAccount: ");
			
			BindSocialOperation op = new BindSocialOperation(this);
			op.Provider = provider;
			op.Data = data;
			op.Callback += BindSocialAccountResult;
			op.Request();
		}
		void BindSocialAccountResult(ServerResult result, System.Object obj)
		{
			Logger.Debug("server::BindSocialAccountResult: ");
			
			BaseOperation baseOp = obj as BaseOperation;
			baseOp.Callback -= BindSocialAccountResult;

			// On any non-success result the Facebook provider is told the bind failed before
			// listeners are notified.
			if (result != ServerResult.Success)
			{
				FacebookProvider.Instance.BindFailed();
			} 
			
			if (OnBindSocialAccountCallback != null)
			{               
				OnBindSocialAccountCallback(result, null);
			}
		}
		public void UnBindSocialAccount(ISocialProvider provider, ISocialData data, string username, string password)
		{
			// Detaching a social account sends a username and password together with the provider
			// data.
			UnBindSocialOperation op = new UnBindSocialOperation(this);
			op.Provider = provider;
			op.Data = data;
			op.Username = username;
			op.Password = password;
			op.Callback += UnBindSocialAccountResult;
			op.Request();
		}
		void UnBindSocialAccountResult(ServerResult result, System.Object obj)
		{
			
			BaseOperation baseOp = obj as BaseOperation;
			baseOp.Callback -= UnBindSocialAccountResult;
			
			if (OnUnBindSocialAccountCallback != null)
			{               
				OnUnBindSocialAccountCallback(result, null);
			}
		}
		
		public void RegisterActualAccount(string username, string password, string referralId, string email)
		{
			// The four-argument overload upgrades the account currently logged in through
			// UpgradeGuestOperation, with no logout. Its reply still goes to
			// RegisterActualAccountResult, so success fires OnRegisterActualAccountCallback,
			// repopulates unlock progress and records an ENDGODS registration.
			UpgradeGuestOperation op = new UpgradeGuestOperation(this);
			op.Username = username;
			op.Password = password;
			op.ReferralId = referralId;
			op.Email = email;
			op.Callback += RegisterActualAccountResult;
			op.Request();
		}
		
		public void RegisterActualAccount(string username, string password, string referralId, string email, string nickname )
		{

            // The five-argument overload creates a new account with a nickname, so it clears the
            // current session first, like the login methods.
            LogoutAccount();

			RegisterActualOperation op = new RegisterActualOperation(this);
			op.Username = username;
			op.Password = password;
			op.ReferralId = referralId;
			op.Email = email;
			op.Nickname = nickname;
			op.Callback += RegisterActualAccountResult;
			op.Request();
		}
		
		void RegisterActualAccountResult(ServerResult result, System.Object obj)
		{             
			BaseOperation baseOp = obj as BaseOperation;
			baseOp.Callback -= RegisterActualAccountResult;
			
			if (OnRegisterActualAccountCallback != null)
			{               
				OnRegisterActualAccountCallback(result, null);
			}
			// Registration analytics are recorded only on success, after the hook and after unlock
			// progress is rebuilt.
			if (result == ServerResult.Success) {
				PopulateUnlockProgress ();
                AnalyticsManager.Instance.RegisterAcc(AnalyticsManager.AM_ACCMETHOD.ENDGODS);
			}
		}
		
		void UpgradeGuestResult(ServerResult result, System.Object obj)
		{
			BaseOperation baseOp = obj as BaseOperation;
			baseOp.Callback -= UpgradeGuestResult;
			
			if (OnUpdateGuestAccountCallback != null)
			{               
				// UpgradeAcc is recorded inside the null check, so the analytics call happens only
				// while OnUpdateGuestAccountCallback is assigned.
				OnUpdateGuestAccountCallback(result, null);
                AnalyticsManager.Instance.UpgradeAcc();
			}
		}

        public void RegisterGuestAccount(string nickname)
        {

            // A guest registration also starts from a cleared session. On success its handler
            // populates unlock progress and records a GUEST registration.
            LogoutAccount();

            RegisterGuestOperation op = new RegisterGuestOperation(this);
            op.Nickname = nickname;
            op.Callback += RegisterGuestAccountResult;
            op.Request();
        }

        void RegisterGuestAccountResult(ServerResult result, System.Object obj)
        {
            BaseOperation baseOp = obj as BaseOperation;
            baseOp.Callback -= RegisterGuestAccountResult;

            if (OnRegisterGuestAccountCallback != null)
            {               
                OnRegisterGuestAccountCallback(result, null);
            }

            if (result == ServerResult.Success) {
                PopulateUnlockProgress ();
                AnalyticsManager.Instance.RegisterAcc(AnalyticsManager.AM_ACCMETHOD.GUEST);
            }
        }

        public void RegisterExternalAccount(string name, string userId, string accessToken)
        {
            // The display name is carried in the operation's FBName field. The result handler only
            // notifies its hook and does not populate unlock progress.
            LogoutAccount();

            RegisterExternalOperation op = new RegisterExternalOperation(this);
            op.UserId = userId;
            op.AccessToken = accessToken;
            op.FBName = name;
            op.Callback += RegisterExternalAccountResult;
            op.Request();
        }

        void RegisterExternalAccountResult(ServerResult result, System.Object obj)
        {
            BaseOperation baseOp = obj as BaseOperation;
            baseOp.Callback -= RegisterExternalAccountResult;

            if (OnRegisterExternalAccountCallback != null)
            {               
                OnRegisterExternalAccountCallback(result, null);
            }
        }

        public void ChangeNickname(String newNickname)
        {
            // Nickname, reset-password, email, verify-email and password handlers forward the
            // operation object itself as payload. The portrait, skin and avatar handlers forward
            // null.
            ChangeNicknameOperation op = new ChangeNicknameOperation(this);
            op.Nickname = newNickname;
            op.Callback += ChangeNicknameResult;
            op.Request();
        }

        void ChangeNicknameResult(ServerResult result, System.Object obj)
        {
            BaseOperation baseOp = obj as BaseOperation;
            baseOp.Callback -= ChangeNicknameResult;

            if (OnChangeNicknameCallback != null)
            {
                OnChangeNicknameCallback(result, obj);
            }
        }

        public void ResetPassword(string username)
        {
            ResetPasswordOperation op = new ResetPasswordOperation(this);
            op.Username = username;
            op.Callback += ResetPasswordResult;
            op.Request();
        }

        void ResetPasswordResult(ServerResult result, System.Object obj)
        {
            BaseOperation baseOp = obj as BaseOperation;
            baseOp.Callback -= ResetPasswordResult;

            if (OnResetPasswordCallback != null)
            {
                OnResetPasswordCallback(result, obj);
            }
        }

        public void ChangeEmail(String password, String newEmail)
        {
            ChangeEmailOperation op = new ChangeEmailOperation(this);
            // The current nickname from ProfileInfo is sent along with the new email and the
            // password given.
            op.Nickname = this.ProfileInfo.Nickname;
            op.Email = newEmail;
            op.Password = password;
            op.Callback += ChangeEmailResult;
            op.Request();
        }

        void ChangeEmailResult(ServerResult result, System.Object obj)
        {
            BaseOperation baseOp = obj as BaseOperation;
            baseOp.Callback -= ChangeEmailResult;

            if (OnChangeEmailCallback != null)
            {
                OnChangeEmailCallback(result, obj);
            }
        }

        public void VerifyEmail()
        {
            SendVerificationEmailOperation op = new SendVerificationEmailOperation(this);
            op.Callback += VerifyEmailResult;
            op.Request();
        }

        void VerifyEmailResult(ServerResult result, System.Object obj)
        {
            BaseOperation baseOp = obj as BaseOperation;
            baseOp.Callback -= VerifyEmailResult;

            if (OnVerifyEmailCallback != null)
            {
                OnVerifyEmailCallback(result, obj);
            }
        }

        public void ChangePassword(string oldPassword, string newPassword)
        {
            ChangePasswordOperation op = new ChangePasswordOperation(this);
            op.OldPassword = oldPassword;
            op.NewPassword = newPassword;
            op.Callback += ChangePasswordResult;
            op.Request();
        }

        void ChangePasswordResult(ServerResult result, System.Object obj)
        {
            BaseOperation baseOp = obj as BaseOperation;
            baseOp.Callback -= ChangePasswordResult;

            if (OnChangePasswordCallback != null)
            {
                OnChangePasswordCallback(result, obj);
            }
        }

        public void ChangePortrait(int portraitId)
        {
            // Portrait, skin and avatar changes pass null to their hooks. Listeners learn only
            // success or failure here; any refreshed profile would come through DataManager's
            // update relays.
            Logger.Debug("Server::ChangePortraitOperation: " + portraitId);
            ChangePortraitOperation op = new ChangePortraitOperation(this);
            op.PortraitId = portraitId;
            op.Callback += ChangePortraitResult;
            op.Request();
        }
        void ChangePortraitResult(ServerResult result, System.Object obj)
        {
            BaseOperation baseOp = obj as BaseOperation;
            baseOp.Callback -= ChangePortraitResult;

            if (OnChangePortraitCallback != null)
            {
                OnChangePortraitCallback(result, null);
            }
        }

        public void ChangeSkin(int heroId, int skinId)
        {
            Logger.Debug("Server::ChangeSkinOperation: " + skinId);
            ChangeSkinOperation op = new ChangeSkinOperation(this);
            op.HeroId = heroId;
            op.SkinId = skinId;
            op.Callback += ChangeSkinResult;
            op.Request();
        }
        void ChangeSkinResult(ServerResult result, System.Object obj)
        {
            BaseOperation baseOp = obj as BaseOperation;
            baseOp.Callback -= ChangeSkinResult;

            if (OnChangeSkinCallback != null)
            {
                OnChangeSkinCallback(result, null);
            }
        }

        public void ChangeAvatar(int avatarId)
        {
            Logger.Debug("Server::ChangeAvatarOperation: " + avatarId);
            ChangeAvatarOperation op = new ChangeAvatarOperation(this);
            op.AvatarId = avatarId;
            op.Callback += ChangeAvatarResult;
            op.Request();
        }
        void ChangeAvatarResult(ServerResult result, System.Object obj)
        {
            BaseOperation baseOp = obj as BaseOperation;
            baseOp.Callback -= ChangeAvatarResult;

            if (OnChangeAvatarCallback != null)
            {
                OnChangeAvatarCallback(result, null);
            }
        }

        public void GetDonationRewardList()
        {
            // All three donation requests use their own operation types. Only SendDonation carries
            // the amount, and both summary and send carry the donation id.
            GetDonationRewardListOperation op = new GetDonationRewardListOperation(this);
            op.Callback += GetDonationRewardsResult;
            op.Request();
        }

        public void GetDonationSummary(int id)
        {
            GetDonationSummaryOperation op = new GetDonationSummaryOperation(this);
            op.DonationId = id;
            op.Callback += GetDonationSummaryResult;
            op.Request();
        }

        public void SendDonation(int gems, int id)
        {
            SendDonationOperation op = new SendDonationOperation(this);
            op.Amount = gems;
            op.DonationId = id;
            op.Callback += SendDonationResult;
            op.Request();
        }

        void GetDonationSummaryResult(ServerResult result, System.Object obj)
        {
            // The hook fires only on success, with the operation's PayLoad. A failure is written
            // to the error log and OnGetDonationSummaryCallback is not invoked.
            if (result == ServerResult.Success)
            {
                BaseOperation baseOp = obj as BaseOperation;
                baseOp.Callback -= GetDonationSummaryResult;

                if (OnGetDonationSummaryCallback != null)
                {
                    OnGetDonationSummaryCallback(result, baseOp.PayLoad);
                }
            }
            else
            {
                Debug.LogError("Failed to send donation: " + result);
            }
        }

        void SendDonationResult(ServerResult result, System.Object obj)
        {
            // Cast to the concrete type because Amount and DonationId are read back for analytics
            // after the reply.
            SendDonationOperation op = obj as SendDonationOperation;
            op.Callback -= SendDonationResult;

            if (OnSendDonationCallback != null)
            {               
                OnSendDonationCallback(result, op.PayLoad);
            }

            // On success this logs two entries, both tagged with the donation id. For Amount 50,
            // id 3 and a GoldReward of 500 it records SpendRes(GEM, 50, DONATION, "3") and then
            // GainRes(GOLD, 500, DONATION, "3").
            if (result == ServerResult.Success) {
                AnalyticsManager.Instance.SpendRes (AnalyticsManager.AM_CURRENCY.GEM, op.Amount, AnalyticsManager.AM_ITEMTYPE.DONATION, op.DonationId.ToString ());
                SendDonationResponse resp= op.PayLoad as SendDonationResponse;
                AnalyticsManager.Instance.GainRes(AnalyticsManager.AM_CURRENCY.GOLD,resp.GoldReward, AnalyticsManager.AM_ITEMTYPE.DONATION, op.DonationId.ToString ());
            }
        }

        void GetDonationRewardsResult(ServerResult result, System.Object obj)
        {
            // Same shape as the summary handler: the hook hears only successes, and failures go to
            // the error log.
            if (result == ServerResult.Success)
            {
                BaseOperation baseOp = obj as BaseOperation;
                baseOp.Callback -= GetDonationRewardsResult;

                if (OnGetDonationRewardListCallback != null)
                {
                    OnGetDonationRewardListCallback(result, baseOp.PayLoad);
                }
            }
            else
            {
                Debug.LogError("Failed to get donation rewards: " + result);
            }
        }

		public void GetLatestPrice_Hero()
		{
			Logger.Debug("Server::GetLatestPrice_Hero: ");
			GetLatestPriceHeroOperation op = new GetLatestPriceHeroOperation(this);
			op.Callback += GetLatestPrice_HeroResult;
			op.Request();
		}

		void GetLatestPrice_HeroResult(ServerResult result, System.Object obj)
		{
			BaseOperation baseOp = obj as BaseOperation;
			baseOp.Callback -= GetLatestPrice_HeroResult;
			
			if (OnGetLatestPrice_HeroCallback != null)
			{
				OnGetLatestPrice_HeroCallback(result, baseOp.PayLoad);
			}
		}

        public void GetLatestPrice_Portrait(ItemType itemType)
        {
            // Any other item type returns before a request is built, so no hook fires for it.
            // GetLatestPrice_Item accepts any type and reports on its own hook.
            if (itemType != ItemType.Portrait)
                return;

            Logger.Debug("Server::GetLatestPrice_Portrait: ");
            GetLatestPriceItemOperation op = new GetLatestPriceItemOperation(this);
            op.itemType = itemType;
            op.Callback += GetLatestPrice_PortraitResult;
            op.Request();
        }

        /// <summary>
        /// Shares GetLatestPriceItemOperation with the portrait variant. The two differ only in the
        /// guard above and in which hook receives the PayLoad.
        /// </summary>
        public void GetLatestPrice_Item(ItemType itemType)
        {
            Logger.Debug("Server::GetLatestPrice_Item: ");
            GetLatestPriceItemOperation op = new GetLatestPriceItemOperation(this);
            op.itemType = itemType;
            op.Callback += GetLatestPrice_ItemResult;
            op.Request();
        }

        void GetLatestPrice_PortraitResult(ServerResult result, System.Object obj)
        {
            BaseOperation baseOp = obj as BaseOperation;
            baseOp.Callback -= GetLatestPrice_PortraitResult;

            if (OnGetLatestPrice_PortraitCallback != null)
            {
                OnGetLatestPrice_PortraitCallback(result, baseOp.PayLoad);
            }
        }

        void GetLatestPrice_ItemResult(ServerResult result, System.Object obj)
        {
            BaseOperation baseOp = obj as BaseOperation;
            baseOp.Callback -= GetLatestPrice_ItemResult;

            if (OnGetLatestPrice_ItemCallback != null)
            {
                OnGetLatestPrice_ItemCallback(result, baseOp.PayLoad);
            }
        }

        public void BuyPortrait(int portraitId)
        {
            BuyPortraitOperation op = new BuyPortraitOperation(this);
            op.Callback += BuyPortraitResult;
            op.PortraitId = portraitId;
            op.Request();
        }

        void BuyPortraitResult(ServerResult result, System.Object obj)
        {
            Logger.DebugFormat("BuyPortraitResult: {0}", result);
            BuyPortraitOperation op = obj as BuyPortraitOperation;
            op.Callback -= BuyPortraitResult;

            // The price is read back from the portrait repository for analytics: the first row's
            // "gold" column, converted to int. A row stored with gold 250 logs SpendRes(GOLD, 250,
            // PORTRAIT, id). No row or no column means no analytics entry, while the hook below is
            // still called with the result.
            if (result == ServerResult.Success) {
                List<DATASET> datasetList=RepoManager.GetRepoData(RepoManager.Instance.PortraitRepoID,op.PortraitId);
                if (datasetList!=null && datasetList.Count>0) {
                    if (datasetList[0].ContainsKey("gold")) {
                        int cost=Convert.ToInt32(datasetList[0]["gold"]);
                        AnalyticsManager.Instance.SpendRes (AnalyticsManager.AM_CURRENCY.GOLD, cost, AnalyticsManager.AM_ITEMTYPE.PORTRAIT, op.PortraitId.ToString ());
                    }   
                }
            }
            

            if (OnBuyPortraitCallback != null)
            {
                OnBuyPortraitCallback(result, null);
            }
        }

        public void BuyHero(int heroId)
        {
            BuyHeroOperation op = new BuyHeroOperation(this);
            op.Callback += BuyHeroResult;
            op.HeroId = heroId;
            op.Request();
        }

        void BuyHeroResult(ServerResult result, System.Object obj)
        {
            Logger.DebugFormat("BuyHeroResult: {0}", result);
            BuyHeroOperation op = obj as BuyHeroOperation;
            op.Callback -= BuyHeroResult;

            // For heroes, the "crystal" column of the hero repository is logged as a GEM spend. It
            // is only logged when the repository returns at least one row containing that column.
            if (result == ServerResult.Success) {
                List<DATASET> datasetList=RepoManager.GetRepoData(RepoManager.Instance.HeroRepoID,op.HeroId);
                if (datasetList!=null && datasetList.Count>0) {
                    if (datasetList[0].ContainsKey("crystal")) {
                        int cost=Convert.ToInt32(datasetList[0]["crystal"]);
                        AnalyticsManager.Instance.SpendRes (AnalyticsManager.AM_CURRENCY.GEM, cost, AnalyticsManager.AM_ITEMTYPE.HERO, op.HeroId.ToString ());
                    }   
                }                          
            }

            if (OnBuyHeroCallback != null)
            {
                OnBuyHeroCallback(result, null);
            }
        }

        public void BuySkin(int skinId)
        {
            BuyHeroSkinOperation op = new BuyHeroSkinOperation(this);
            op.HeroSkinId = skinId;
            op.Callback += BuySkinResult;
            op.Request();
        }

        void BuySkinResult(ServerResult result, System.Object obj)
        {
            Logger.DebugFormat("BuySkinResult: {0}", result);
            BuyHeroSkinOperation op = obj as BuyHeroSkinOperation;
            op.Callback -= BuySkinResult;

            // Skins are priced from the skin repository's "gold" column, looked up by HeroSkinId,
            // in the same way as portraits.
            if (result == ServerResult.Success) {
                List<DATASET> datasetList=RepoManager.GetRepoData(RepoManager.Instance.SkinRepoID,op.HeroSkinId);
                if (datasetList!=null && datasetList.Count>0) {
                    if (datasetList[0].ContainsKey("gold")) {
                        int cost=Convert.ToInt32(datasetList[0]["gold"]);
                        AnalyticsManager.Instance.SpendRes (AnalyticsManager.AM_CURRENCY.GOLD, cost, AnalyticsManager.AM_ITEMTYPE.SKIN, op.HeroSkinId.ToString ());
                    }   
                }
            }


            if (OnBuySkinCallback != null)
            {
                OnBuySkinCallback(result, null);
            }
        }

        public void BuyIAP(int iapId)
        {
            // Started by method name with a single int argument. This is the Unity overload that
            // also allows stopping the coroutine by name.
            StartCoroutine("_buyIAP", iapId);
        }




        private IEnumerator _buyIAP(int iapId)
        {
            // The operation is built and RecentIAPOrderId reset immediately. The loop then yields
            // one frame at a time until IAPOperation.UnibillReady is true, so the request is sent
            // only after that.
            IAPOperation op = new IAPOperation(this);
            RecentIAPOrderId = 0;

            while (!IAPOperation.UnibillReady)
            {
                yield return null;
            }

            if (IAPOperation.UnibillInitialized && !IAPOperation.UnibillReady)
            {
                if (OnBuyIAPCallback != null)
                {
                    OnBuyIAPCallback(ServerResult.Failed, null);
                }
                yield break;
            }

            // ProductId defaults to string.Empty. It is replaced from GameDataRepo only when
            // ValidIAP accepts the id, and the request is sent either way.
            op.Callback += BuyIAPResult;
            op.ProductId = string.Empty;
            op.iapId = iapId;
            if (GameDataRepo.ValidIAP(iapId))
            {
                op.ProductId = GameDataRepo.GetProductIdByIapId(iapId);
            }
            op.Request();
        }


        void BuyIAPResult(ServerResult result, System.Object obj)
        {
            Logger.DebugFormat("BuyIAPResult: {0}", result);
            
            IAPOperation op = obj as IAPOperation;
            op.Callback -= BuyIAPResult;

            // Analytics run only on success and for ids ValidIAP accepts. The IAPShopInfo entry
            // decides what is logged: Gem0 and Gem1 log their Gem amount. Gem2 logs gem and gold
            // separately, each only when above 0, so a Gem2 pack with Gem 0 and Gold 1000 logs
            // only the gold. Other types log no resource gain. Every valid id also records
            // InAppPurchase with its price.
            if (result == ServerResult.Success)
            {
                if (GameDataRepo.ValidIAP(op.iapId)) {
                    IAPShopInfo info=GameDataRepo.Repo_IAPShopInfo[op.iapId];
                    switch(info.IAPType) {
                        case IAPType.Gem0:
                        case IAPType.Gem1:
                            AnalyticsManager.Instance.GainRes (AnalyticsManager.AM_CURRENCY.GEM, info.Gem, AnalyticsManager.AM_ITEMTYPE.IAP, info.IAPType);
                            break;
                        case IAPType.Gem2:
                            if (info.Gem>0)
                                AnalyticsManager.Instance.GainRes (AnalyticsManager.AM_CURRENCY.GEM, info.Gem, AnalyticsManager.AM_ITEMTYPE.IAP, info.IAPType);
                            if (info.Gold>0)
                                AnalyticsManager.Instance.GainRes (AnalyticsManager.AM_CURRENCY.GOLD, info.Gold, AnalyticsManager.AM_ITEMTYPE.IAP, info.IAPType);                            
                            break;
                    }
                    AnalyticsManager.Instance.InAppPurchase(info.Price, info.IAPType);
                }
            }

            if (OnBuyIAPCallback != null)
            {
                // OnBuyIAPCallback receives the operation's PayLoad, on success and failure alike.
                OnBuyIAPCallback(result, op.PayLoad);
            }
        }

        public void IAPPaypalVerify()
        {
            // The buyer id comes from UserInfo.UId, not the UId property, and the order id from
            // RecentIAPOrderId.
            IAPPayPalVerifyOperation iapPallPalVerifyOperation = new IAPPayPalVerifyOperation(this);
            iapPallPalVerifyOperation.BuyerId = UserInfo.UId;
            iapPallPalVerifyOperation.OrderId = RecentIAPOrderId;
            iapPallPalVerifyOperation.Callback += IAPPaypalVerifyResult;
            iapPallPalVerifyOperation.Request();
        }

        void IAPPaypalVerifyResult(ServerResult result, System.Object obj)
        {
            Logger.DebugFormat("IAPPaypalVerifyResult: {0}", result);
            BaseOperation op = obj as BaseOperation;
            op.Callback -= IAPPaypalVerifyResult;

            // Shares OnBuyIAPCallback with BuyIAPResult but passes null as payload, so a listener
            // that reads the payload must allow for null on this path.
            if (OnBuyIAPCallback != null)
            {
                OnBuyIAPCallback(result, null);
            }
        }

        public void AddToWishlist(ItemType itemType, int itemId)
        {
            // Add and remove use the same UpdateWishlistOperation and differ only in IsAdd and in
            // which handler and hook they report to.
            UpdateWishlistOperation op = new UpdateWishlistOperation(this);
            op.IsAdd = true;
            op.ItemId = itemId;
            op.ItemType = itemType;
            op.Callback += AddToWishlistResult;
            op.Request();
        }

        void AddToWishlistResult(ServerResult result, System.Object obj)
        {
            BaseOperation op = obj as BaseOperation;
            op.Callback -= AddToWishlistResult;

            if (OnAddToWishlistCallback != null)
            {
                OnAddToWishlistCallback(result, null);
            }
        }

        public void RemoveFromWishlist(ItemType itemType, int itemId)
        {
            UpdateWishlistOperation op = new UpdateWishlistOperation(this);
            op.IsAdd = false;
            op.ItemId = itemId;
            op.ItemType = itemType;
            op.Callback += RemoveFromWishlistResult;
            op.Request();
        }

        void RemoveFromWishlistResult(ServerResult result, System.Object obj)
        {
            BaseOperation op = obj as BaseOperation;
            op.Callback -= RemoveFromWishlistResult;

            if (OnRemoveFromWishlistCallback != null)
            {
                OnRemoveFromWishlistCallback(result, null);
            }
        }

        public void OverwriteDeck(String deckName, Deck deck)
        {
            // The deck is sent whole and stored under deckName. Both deck handlers pass null to
            // their hooks.
            Logger.Debug("Server::OverwriteDeckOperation: " + deckName);
            OverwriteDeckOperation op = new OverwriteDeckOperation(this);
            op.Callback += OverwriteDeckResult;
            op.DeckName = deckName;
            op.Deck = deck;
            op.Request();
        }
        void OverwriteDeckResult(ServerResult result, System.Object obj)
        {
            BaseOperation op = obj as BaseOperation;
            op.Callback -= OverwriteDeckResult;

            if (OnOverwriteDeckCallback != null)
            {
                OnOverwriteDeckCallback(result, null);
            }
        }

        public void RemoveDeck(String deckName)
        {
            Logger.Debug("Server::RemoveDeckOperation: " + deckName);
            RemoveDeckOperation op = new RemoveDeckOperation(this);
            op.Callback += RemoveDeckResult;
            op.DeckName = deckName;
            op.Request();
        }

        void RemoveDeckResult(ServerResult result, System.Object obj)
        {
            BaseOperation op = obj as BaseOperation;
            op.Callback -= RemoveDeckResult;

            if (OnRemoveDeckCallback != null)
            {
                OnRemoveDeckCallback(result, null);
            }
        }

        public void UnlockHero(int heroId, bool isForce)
        {
            // isForce travels on the operation, so the result handler knows whether to log a
            // buy-now cost.
            UnlockHeroOperation op = new UnlockHeroOperation(this);
            op.Callback += UnlockHeroResult;
            op.HeroId = heroId;
            op.isForce = isForce;
            op.Request();
        }

        void UnlockHeroResult(ServerResult result, System.Object obj)
        {
            UnlockHeroOperation op = obj as UnlockHeroOperation;
            op.Callback -= UnlockHeroResult;

            // On success the hero is removed from both faction maps, so later UpdateUnlockProgress
            // calls stop reporting it as newly eligible.
            if (result == ServerResult.Success) {
                if (HeavenHeroesUnlockedInfo.ContainsKey(op.HeroId))
                    HeavenHeroesUnlockedInfo.Remove(op.HeroId);
                
                if (HellHeroesUnlockedInfo.ContainsKey(op.HeroId))
                    HellHeroesUnlockedInfo.Remove(op.HeroId);

                // A forced unlock logs the hero repository's "buynow_crystal" column as a GEM
                // spend. It is skipped when the row or the column is missing.
                if (op.isForce) {
                    List<DATASET> datasetList=RepoManager.GetRepoData(RepoManager.Instance.HeroRepoID,op.HeroId);
                    if (datasetList!=null && datasetList.Count>0) {
                        if (datasetList[0].ContainsKey("buynow_crystal")) {
                            int cost=Convert.ToInt32(datasetList[0]["buynow_crystal"]);
                            AnalyticsManager.Instance.SpendRes (AnalyticsManager.AM_CURRENCY.GEM, cost, AnalyticsManager.AM_ITEMTYPE.HERO, op.HeroId.ToString ());
                        }   
                    }                
                }
            }

            if (OnUnlockHeroCallback != null)
            {
                OnUnlockHeroCallback(result, null);
            }
        }

        /// <summary>
        /// Re-checks only heroes already tracked by PopulateUnlockProgress, passing each stored
        /// progress record as the ref argument. It does not add heroes that were never tracked and
        /// does not drop ones that now fail. Every tracked hero whose conditions hold is reported
        /// on each call, until UnlockHeroResult or a new populate removes it.
        /// </summary>
        public void UpdateUnlockProgress()
        {
            List<int> heroesUnlocked = new List<int>();

            Logger.Debug("UpdateUnlockProgress");
            int heroId = 0;

            List<Dictionary<int, HeroInfo.HeroUnlockConditions>> HeroesUnlockedInfoList = new List<Dictionary<int, HeroInfo.HeroUnlockConditions>>();
            // Both faction maps are walked in the same loop so a single notification covers heroes
            // from either side.
            HeroesUnlockedInfoList.Add(HeavenHeroesUnlockedInfo);
            HeroesUnlockedInfoList.Add(HellHeroesUnlockedInfo);

            for (int i = 0; i < HeroesUnlockedInfoList.Count; i++ )
            {
                foreach (KeyValuePair<int, HeroInfo.HeroUnlockConditions> kvPair in HeroesUnlockedInfoList[i])
                {
                    heroId = kvPair.Key;
                    HeroInfo.HeroUnlockConditions ret = kvPair.Value;
                    // Keys entered these maps only after a ContainsKey check on
                    // Repo_HeroUnlockConditions in PopulateUnlockProgress, so this lookup finds
                    // them while that repository is unchanged.
                    HeroInfo.HeroUnlockConditions requiredList = GameDataRepo.Repo_HeroUnlockConditions[heroId];
                    // && short-circuits: the hero-requirement check, and whatever it writes into
                    // ret, runs only when the player-level check passes.
                    bool isMatching = HeroInfo.HeroUnlockConditions.HasFulfill_ReqPlayerLevelInfo(requiredList, ref ret, HistoryRecord, GameInfo)
                        && HeroInfo.HeroUnlockConditions.HasFulfill_ReqHeroInfo(requiredList, ref ret, GameInfo);
                    if (isMatching)
                    {
                        Logger.Debug("- Unlock heroId " + heroId);
                        heroesUnlocked.Add(heroId);
                    }
                }
            }

            // The hook fires once per call with the full list of eligible ids, and not at all when
            // the list is empty.
            if (heroesUnlocked.Count > 0 && OnIncomingUnlockHeroesCallback != null)
            {
                OnIncomingUnlockHeroesCallback(ServerResult.Success, heroesUnlocked);
            }
        }

        /// <summary>
        /// Rebuilds tracking from scratch. The maps are cleared, and each hero in Repo_HeroStats
        /// that is not yet owned and has unlock conditions gets a fresh progress record. Eligible
        /// heroes are both tracked and reported in one call.
        /// </summary>
        public void PopulateUnlockProgress()
        {
            List<int> heroesUnlocked = new List<int>();

            Logger.Debug("- Populating UnlockProgress...");
            string heroId = string.Empty;
            ClearUnlockProgress();

            foreach (KeyValuePair<int, HeroInfo.HeroStats> kvPair in GameDataRepo.Repo_HeroStats)
            {
                // The purchased dictionaries are keyed by strings and the unlocked collections by
                // ints. Hero 7 is therefore looked up as "7" in HeavenHeroesPurchased and
                // HellHeroesPurchased, but as 7 in the unlocked lists.
                heroId = kvPair.Key.ToString();

                // Skip purchased heroes - we can check purchased heroes on the lobby side.
                if (GameInfo.HeavenHeroesPurchased.ContainsKey(heroId) || 
                    GameInfo.HellHeroesPurchased.ContainsKey(heroId) ||
                    GameInfo.HeavenHeroesUnlocked.Contains(kvPair.Key) || 
                    GameInfo.HellHeroesUnlocked.Contains(kvPair.Key))
                    continue;

                // Heroes without an entry in the unlock condition repository are neither tracked
                // nor reported.
                if (!GameDataRepo.Repo_HeroUnlockConditions.ContainsKey(kvPair.Key))
                    continue;

                // Each hero gets a new progress record. The two checks fill it through the ref
                // parameter before it is stored.
                HeroInfo.HeroUnlockConditions ret = new HeroInfo.HeroUnlockConditions();
                HeroInfo.HeroUnlockConditions requiredList = GameDataRepo.Repo_HeroUnlockConditions[kvPair.Key];
                bool isMatching = HeroInfo.HeroUnlockConditions.HasFulfill_ReqPlayerLevelInfo(requiredList, ref ret, HistoryRecord, GameInfo)
                    && HeroInfo.HeroUnlockConditions.HasFulfill_ReqHeroInfo(requiredList, ref ret, GameInfo);

                // An eligible hero is still added to its faction map below, so
                // UpdateUnlockProgress keeps reporting it until it is unlocked.
                if (isMatching)
                {
                    Logger.Debug("- Unlock heroId " + kvPair.Key);
                    heroesUnlocked.Add(kvPair.Key);
                }

                // A hero whose faction is neither Heaven nor Hell can still be reported above, but
                // it is not tracked, so UpdateUnlockProgress never re-checks it.
                if (kvPair.Value.Faction == Faction.Heaven)
                    HeavenHeroesUnlockedInfo.Add(kvPair.Key, ret);
                else if (kvPair.Value.Faction == Faction.Hell)
                    HellHeroesUnlockedInfo.Add(kvPair.Key, ret);
            }

            if (heroesUnlocked.Count > 0 && OnIncomingUnlockHeroesCallback != null)
            {
                OnIncomingUnlockHeroesCallback(ServerResult.Success, heroesUnlocked);
            }
		}

        /// <summary>
        /// Creates the maps on first use and empties them otherwise. LogoutAccount and
        /// PopulateUnlockProgress both rely on this, so the maps exist after Start.
        /// </summary>
        public void ClearUnlockProgress()
        {
			if (HeavenHeroesUnlockedInfo == null)
			{
				HeavenHeroesUnlockedInfo = new Dictionary<int, HeroInfo.HeroUnlockConditions>();
			}
			HeavenHeroesUnlockedInfo.Clear();
						
			if (HellHeroesUnlockedInfo == null)
			{
				HellHeroesUnlockedInfo = new Dictionary<int, HeroInfo.HeroUnlockConditions>();
			}
			HellHeroesUnlockedInfo.Clear();
        }

        public Dictionary<int, HeroInfo.HeroUnlockConditions> HeavenHeroesUnlockedInfo { get; set; }
        public Dictionary<int, HeroInfo.HeroUnlockConditions> HellHeroesUnlockedInfo { get; set; }

		public void CompletePVELevel(Faction faction, int stageId, int starRating)
		{
			// Faction, stage and star rating go to the server, and the hook gets only the result.
			// Any updated progress would come through DataManager's update relays.
			SaveCompletedPVELevelOperation op = new SaveCompletedPVELevelOperation(this);
			op.Faction = faction;
			op.StageId = stageId;
			op.StarRating = starRating;
			op.Callback += CompletePVELevelResult;
			op.Request();
		}
		
		void CompletePVELevelResult(ServerResult result, System.Object obj)
		{
			BaseOperation baseOp = obj as BaseOperation;
			baseOp.Callback -= CompletePVELevelResult;
			
			if (OnCompletePVELevelCallback != null)
			{               
				OnCompletePVELevelCallback(result, null);
			}
		}

        public void CompleteTutorialLevel(int tutorLevel)
        {
			CompleteTutorialOperation op = new CompleteTutorialOperation(this);
            op.TutorialLevel= tutorLevel;
			op.Callback += CompleteTutorialLevelResult;
			op.Request();
        }

        void CompleteTutorialLevelResult(ServerResult result, System.Object obj)
        {
            BaseOperation baseOp = obj as BaseOperation;
            baseOp.Callback -= CompleteTutorialLevelResult;

            if (OnCompleteTutorialLevelCallback != null)
            {
                OnCompleteTutorialLevelCallback(result, null);
            }
        }

        public bool IsLogin
        {
            get
            {
                // Logged out is exactly the value LogoutAccount stores, so any other token,
                // including one set by a login operation, counts as logged in.
                return Token != string.Empty;
            }
        }

        public bool HasGTokenAccount
        {

            get
            {

                // Requires both keys to exist and both values to be non-empty. HasActualAccount
                // and HasGuestAccount check only that the keys exist.
                return (
                    Preferences.HasKey("GTokenUsername")
                    && !string.IsNullOrEmpty(Preferences.Get("GTokenUsername"))
                    && Preferences.HasKey("GTokenPassword")
                    && !string.IsNullOrEmpty(Preferences.Get("GTokenPassword"))
                );
            }
        }

        public void GetGTokenAccountInfo(out string username, out string password)
        {
            // Reads without checking. Callers should test HasGTokenAccount first.
            username = Preferences.Get("GTokenUsername");
            password = Preferences.Get("GTokenPassword");
        }

        public void SetGTokenAccountInfo(string username, string password)
        {
            Preferences.Set("GTokenUsername", username);
            Preferences.Set("GTokenPassword", password);
        }

        public void ClearGTokenAccountInfo()
        {
            Preferences.Delete("GTokenUsername");
            Preferences.Delete("GTokenPassword");
        }

        public bool HasActualAccount
        {
            get
            {
                // Key presence alone counts, so an account saved with empty strings still reports
                // true here.
                return (
                    Preferences.HasKey("ActualUsername")
                    && Preferences.HasKey("ActualPassword")
                );
            }
        }

        public void GetActualAccountInfo(out string username, out string password)
        {
            username = Preferences.Get("ActualUsername");
            password = Preferences.Get("ActualPassword");
        }

        public void SetActualAccountInfo(string username, string password)
        {
            Preferences.Set("ActualUsername", username);
            Preferences.Set("ActualPassword", password);
        }

        public void ClearActualAccountInfo()
        {
            Preferences.Delete("ActualUsername");
            Preferences.Delete("ActualPassword");
        }

        public bool HasGuestAccount
        {
            get
            {
                return (
                    Preferences.HasKey("GuestUserId")
                    && Preferences.HasKey("GuestPassword")
                );
            }
        }

        public bool IsGuestAccountLogin
        {
            get
            {
                // True only when guest credentials are stored, a session token is present and the
                // current account type is Guest. Stored guest credentials alone do not make a
                // guest login.
                return HasGuestAccount && IsLogin && AccountType == UserType.AccountType.Guest;
            }
        }

        public void GetGuestAccountInfo(out long userId, out string password)
        {
            // long.Parse throws unless the stored id is a valid integer, so HasGuestAccount should
            // be checked first. SetGuestAccountInfo writes the id with ToString, which parses
            // back.
            userId = long.Parse(Preferences.Get("GuestUserId"));
            password = Preferences.Get("GuestPassword");
        }

        public void SetGuestAccountInfo(long userId, string password)
        {
            Preferences.Set("GuestUserId", userId.ToString());
            Preferences.Set("GuestPassword", password);
            Logger.Debug(userId);
        }

        public void ClearGuestAccountInfo()
        {
            Preferences.Delete("GuestUserId");
            Preferences.Delete("GuestPassword");
        }

        public bool HasFacebookAccount
        {
            get
            {
                // Only the key's presence matters. SetFacebookInfo writes a placeholder value and
                // nothing reads it back.
                return Preferences.HasKey("FacebookLogin");
            }
        }

        public void SetFacebookInfo()
        {
            Preferences.Set("FacebookLogin", string.Empty);
        }

        public void ClearFacebookAcc()
        {
            Preferences.Delete("FacebookLogin");
        }


        /// <summary>
        /// Created in the constructor. AccountType and IAPPaypalVerify read it without a null
        /// check.
        /// </summary>
        public UserInfo UserInfo { get; set; }
        /// <summary>
        /// The team methods below send TeamID 0, and MemberID 0 in TeamLeave, when this is null.
        /// </summary>
        public TeamMemberInfo TeamMemberInfo { get; set; }
        /// <summary>
        /// Filled by GetTeamInfoResult when the fetched team is the user's own, and by
        /// BeforeDisbandGetTeamInfoResult. Set to null after a successful leave or disband.
        /// TeamDisbandResult reads its member list to notify everyone else.
        /// </summary>
        public TeamInfo MyTeamInfoCached { get; set; }

        public void LogoutAccount()
        {
            // An outstanding friend PvP invite is cancelled first, before ChatClient.Logout
            // further down, while ChatServerOnline can still be true and the cancel message can be
            // sent.
            if (this._tempFriendPvpOpponentId != 0)
            {
                FriendPvpCancel(this._tempFriendPvpOpponentId);
            }

            Token = string.Empty;
            UId = 0;
            // The FB SDK session is ended only when the SDK is initialised and logged in, so
            // calling this before FB.Init is harmless.
            if (FB.IsInitialized && FB.IsLoggedIn)
            {
                FB.Logout();
            }

            DataManager.Clear();

            PhotonClient.Disconnect();
            ChatClient.Logout();


            // Each Clear method assigns new empty collections instead of emptying the old ones, so
            // code still holding a previous dictionary or list keeps its old contents.
            ClearFriendList();
			ClearFriendRequests();
			ClearFriendPvpRequests();
			ClearTeamEventMessages();

            ClearUnlockProgress();
            ClearMessageLog();
        }

        /// <summary>
        /// Friends and pending adds are reset together, because FriendList entries can come from
        /// PendingAdd.
        /// </summary>
        public void ClearFriendList()
        {
            FriendList = new Dictionary<long, ProfileInfo>();
            PendingAdd = new Dictionary<long, ProfileInfo>();
        }

		public void ClearFriendRequests()
		{
			FriendRequest = new List<string>();
		}

		public void ClearFriendPvpRequests()
		{
			FriendPvpRequest = new Dictionary<long, FriendPvpRequest>();
		}

        public void ClearTeamEventMessages()
        {
            TeamEventMessages = new List<string>();
        }

        public void ClearMessageLog()
        {
            ChatLog = new Dictionary<string, ChatInfo>();
            RoomLog = new Dictionary<string, ChatInfo>();
        }

		public void AttemptToFlushFriendReq()
		{            
			// Replays one item per call. A waiting friend request takes priority over team
			// messages. Neither list shrinks here: the request stays until FriendReqAccept or
			// FriendReqReject, and the team message stays until ClearTeamEventMessages. With
			// FriendRequest ["42"] and one team message, only request 42 is queued, and the team
			// message waits until FriendRequest is empty.
			if (FriendRequest.Count > 0)
			{
				// The stored strings come from ids that OnIncomingFriendRequest had already parsed
				// as long, so this parse succeeds for them.
				long reqId = long.Parse(FriendRequest[0]);
				DoQueueCallback(OnIncomingFriendRequestCallback, ServerResult.Success, reqId);
			}
            else if (this.TeamEventMessages.Count > 0)
            {
                ProcessIncomingTeamMessage(TeamEventMessages[0]);
            }
		}

        public void FlushDelayedFriendAdd()
        {
            // Each id is sent again with delayAddFriend false, so the loop does not add it back to
            // the list it is walking. The list is cleared afterwards even when chat was offline
            // and AddFriend only reported ChatLobbyOffline.
            for (int i = 0; i < DelayedFriendAdd.Count; i++)
            {
                AddFriend(DelayedFriendAdd[i],false);
            }
            DelayedFriendAdd.Clear();
        }

        public void SearchUser(string keyword)
        {
            // Forwards the operation's PayLoad, presumably the search matches, to
            // OnSearchUserCallback.
            SearchUserOperation op = new SearchUserOperation(this);
            op.Keyword = keyword;
            op.Callback += SearchUserResult;
            op.Request();
        }

        void SearchUserResult(ServerResult result, System.Object obj)
        {
            Logger.Debug("Server::SearchUserResult: " + result);
            BaseOperation op = obj as BaseOperation;
            op.Callback -= SearchUserResult;

            if (OnSearchUserCallback != null)
            {
                OnSearchUserCallback(result, op.PayLoad);
            }
        }

		public void GetFbFriendsOperation(string[] FbIds,bool autoAdd) {
            Debug.LogWarning("Server::GetFbFriendsOperation");
			// autoAdd rides on the operation to GetFbFriendsResult, which uses it to choose
			// between adding the found users and returning them.
			GetUIdByFbIdOperation op = new GetUIdByFbIdOperation(this);
			op.Callback += GetFbFriendsResult;
			op.autoAdd=autoAdd;
			op.FbId = FbIds;
			op.Request();		
		}

        void GetFbFriendsResult(ServerResult result, System.Object obj)
        {
			GetUIdByFbIdOperation op = obj as GetUIdByFbIdOperation;
			op.Callback -= GetFbFriendsResult;

			// On success the PayLoad is a Dictionary<string, long> from each given id to a user
			// id. With autoAdd, every returned user not yet in FriendList gets an AddFriend, which
			// also marks them in PendingAdd, and the hook hears Success with no payload. With chat
			// offline nothing is added and the hook hears ChatLobbyOffline. Without autoAdd the
			// map itself goes to the hook.
			if (result == ServerResult.Success) {
				if (obj!=null){
					Dictionary<string, long> FbList=(Dictionary<string, long>)op.PayLoad;
					if (op.autoAdd) {
						if (ChatServerOnline) {
                            foreach (KeyValuePair<string, long> item in FbList) {
                                if (!FriendList.ContainsKey(item.Value))
                                    AddFriend(item.Value,false);
                            }
                            if (OnGetFbFriendsCallback != null)
                            {
                                OnGetFbFriendsCallback(ServerResult.Success, null);
                            }
                        } else {
                            if (OnGetFbFriendsCallback != null)
                            {
                                OnGetFbFriendsCallback(ServerResult.ChatLobbyOffline, null);
                            }
                        }
					} else {
						if (OnGetFbFriendsCallback != null)
						{
							OnGetFbFriendsCallback(result, FbList);
						}
					}
				}
				
			} else {
				if (OnGetFbFriendsCallback != null)
				{
					OnGetFbFriendsCallback(result, null);
				}
			}
        }

        public void GetPlayerProfile(long userId)
        {
            Logger.Debug("Server::GetPlayerProfile: " + userId);
            // The profile, player info, history and game info lookups by user id share one shape:
            // the operation's PayLoad goes straight to the matching hook. None of them touch this
            // manager's own records.
            GetProfileInfoByUIdOperation op = new GetProfileInfoByUIdOperation(this);
            op.Callback += GetPlayerProfileResult;
            op.UId = userId;
            op.Request();
        }

        void GetPlayerProfileResult(ServerResult result, System.Object obj)
        {
            Logger.Debug("Server::GetPlayerProfileResult: ");
            BaseOperation op = obj as BaseOperation;
            op.Callback -= GetPlayerProfileResult;

            if (OnGetPlayerProfileCallback != null)
            {
                OnGetPlayerProfileCallback(result, op.PayLoad);
            }
        }

        public void GetPlayerInfo(long userId)
        {
            Logger.Debug("Server::GetUserInfo: " + userId);
            GetPlayerInfoByUIdOperation op = new GetPlayerInfoByUIdOperation(this);
            op.UId = userId;
            op.Callback += GetPlayerInfoResult;
            op.Request();
        }

        void GetPlayerInfoResult(ServerResult result, System.Object obj)
        {
            Logger.Debug("Server::GetPlayerInfoResult: ");
            BaseOperation op = obj as BaseOperation;
            op.Callback -= GetPlayerInfoResult;

            if (OnGetPlayerInfoCallback != null)
            {
                OnGetPlayerInfoCallback(result, op.PayLoad);
            }
        }

        public void GetHistoryRecord(long userId)
        {
            GetHistoryRecordByUIdOperation op = new GetHistoryRecordByUIdOperation(this);
            op.UId = userId;
            op.Callback += GetHistoryRecordResult;
            op.Request();
        }

        void GetHistoryRecordResult(ServerResult result, System.Object obj)
        {
            BaseOperation op = obj as BaseOperation;
            op.Callback -= GetHistoryRecordResult;

            if (OnGetHistoryRecordCallback != null)
            {
                OnGetHistoryRecordCallback(result, op.PayLoad);
            }
        }

        public void GetGameInfo(long userId)
        {
            GetGameInfoByUIdOperation op = new GetGameInfoByUIdOperation(this);
            op.UId = userId;
            op.Callback += GetGameInfoResult;
            op.Request();
        }

        void GetGameInfoResult(ServerResult result, System.Object obj)
        {
            BaseOperation op = obj as BaseOperation;
            op.Callback -= GetGameInfoResult;

            if (OnGetGameInfoCallback != null)
            {
                OnGetGameInfoCallback(result, op.PayLoad);
            }
        }

        public void GetPvpRooms()
        {
            GetPVPRoomsOperation op = new GetPVPRoomsOperation(this);
            op.Callback += GetPvpRoomsResult;
            op.Request();
        }

        void GetPvpRoomsResult(ServerResult result, System.Object obj)
        {
            BaseOperation op = obj as BaseOperation;
            op.Callback -= GetPvpRoomsResult;

            if (OnGetPvpRoomsCallback != null)
            {
                OnGetPvpRoomsCallback(result, op.PayLoad);
            }
        }

        public void GetChatRooms()
        {
            // The room list arrives later through ChatClient's OnGetChatRoomsCallback, relayed by
            // GetChatRoomsResult. Only the offline case is answered here.
            if (ChatServerOnline)
            {
                ChatClient.GetChatrooms();
            }
            else
            {
                if (OnGetChatRoomsCallback != null)
                {
                    OnGetChatRoomsCallback(ServerResult.ChatLobbyOffline, null);
                }
            }
        }

        void GetChatRoomsResult(ServerResult result, System.Object obj)
        {
            if (OnGetChatRoomsCallback != null)
            {
                OnGetChatRoomsCallback(result, obj);
            }
        }

        public void GiftItem(long userId, ItemType itemType, int ItemId)
        {
            // Gift and receive-gift handlers pass the operation object itself to their hooks, not
            // its PayLoad.
            GiftItemOperation op = new GiftItemOperation(this);
            op.Callback += GiftItemResult;
            op.RecieverUId = userId;
            op.ItemType = itemType;
            op.ItemId = ItemId;
            op.Request();
        }

        void GiftItemResult(ServerResult result, System.Object obj)
        {
            Logger.DebugFormat("GiftItemResult: {0}", result);
            BaseOperation op = obj as BaseOperation;
            op.Callback -= GiftItemResult;

            if (OnGiftItemCallback != null)
            {
                OnGiftItemCallback(result, obj);
            }
        }

        public void RecieveGift(int GiftPos)
        {
            RecieveGiftOperation op = new RecieveGiftOperation(this);
            op.Callback += RecieveGiftResult;
            // The gift is addressed by its position, passed as GiftPos.
            op.GiftPos = GiftPos;
            op.Request();

            
        }

        void RecieveGiftResult(ServerResult result, System.Object obj)
        {
            Logger.DebugFormat("RecieveGiftIResult: {0}", result);
            BaseOperation op = obj as BaseOperation;
            op.Callback -= RecieveGiftResult;

            if (OnRecieveGiftCallback != null)
            {
                OnRecieveGiftCallback(result, obj);
            }
        }

        public void SendChatMessage(long userId, string msg)
        {
            if (ChatServerOnline)
            {
                // The entry is logged locally before it is sent, under the recipient's id string,
                // with this user's UId as sender and the server clock's Now as timestamp.
                ChatLogEntry entry = new ChatLogEntry();
                entry.Sender = UId + "";
                entry.Message = msg;
                entry.TimeStamp = this.ServerTime.Now;
                if (!ChatLog.ContainsKey(userId + ""))
                    ChatLog[userId + ""] = new ChatInfo();
                ChatLog[userId + ""].ChatLog.Add(entry);
                // Keeps the newest MAX_CHATMSG entries. With five entries stored, adding a sixth
                // removes index 0.
                if (ChatLog[userId + ""].ChatLog.Count > MAX_CHATMSG)
                {
                    ChatLog[userId + ""].ChatLog.RemoveAt(0);
                }

                ChatClient.SendChatMessage(userId, entry);
                // Success is reported once the entry has been handed to ChatClient, not when
                // delivery is confirmed.
                if (OnSendChatMessageCallback != null)
                {
                    OnSendChatMessageCallback(ServerResult.Success, null);
                }
            }
            else
            {
                if (OnSendChatMessageCallback != null)
                {
                    OnSendChatMessageCallback(ServerResult.ChatLobbyOffline, null);
                }
            }
        }

        public void SendRoomMessage(string roomName, string msg)
        {
            if (ChatServerOnline)
            {
                // Room messages are not written to RoomLog here. RoomLog is filled only by
                // OnIncomingRoomMessage.
                ChatClient.SendRoomMessage(roomName, msg);

                if (OnSendRoomMessageCallback != null)
                {
                    OnSendRoomMessageCallback(ServerResult.Success, null);
                }
            }
            else
            {
                if (OnSendRoomMessageCallback != null)
                {
                    OnSendRoomMessageCallback(ServerResult.ChatLobbyOffline, null);
                }
            }
        }

        public void JoinRoom(string roomName)
        {
            if (ChatServerOnline)
            {
                // The user's BattleTag is sent with the room name. In this class,
                // OnJoinRoomCallback and OnExitRoomCallback are invoked only for the offline case.
                ChatClient.JoinRoom(roomName, ProfileInfo.BattleTag);
            }
            else
            {
                if (OnJoinRoomCallback != null)
                {
                    OnJoinRoomCallback(ServerResult.ChatLobbyOffline, null);
                }
            }
        }

        public void ExitRoom(string roomName)
        {
            if (ChatServerOnline)
            {
                ChatClient.ExitRoom(roomName, ProfileInfo.BattleTag);
            }
            else
            {
                if (OnExitRoomCallback != null)
                {
                    OnExitRoomCallback(ServerResult.ChatLobbyOffline, null);
                }
            }
        }

        public void AddFriend(long UserId, bool delayAddFriend, bool IsPendingAdd=true)
        {
            if (ChatServerOnline)
            {
                // delayAddFriend only records the id for a later FlushDelayedFriendAdd. The add
                // request is still sent now.
                if (delayAddFriend && !DelayedFriendAdd.Contains(UserId))
                    DelayedFriendAdd.Add(UserId);

                // The null placeholder marks the id as awaiting an answer.
                // OnIncomingFriendReqAccept needs it to move the user into FriendList, and
                // FriendReqAccept passes false because it answers a request instead of making one.
                if (IsPendingAdd)
                    PendingAdd[UserId]=null;

                AddFriendOperation op = new AddFriendOperation (this);
                op.UId = UserId;
                op.Callback += AddFriendResult;
                op.Request();
            }
            else
            {
                if (OnAddFriendCallback != null)
                {
                    OnAddFriendCallback(ServerResult.ChatLobbyOffline, null);
                }
            }
        }

        void AddFriendResult(ServerResult result, System.Object obj)
        {
            BaseOperation op = obj as BaseOperation;
            // The result is queued to two hooks, add and request-accept, with the operation as
            // payload. That is how an accept sent by FriendReqAccept reaches
            // OnFriendReqAcceptCallback.
            op.Callback -= AddFriendResult;
            DoQueueCallback(OnAddFriendCallback, result, obj);
            DoQueueCallback(OnFriendReqAcceptCallback, result, obj);
        }

        public void RemoveFriend(long userId)
        {
            if (ChatServerOnline)
            {
                Logger.DebugFormat("Server::RemoveFriend");

                // An id found in neither FriendList nor PendingAdd is reported as FriendNotFound
                // through the queue, and nothing is sent.
                if (!FriendList.ContainsKey(userId) && !PendingAdd.ContainsKey(userId))
                {
                    DoQueueCallback(OnRemoveFriendCallback, ServerResult.FriendNotFound, userId);
                    return;
                }

                // The other user is told first with a FriendReq_Remove special message, then the
                // chat roster entry and both local entries are dropped, and success is queued.
                ChatClient.SendSpecialMessage_Offline(userId, "FriendReq_Remove", string.Empty);
                ChatClient.RemoveFriend(userId);
                FriendList.Remove(userId);
                PendingAdd.Remove(userId);

                DoQueueCallback(OnRemoveFriendCallback, ServerResult.Success, userId);
            }
            else
            {
                if (OnRemoveFriendCallback != null)
                {
                    OnRemoveFriendCallback(ServerResult.ChatLobbyOffline, userId);
                }
            }
        }

        public void FriendReqAccept(long userId)
        {
            if (ChatServerOnline)
            {
                // Accepting tells the chat client, sends an AddFriendOperation without a
                // PendingAdd placeholder, and forgets the request. The result reaches
                // OnFriendReqAcceptCallback through AddFriendResult.
                ChatClient.FriendReqAccept(userId);
                AddFriend(userId, false, false);
                FriendRequest.Remove(userId.ToString());
            }
            else
            {
                if (OnFriendReqAcceptCallback != null)
                {
                    OnFriendReqAcceptCallback(ServerResult.ChatLobbyOffline, null);
                }
            }
        }

        public void FriendReqReject(long userId)
        {
            if (ChatServerOnline)
            {

                // The requester is told through a FriendReq_Reject special message before the chat
                // client rejects the request. No hook fires on this path.
                ChatClient.SendSpecialMessage_Offline(userId, "FriendReq_Reject", string.Empty);

                ChatClient.FriendReqReject(userId);
                FriendRequest.Remove(userId.ToString());
            }
            else
            {
                if (OnFriendReqRejectCallback != null)
                {
                    OnFriendReqRejectCallback(ServerResult.ChatLobbyOffline, null);
                }
            }
        }

        void OnIncomingChatMessage(ServerResult result, System.Object obj)
        {
            ChatLogEntry entry = obj as ChatLogEntry;
            // Incoming entries are filed under their sender, trimmed like outgoing ones, and
            // flagged NewMsg, before the hook is queued.
            if (!ChatLog.ContainsKey(entry.Sender))
                ChatLog[entry.Sender] = new ChatInfo();
            ChatLog[entry.Sender].ChatLog.Add(entry);
            if (ChatLog[entry.Sender].ChatLog.Count > MAX_CHATMSG)
            {
                ChatLog[entry.Sender].ChatLog.RemoveAt(0);
            }
            ChatLog[entry.Sender].NewMsg = true;
            DoQueueCallback(OnIncomingChatMessageCallback, result, obj);
        }

        void OnIncomingRoomMessage(ServerResult result, System.Object obj)
        {
            ChatLogEntry entry = obj as ChatLogEntry;
            // The sender string is split on '@' and '/'. From "lobby@conf/Bob" the parts are
            // lobby, conf and Bob, so Sender becomes "lobby/Bob" and the entry is filed under room
            // "lobby". At least three parts are needed for split[2].
            string[] split = entry.Sender.Split(new char[] { '@', '/' });
            entry.Sender = split[0] + "/" + split[2];
            if (!RoomLog.ContainsKey(split[0]))
                RoomLog[split[0]] = new ChatInfo();

            RoomLog[split[0]].ChatLog.Add(entry);
            RoomLog[split[0]].NewMsg = true;
            DoQueueCallback(OnIncomingRoomMessageCallback, result, obj);
        }

        void OnIncomingFriendReqAccept(ServerResult result, System.Object obj)
        {
            Logger.Debug("Server::OnIncomingFriendReqAccept");
            long userId = long.Parse(obj.ToString());
            // Only ids in PendingAdd are processed. An accept for an id this client never asked to
            // add is ignored.
            if (PendingAdd.ContainsKey(userId))
            {
                // The PendingAdd value, which can be the null placeholder, becomes the FriendList
                // entry. Any stored presence event is then replayed, and with a null profile the
                // replay stores it again instead of delivering it.
                FriendList[userId] = PendingAdd[userId];
                PendingAdd.Remove(userId);

                ChatClient.FriendReqAccept(userId);
                FriendRequest.Remove(userId.ToString());

                ClearPendingPresenceEvent(userId);
                DoQueueCallback(OnIncomingFriendReqAcceptCallback, result, obj);
            }
        }

        void OnIncomingFriendReqReject(ServerResult result, System.Object obj)
        {
            Logger.Debug("Server::OnIncomingFriendReqReject");
            long userId = long.Parse(obj.ToString());
            // The nickname is read from the PendingAdd entry before it is removed and is sent as
            // the queued payload.
            if (PendingAdd.ContainsKey(userId))
            {
                string name = PendingAdd[userId].Nickname;

                FriendList.Remove(userId);
                PendingAdd.Remove(userId);
                ChatClient.RemoveFriend(userId);

                DoQueueCallback(OnIncomingFriendReqRejectCallback, result, name);
            }
        }

        void OnIncomingFriendRequest(ServerResult result, System.Object obj)
        {
            long userId = long.Parse(obj.ToString());
            Logger.Debug("Server::OnIncomingFriendRequest");
            // A request from someone already listed, or already asked by this user, is accepted on
            // the spot and dropped from FriendRequest. Otherwise a first request is recorded and
            // queued, and a repeated one is ignored.
            if ((FriendList.ContainsKey(userId) || PendingAdd.ContainsKey(userId)))
            {
                ChatClient.FriendReqAccept(userId);
                if (FriendRequest.Contains(userId.ToString()))
                    FriendRequest.Remove(userId.ToString());
            }
            else if (!FriendRequest.Contains(obj.ToString()))
            {
                FriendRequest.Add(obj.ToString());
                DoQueueCallback(OnIncomingFriendRequestCallback, result, obj);
            }
        }

        void OnIncomingFriendFBAdd(ServerResult result, System.Object obj)
        {
            // Requests flagged as coming from an FB friend are accepted through FriendReqAccept
            // without asking the user.
            long userId = long.Parse(obj.ToString());
            Logger.Debug("Server::OnIncomingFriendFBAdd " + userId);
            FriendReqAccept(userId);
        }

        void OnIncomingFriendRemove(ServerResult result, System.Object obj)
        {
            // The user is removed from both local maps and the chat roster before the hook is
            // queued, so listeners see the updated lists.
            FriendList.Remove(long.Parse(obj.ToString()));
            PendingAdd.Remove(long.Parse(obj.ToString()));

            ChatClient.RemoveFriend(long.Parse(obj.ToString()));
            DoQueueCallback(OnIncomingFriendRemoveCallback, result, obj);
        }

        void OnIncomingFriendWish(ServerResult result, System.Object obj)
        {
            DoQueueCallback(OnIncomingFriendWishCallback, result, obj);
        }

        void OnIncomingFriendGift(ServerResult result, System.Object obj)
        {
            DoQueueCallback(OnIncomingFriendGiftCallback, result, obj);
        }

        void OnIncomingFriendOnline(ServerResult result, System.Object obj)
        {
            long Id;
            // Non-numeric payloads are ignored. A friend with a profile gets the status change and
            // a queued hook. A friend whose profile is still null, or a non-friend other than this
            // user, has the event stored in PendingPresenceEventDic with this same handler for
            // replay.
            if (long.TryParse(obj.ToString(), out Id)) {
                if (FriendList.ContainsKey(Id))
                {
                    if (FriendList[Id] != null)
                    {
                        FriendList[Id].Status = UserStatus.Online;
                        DoQueueCallback(OnIncomingFriendOnlineCallback, result, obj);
                    }
                    else
                        PendingPresenceEventDic[Id]=new ServerCallbackInfo(){Callback=OnIncomingFriendOnline,Result=result,Params=obj};
                }
                else if (Id != UserInfo.UId)
                    PendingPresenceEventDic[Id]=new ServerCallbackInfo(){Callback=OnIncomingFriendOnline,Result=result,Params=obj};
            }
        }

        void OnIncomingFriendOffline(ServerResult result, System.Object obj)
        {
            long Id;
            // Same decision tree as OnIncomingFriendOnline, with UserStatus.Offline.
            if (long.TryParse(obj.ToString(), out Id)) {
                if (FriendList.ContainsKey(Id))
                {
                    if (FriendList[Id] != null)
                    {
                        FriendList[Id].Status = UserStatus.Offline;
                        DoQueueCallback(OnIncomingFriendOfflineCallback, result, obj);
                    }
                    else
                        PendingPresenceEventDic[Id] = new ServerCallbackInfo() { Callback = OnIncomingFriendOffline, Result = result, Params = obj };
                }
                else if (Id != UserInfo.UId)
                    PendingPresenceEventDic[Id] = new ServerCallbackInfo() { Callback = OnIncomingFriendOffline, Result = result, Params = obj };
            }
        }

		/// <summary>
		/// The single friend PvP counterpart in progress. 0 means none, and the invite, accept,
		/// reject, cancel and reset paths all read or clear it.
		/// </summary>
		private long _tempFriendPvpOpponentId;
		void FriendPvpInviteResult(ServerResult result, object param)
		{			
			BaseOperation op = param as BaseOperation;
			op.Callback -= FriendPvpInviteResult;
			
			// The invite result is queued with the operation's PayLoad.
			DoQueueCallback(OnFriendPvpInviteCallback, result, op.PayLoad);
		}

		public void FriendPvpInvite(long userId, int roomTypeId, Deck sGetSelectedDeck)
		{
			if (ChatServerOnline)
			{
				// Invites go only to friends listed as online. Otherwise FriendOfflineResult is
				// queued. The opponent id is recorded right after the request is sent.
				if (FriendList.ContainsKey(userId) && FriendList[userId].Status == UserStatus.Online)
				{
                    FriendInvitePVPOperation op = new FriendInvitePVPOperation(this);
					op.RoomTypeId = roomTypeId;
					op.OpponentId = userId;
					op.Deck = sGetSelectedDeck;
					op.Callback += FriendPvpInviteResult;
					op.Request();
					_tempFriendPvpOpponentId = userId;
				}
				else
				{
					DoQueueCallback(OnFriendPvpInviteCallback, ServerResult.FriendOfflineResult, null);
				}
			}
			else
			{
				if (OnFriendPvpInviteCallback != null)
				{
					OnFriendPvpInviteCallback(ServerResult.ChatLobbyOffline, null);
				}
			}
		}

		public void FriendPvpCancel(long userId)
		{
			// Does nothing unless a friend PvP is in progress. The stored id is cleared only when
			// userId matches it, and the cancel message is sent to whatever userId is given.
			if (_tempFriendPvpOpponentId == 0)
				return;
			if (ChatServerOnline)
			{
                ChatClient.SendSpecialMessage_Online(userId, "FriendPvp_Cancel", string.Empty);
			}
			else
			{
				if (OnFriendPvpCancelCallback != null)
				{
					OnFriendPvpCancelCallback(ServerResult.ChatLobbyOffline, null);
				}
			}
			if (userId==_tempFriendPvpOpponentId)
				_tempFriendPvpOpponentId=0;
		}
		
		public void FriendPvpAccept(long userId, int roomTypeId)
		{
			if (ChatServerOnline)
			{
				// Accepting requires a stored invite from that user. A missing one, already
				// withdrawn or rejected, is reported as FriendPvpAcceptRejectByOther. On accept
				// the invite is consumed and the sender becomes the tracked opponent.
				if (FriendPvpRequest.ContainsKey(userId))
				{
					FriendPvpRequest.Remove(userId);
                    ChatClient.SendSpecialMessage_Online(userId, "FriendPvp_Accept", string.Empty);
                    Logger.Debug("Server::FriendPvpAccept: " + userId + " " + roomTypeId);
					_tempFriendPvpOpponentId=userId;
				}
				else
				{
					if (OnFriendPvpAcceptCallback != null)
					{
						OnFriendPvpAcceptCallback(ServerResult.FriendPvpAcceptRejectByOther, null);
					}
				}
			}
			else
			{
				if (OnFriendPvpAcceptCallback != null)
				{
					OnFriendPvpAcceptCallback(ServerResult.ChatLobbyOffline, null);
				}
			}
		}

        void JoinFriendPvpResult(ServerResult result, System.Object obj)
        {
            // A friend match reply is delivered on OnFindMatchMakingCallback, the same hook as
            // public matchmaking, so one listener handles both.
            BaseOperation op = obj as BaseOperation;
            op.Callback -= JoinFriendPvpResult;

            DoQueueCallback(OnFindMatchMakingCallback, result, op.PayLoad);
        }

        // for deck and stageid after accept FiendPVP >> ready page
        public void JoinFriendPvpMatch(int selectedStageId, Deck selectedDeck)
        {
            // Used after a friend PvP accept. The opponent is the tracked
            // _tempFriendPvpOpponentId, and the stage id is sent as RoomTypeId.
            JoinFriendPvpOperation op = new JoinFriendPvpOperation(this);
            op.OpponentId = _tempFriendPvpOpponentId;
            op.Deck = selectedDeck;
            op.RoomTypeId = selectedStageId;
            op.Callback += JoinFriendPvpResult;
            op.Request();
        }

		public void FriendPvpReject(long userId)
		{
			Debug.Log("Reject FPVP: "+_tempFriendPvpOpponentId);
			// Returns early when nothing is tracked, so no reject message is sent in that case.
			// When another user's invite arrives during a different friend PvP, the tracked id is
			// left alone because it does not match, and the reject is sent.
			if (_tempFriendPvpOpponentId==0)
				return;
			if (userId==_tempFriendPvpOpponentId)
				_tempFriendPvpOpponentId=0;

			if (ChatServerOnline)
			{
				if (FriendPvpRequest.ContainsKey(userId))
				{
					FriendPvpRequest.Remove(userId);
				}
				ChatClient.SendSpecialMessage_Online(userId, "FriendPvp_Reject", string.Empty);
			}
			else
			{
				if (OnFriendPvpRejectCallback != null)
				{
					OnFriendPvpRejectCallback(ServerResult.ChatLobbyOffline, null);
				}
			}
		}

		public void ResetFriendPVPSeries(long userId)
		{
            // Clears the tracked opponent and lowers the UI flag FlagID_FPVPSeriesEnded, both even
            // when chat is offline. The reset message is sent only when chat is online.
            this._tempFriendPvpOpponentId = 0;


			if (ChatServerOnline)
			{		
				ChatClient.SendSpecialMessage_Online(userId, "FriendPVP_ResetSeries", string.Empty);
			}
			UISetFlag.SetFlag(APIManager.Instance.FlagID_FPVPSeriesEnded,false,string.Empty);

		}

		void OnIncomingFriendPvpInvite(ServerResult result, System.Object obj)
		{
			FriendPvpRequest request = obj as FriendPvpRequest;
			Debug.Log("received friend PVP request");

			// An invite is refused while a friend PvP series with a different opponent is running,
			// or while this client is waiting on a different user. Otherwise the sender becomes
			// the tracked opponent, the invite is stored, a FriendPvp_Receive acknowledgement goes
			// back to it, and the hook is queued.
			if ( GameManager.IsInFPVPSeries()  && GameManager.GetOpponentUId() != 0 && request.UId != GameManager.GetOpponentUId () ) 
			{
				Debug.Log("In FPVP series, reject");
				FriendPvpReject(request.UId);
				return;
			}
			if (_tempFriendPvpOpponentId!=0 && request.UId!=_tempFriendPvpOpponentId)
			{
				Debug.Log("Waiting for FPVP reply, reject");
				FriendPvpReject(request.UId);
				return;
			}

			_tempFriendPvpOpponentId=request.UId;


			FriendPvpRequest[request.UId] = request;
            ChatClient.SendSpecialMessage_Online(request.UId, "FriendPvp_Receive", string.Empty);
            
			DoQueueCallback(OnIncomingFriendPvpInviteCallback,result, obj);
		}

		void OnIncomingFriendPvpCancel(ServerResult result, System.Object obj)
		{
			FriendPvpRequest request = obj as FriendPvpRequest;
			// The stored invite is dropped whenever it exists. The tracked opponent is cleared and
			// the hook queued only when an opponent was being tracked, whichever user that was.
			if (FriendPvpRequest.ContainsKey(request.UId))
			{
				FriendPvpRequest.Remove(request.UId);
			}
			if (_tempFriendPvpOpponentId!=0)
			{
				_tempFriendPvpOpponentId=0;
				DoQueueCallback(OnIncomingFriendPvpCancelCallback,result, obj);
			}
		}

		void OnIncomingFriendPvpAccept(ServerResult result, System.Object obj)
		{
			DoQueueCallback(OnIncomingFriendPvpAcceptCallback, result, obj);
		}

		void OnIncomingFriendPvpReject(ServerResult result, System.Object obj)
		{
			// Any incoming reject clears the tracked opponent before removing that sender's stored
			// invite and queueing the hook.
			_tempFriendPvpOpponentId=0;
			FriendPvpRequest request = obj as FriendPvpRequest;
			if (FriendPvpRequest.ContainsKey(request.UId))
			{
				FriendPvpRequest.Remove(request.UId);
			}
			DoQueueCallback(OnIncomingFriendPvpRejectCallback, result, obj);
		}

		void OnIncomingFriendPVPResetSeries(ServerResult result, System.Object obj)
		{
			DoQueueCallback(OnIncomingFriendPvpResetSeriesCallback, result, obj);
		}

        public void ClearPendingPresenceEvent(long userId)
        {
            Logger.Debug("ClearPendingPresenceEvent " + userId);
            // The entry is removed before its callback runs, because the callback is the presence
            // handler itself and may store a fresh entry for the same id.
            if (PendingPresenceEventDic.ContainsKey(userId))
            {
                Logger.Debug("ClearPendingPresenceEvent::Clearing");
                ServerCallbackInfo info = PendingPresenceEventDic[userId];
                PendingPresenceEventDic.Remove(userId);
                info.Callback(info.Result, info.Params);
            }
        }

        void OnIncomingBattleReward(ServerResult result, System.Object obj)
        {

            // Forwarded directly, not queued.
            if (OnIncomingBattleRewardCallback != null)
            {
                OnIncomingBattleRewardCallback(result, obj);
            }
        }

        public void AddBattleReward()
        {
            // Battle reward add and spin carry no parameters. Only the spin handler forwards the
            // operation's PayLoad.
            AddBattleRewardOperation op = new AddBattleRewardOperation(this);
            op.Callback += AddBattleRewardResult;
            op.Request();
        }

        void AddBattleRewardResult(ServerResult result, System.Object obj)
        {
            Logger.DebugFormat("AddBattleRewardResult: {0}", result);
            BaseOperation op = obj as BaseOperation;
            op.Callback -= AddBattleRewardResult;

            if (OnAddBattleRewardCallback != null)
            {
                OnAddBattleRewardCallback(result, null);
            }
        }

        public void SpinBattleReward()
        {
            SpinBattleRewardOperation op = new SpinBattleRewardOperation(this);
            op.Callback += SpinBattleRewardResult;
            op.Request();
        }

        void SpinBattleRewardResult(ServerResult result, System.Object obj)
        {
            Logger.DebugFormat("SpinBattleRewardResult: {0}", result);
            BaseOperation op = obj as BaseOperation;
            op.Callback -= SpinBattleRewardResult;

            if (OnSpinBattleRewardCallback != null)
            {
                OnSpinBattleRewardCallback(result, op.PayLoad);
            }
        }

        public void FindMatchMaking(int roomType, Deck deck)
        {
            // Public matchmaking. The room type and deck go to the server, and the PayLoad is
            // forwarded directly to OnFindMatchMakingCallback.
            FindMatchMakingOperation op = new FindMatchMakingOperation(this);
            op.RoomTypeId = roomType;
            op.Deck = deck;
            op.Callback += FindMatchMakingResult;
            op.Request();
        }

        void FindMatchMakingResult(ServerResult result, System.Object param)
        {
            BaseOperation op = param as BaseOperation;
            op.Callback -= FindMatchMakingResult;
            if (OnFindMatchMakingCallback != null)
            {
                OnFindMatchMakingCallback(result, op.PayLoad);
            }

        }

        public void LeaveMatchMaking()
        {
            LeaveMatchMakingOperation op = new LeaveMatchMakingOperation(this);
            op.Callback += LeaveMatchMakingResult;
            op.Request();
        }

        void LeaveMatchMakingResult(ServerResult result, System.Object payload)
        {
            // Leaving matchmaking forwards the operation's PayLoad directly, whatever the result.
            BaseOperation op = payload as BaseOperation;
            op.Callback -= LeaveMatchMakingResult;
            if (OnLeaveMatchMakingCallback != null)
            {
                OnLeaveMatchMakingCallback(result, op.PayLoad);
            }
        }

        private void OnConnectionCallback(ServerResult result, System.Object param)
        {
            // Photon connects are only logged. Nothing else in this class reacts to them.
            Logger.Debug("Connect");
        }

        public void GetLeaderboard(int leaderboardType, int roomType)
        {
            // Current, monthly and friend leaderboards each use their own operation and hook, and
            // all forward the operation's PayLoad.
            GetLeaderboardOperation op = new GetLeaderboardOperation(this);
            op.Callback += GetLeaderboardResult;
            op.LeaderboardType = leaderboardType;
            op.RoomType = roomType;
            op.Request();
        }

        void GetLeaderboardResult(ServerResult result, System.Object param)
        {
            BaseOperation op = param as BaseOperation;
            op.Callback -= GetLeaderboardResult;

            if (OnGetLeaderboardCallback != null)
            {
                OnGetLeaderboardCallback(result, op.PayLoad);
            }

        }


        public void GetLeaderboard_Month(int month, int year, int roomType)
        {
            GetLeaderboardHistoryOperation op = new GetLeaderboardHistoryOperation(this);
            op.Callback += GetLeaderboardMonth_Result;
            op.Month = month;
            op.Year = year;
            op.RoomType = roomType;
            op.Request();
        }

        void GetLeaderboardMonth_Result(ServerResult result, System.Object param)
        {
            BaseOperation op = param as BaseOperation;
            op.Callback -= GetLeaderboardMonth_Result;

            if (OnGetLeaderboardMonthCallback != null)
            {
                OnGetLeaderboardMonthCallback(result, op.PayLoad);
            }

        }

        public void GetLeaderboard_Friend()
        {
            GetFriendLeaderboardOperation op = new GetFriendLeaderboardOperation(this);
            op.Callback += GetFriendLeaderboardResult;

            op.Request();
        }

        void GetFriendLeaderboardResult(ServerResult result, System.Object param)
        {
            BaseOperation op = param as BaseOperation;
            op.Callback -= GetFriendLeaderboardResult;

            if (OnGetFriendLeaderboardCallback != null)
            {
                OnGetFriendLeaderboardCallback(result, op.PayLoad);
            }

        }

        public void ConnectToMatch(string host, long matchId)
        {
			// Switches to the given game server for a match. SwitchToGameServerResult handles the
			// reply.
			JoinGameOperation op = new JoinGameOperation(this);
            op.GameServerHost = host;
            op.MatchId = matchId;
            op.Callback += SwitchToGameServerResult;
            op.Request();
        }

        public void LeaveGameServer()
        {

			// Returning to the lobby goes through JoinLobbyOperation. Its handler raises the UI
			// events and restores the server flag whatever the result.
			JoinLobbyOperation op = new JoinLobbyOperation(this);

            op.Callback += LeaveGameServerCallback;
            op.Request();
        }

        void LeaveGameServerCallback(ServerResult result, System.Object payload)
        {
            BaseOperation op = payload as BaseOperation;
            op.Callback -= LeaveGameServerCallback;
            // The left-game event is raised first, then the disconnect-dialog close event, and
            // finally FlagID_Server is set back to true.
            UIRaiseEvent.RaiseEventByID(LeftGameServerEventID, null);
            UIRaiseEvent.RaiseEventByID(EventID_CloseDCDialog, null);
            UISetFlag.SetFlag(FlagID_Server, true, string.Empty);
        }

        void SwitchToGameServerResult(ServerResult result, System.Object param)
        {
            Logger.Debug("SwitchToGameServerResult" + result.ToString());

			JoinGameOperation op = param as JoinGameOperation;
            op.Callback -= SwitchToGameServerResult;

            if (result == ServerResult.Success)
            {
                // On success the PhotonResponse payload must hold a ClientGameRegisterResponse.
                // Its PlayerIndex becomes ClientBattleManager.RemotePlayerIndex, FlagID_Server is
                // lowered, and that inner response is what the hook receives. On failure the hook
                // gets null.
                PhotonResponse resp = op.PayLoad as PhotonResponse;

				ClientBattleManager.RemotePlayerIndex = (resp.Payload as ClientGameRegisterResponse).PlayerIndex;

                UISetFlag.SetFlag(FlagID_Server, false, string.Empty);
                if (OnConnectToMatchCallback != null)
                {
                    OnConnectToMatchCallback(result, resp.Payload);
                }
                else
                {
                    Debug.LogError("OnConnectToMatchCallback");
                }
            }
            else if (OnConnectToMatchCallback != null)
            {
                OnConnectToMatchCallback(result, null);
            }
        }


        public void AcceptMatch(long matchId)
        {
            // Sent with no result handler attached. Accept notifications reach
            // OnAcceptMatchCallback through GlobalPhotonEventHandler's AcceptPvp case.
            AcceptMatchOperation op = new AcceptMatchOperation(this);
            op.MatchId = matchId;
            op.Request();
        }

        void AcceptMatchResult(ServerResult result, System.Object param)
        {
            Logger.Debug("AcceptMatchResult" + result);

            BaseOperation op = param as BaseOperation;
            op.Callback -= AcceptMatchResult;

            if (OnAcceptMatchCallback != null)
            {
                OnAcceptMatchCallback(result, op.PayLoad);
            }
        }

        public void DeclineMatch(string host, long OpponentId, long matchId)
        {
            // Declining needs the chat server online even though it is a game operation, and it
            // sends this user's nickname along with the match and opponent ids.
            if (ChatServerOnline)
            {
                DeclineMatchOperation op = new DeclineMatchOperation(this);
                op.GameServerHost = host;
                op.MatchId = matchId;
                op.OpponentId = OpponentId;
                op.Name = this.ProfileInfo.Nickname;
                op.Callback += DeclineMatchResult;
                op.Request();
            }
            else
            {
                if (OnDeclineMatchCallback != null)
                {
                    OnDeclineMatchCallback(ServerResult.ChatLobbyOffline, null);
                }
            }
        }

        void DeclineMatchResult(ServerResult result, System.Object param)
        {
            Logger.Debug("DeclineMatchResult" + result);
            BaseOperation op = param as BaseOperation;
            op.Callback -= DeclineMatchResult;

            if (OnDeclineMatchCallback != null)
            {
                OnDeclineMatchCallback(result, op.PayLoad);
            }
        }

        public void GetLiveMatches(int roomTypeId)
        {
            // Lists running matches for one room type. The PayLoad goes to OnGetLiveMatches.
            GetMatchListOperation op = new GetMatchListOperation(this);
            op.Callback += GetLiveMatchesResult;
            op.RoomTypeId = roomTypeId;
            op.Request();
        }

        public void GetLiveMatchesResult(ServerResult result, System.Object param)
        {
            Logger.Debug("GetLiveMatchesResult" + result);
            BaseOperation op = param as BaseOperation;
            op.Callback -= GetLiveMatchesResult;
            if (OnGetLiveMatches != null)
            {
                OnGetLiveMatches(result, op.PayLoad);
            }
        }

        public void GetBossList()
        {
            Logger.Debug("Server::GetBossList: ");
            // The list, start and end boss calls share BossFightOperation, and the Action value is
            // what tells them apart on the wire. Each reply is forwarded as PayLoad to its own
            // hook.
            BossFightOperation op = new BossFightOperation(this);
            op.Callback += GetBossListResult;
            op.Action = 0;
            op.Request();
        }

        void GetBossListResult(ServerResult result, System.Object obj)
        {
            BaseOperation op = obj as BaseOperation;
            op.Callback -= GetBossListResult;

            if (OnGetBossListCallback != null)
            {
                OnGetBossListCallback(result, op.PayLoad);
            }
        }

        public void StartBossFight(int bossId)
        {
            Logger.Debug("Server::StartBossFight: ");
            BossFightOperation op = new BossFightOperation(this);
            op.Callback += StartBossFightResult;
            op.Action = 1;
            op.BossId = bossId;
            op.Request();
        }

        void StartBossFightResult(ServerResult result, System.Object obj)
        {
            BaseOperation op = obj as BaseOperation;
            op.Callback -= StartBossFightResult;

            if (OnStartBossFightCallback != null)
            {
                OnStartBossFightCallback(result, op.PayLoad);
            }
        }

        public void EndBossFight(int bossId, int damage, int duration, Faction faction)
        {
            Logger.Debug("Server::EndBossFight: ");
            // Ending a fight reports damage, duration and faction with the boss id.
            BossFightOperation op = new BossFightOperation(this);
            op.Callback += EndBossFightResult;
            op.Action = 2;
            op.BossId = bossId;
            op.Damage = damage;
            op.Duration = duration;
            op.Faction = faction;
            op.Request();
        }

        void EndBossFightResult(ServerResult result, System.Object obj)
        {
            BaseOperation op = obj as BaseOperation;
            op.Callback -= EndBossFightResult;

            if (OnEndBossFightCallback != null)
            {
                OnEndBossFightCallback(result, op.PayLoad);
            }
        }

        public void GetBossLeaderboard(int bossId)
        {
            Logger.Debug("Server::GetBossLeaderboard: ");
            // Boss leaderboard lookup by boss id. The PayLoad is forwarded directly.
            GetBossLeaderboardOperation op = new GetBossLeaderboardOperation(this);
            op.Callback += GetBossLeaderboardResult;
            op.BossId = bossId;
            op.Request();
        }

        void GetBossLeaderboardResult(ServerResult result, System.Object obj)
        {
            BaseOperation op = obj as BaseOperation;
            op.Callback -= GetBossLeaderboardResult;

            if (OnGetBossLeaderboardCallback != null)
            {
                OnGetBossLeaderboardCallback(result, op.PayLoad);
            }
        }





        public void CreateTeam(string name, TeamMode mode, TeamLogo logo)
        {
            Logger.Debug("Server::CreateTeam: ");
            // Name, join mode and logo are sent together. The created-team PayLoad goes to
            // OnCreateTeamCallback.
            CreateTeamOperation op = new CreateTeamOperation(this);
            op.Callback += CreateTeamResult;
            op.Name = name;
            op.Mode = mode;
            op.Logo = logo;
            op.Request();
        }
        void CreateTeamResult(ServerResult result, System.Object obj)
        {
            BaseOperation op = obj as BaseOperation;
            op.Callback -= CreateTeamResult;

            if (OnCreateTeamCallback != null)
            {
                OnCreateTeamCallback(result, op.PayLoad);
            }
        }

        public void GetTeamInfo(int teamId)
        {
            Logger.Debug("Server::GetTeamInfo: ");
            GetTeamInfoOperation op = new GetTeamInfoOperation(this);
            op.Callback += GetTeamInfoResult;
            op.TeamID = teamId;
            op.Request();
        }
        void GetTeamInfoResult(ServerResult result, System.Object obj)
        {
            BaseOperation op = obj as BaseOperation;
            // The PayLoad is cast before the unsubscribe. The hook receives the TeamInfo, or null
            // when there is no response, and the info is cached only when it is the user's own
            // team.
            GetTeamInfoResponse resp = (GetTeamInfoResponse)op.PayLoad;

            op.Callback -= GetTeamInfoResult;

            if (OnGetTeamInfoCallback != null)
            {
                OnGetTeamInfoCallback(result, resp != null ? resp.TeamInfo : null);
            }
            if (resp != null && resp.TeamInfo != null && this.TeamMemberInfo != null && resp.TeamInfo.ID == this.TeamMemberInfo.TeamID)
            {
                this.MyTeamInfoCached = resp.TeamInfo;
            }
        }

        public void GetTeamMemberInfo(long userid)
        {
            Logger.Debug("Server::GetTeamMemberInfo: ");
            GetTeamMemberInfoByUIDOperation op = new GetTeamMemberInfoByUIDOperation(this);
            op.Callback += GetTeamMemberInfoResult;
            op.TeamMemberID = userid;
            op.Request();
        }
        void GetTeamMemberInfoResult(ServerResult result, System.Object obj)
        {
            BaseOperation op = obj as BaseOperation;
            // Listeners receive the response's TeamMemberInfo, not the whole response.
            GetTeamMemberInfoResponse resp = (GetTeamMemberInfoResponse)op.PayLoad;

            op.Callback -= GetTeamMemberInfoResult;

            if (OnGetTeamMemberInfoCallback != null)
            {
                OnGetTeamMemberInfoCallback(result, resp.TeamMemberInfo);
            }
        }

        public void GetMyTeamMemberInfo()
        {
            Logger.Debug("Server::GetMyTeamMemberInfo: ");
            // Subscribes a one-shot handler to DataManager and invalidates the cached team member
            // data, so the refresh it triggers ends in GetMyTeamMemberInfoResult.
            // OnTeamMemberInfoUpdated, wired in Start, fires for the same refresh.
            this.DataManager.OnTeamMemberInfoUpdateCallback += GetMyTeamMemberInfoResult;
            this.DataManager.InvalidateUserData(typeof(GetTeamMemberInfoOperation));
        }
        void GetMyTeamMemberInfoResult(ServerResult result, System.Object obj)
        {
            // Unsubscribing first keeps later DataManager refreshes from reaching this hook again.
            this.DataManager.OnTeamMemberInfoUpdateCallback -= GetMyTeamMemberInfoResult;

            if (OnGetMyTeamMemberInfoCallback != null)
            {
                OnGetMyTeamMemberInfoCallback(result, obj);
            }
        }

        public void TeamApprove(long userid)
        {
            Logger.Debug("Server::TeamApprove: ");
            // Approve, kick, reject and promote are cached after Request. Their result handlers
            // take the first cached operation with the same action and, on success, tell that
            // member through chat.
            TeamMemberOperation op = new TeamMemberOperation(this);
            op.Callback += TeamApproveResult;
            op.Action = TeamAction.Approve;
            op.TeamID = this.TeamMemberInfo != null ? this.TeamMemberInfo.TeamID : 0;
            op.MemberID = userid;
            op.Request();
            TeamOperationsCache.Add(op);
        }
        void TeamApproveResult(ServerResult result, System.Object obj)
        {
            BaseOperation op = obj as BaseOperation;
            op.Callback -= TeamApproveResult;

            if (OnTeamApproveCallback != null)
            {
                OnTeamApproveCallback(result, op.PayLoad);
            }
            // The cached operation is matched by action, not by identity. With two approvals in
            // flight, the first cached one is paired with whichever result arrives first.
            TeamMemberOperation op_Team = _getAndRemoveFirstCachedTeamOperationOfType(typeof(TeamMemberOperation), TeamAction.Approve) as TeamMemberOperation;
            if (result == ServerResult.Success && op_Team != null)
            {
                _informTeamMemberAboutTeamOperations(op_Team.MemberID, "Team_Join_Accept");
            }
        }

        public void TeamJoin(int teamId)
        {
            Logger.Debug("Server::TeamJoin: ");
            // Joining is not cached, so no chat notice is sent for it.
            TeamMemberOperation op = new TeamMemberOperation(this);
            op.Callback += TeamJoinResult;
            op.Action = TeamAction.Join;
            op.TeamID = teamId;
            op.Request();
        }
        void TeamJoinResult(ServerResult result, System.Object obj)
        {
            BaseOperation op = obj as BaseOperation;
            op.Callback -= TeamJoinResult;

            if (OnTeamJoinCallback != null)
            {
                OnTeamJoinCallback(result, op.PayLoad);
            }
        }

        public void TeamLeave()
        {
            Logger.Debug("Server::TeamLeave: ");
            // Leaving uses this user's own team and member ids and is not cached. Success clears
            // MyTeamInfoCached.
            TeamMemberOperation op = new TeamMemberOperation(this);
            op.Callback += TeamLeaveResult;
            op.Action = TeamAction.Leave;
            op.TeamID = this.TeamMemberInfo != null ? this.TeamMemberInfo.TeamID : 0;
            op.MemberID = this.TeamMemberInfo != null ? this.TeamMemberInfo.MemberID : 0;
            op.Request();
        }
        void TeamLeaveResult(ServerResult result, System.Object obj)
        {
            BaseOperation op = obj as BaseOperation;
            op.Callback -= TeamLeaveResult;

            if (OnTeamLeaveCallback != null)
            {
                OnTeamLeaveCallback(result, op.PayLoad);
            }
            if (result == ServerResult.Success)
            {
                this.MyTeamInfoCached = null;
            }
        }

        public void TeamKick(long userId)
        {
            Logger.Debug("Server::TeamKick: ");
            // Kick follows the cached pattern. On success the kicked member gets a Team_Kick
            // notice.
            TeamMemberOperation op = new TeamMemberOperation(this);
            op.Callback += TeamKickResult;
            op.Action = TeamAction.Kick;
            op.TeamID = this.TeamMemberInfo != null ? this.TeamMemberInfo.TeamID : 0;
            op.MemberID = userId;
            op.Request();
            TeamOperationsCache.Add(op);
        }
        void TeamKickResult(ServerResult result, System.Object obj)
        {
            BaseOperation op = obj as BaseOperation;
            op.Callback -= TeamKickResult;

            if (OnTeamKickCallback != null)
            {
                OnTeamKickCallback(result, op.PayLoad);
            }
            TeamMemberOperation op_Team = _getAndRemoveFirstCachedTeamOperationOfType(typeof(TeamMemberOperation), TeamAction.Kick) as TeamMemberOperation;
            if (result == ServerResult.Success && op_Team != null)
            {
                _informTeamMemberAboutTeamOperations(op_Team.MemberID, "Team_Kick");
            }
        }

        public void TeamReject(long userId)
        {
            Logger.Debug("Server::TeamKick: ");
            // Rejecting a join request is cached the same way. On success the rejected user gets a
            // Team_Join_Reject notice.
            TeamMemberOperation op = new TeamMemberOperation(this);
            op.Callback += TeamRejectResult;
            op.Action = TeamAction.Reject;
            op.TeamID = this.TeamMemberInfo != null ? this.TeamMemberInfo.TeamID : 0;
            op.MemberID = userId;
            op.Request();
            TeamOperationsCache.Add(op);
        }
        void TeamRejectResult(ServerResult result, System.Object obj)
        {
            BaseOperation op = obj as BaseOperation;
            op.Callback -= TeamRejectResult;

            if (OnTeamRejectCallback != null)
            {
                OnTeamRejectCallback(result, op.PayLoad);
            }
            TeamMemberOperation op_Team = _getAndRemoveFirstCachedTeamOperationOfType(typeof(TeamMemberOperation), TeamAction.Reject) as TeamMemberOperation;
            if (result == ServerResult.Success && op_Team != null)
            {
                _informTeamMemberAboutTeamOperations(op_Team.MemberID, "Team_Join_Reject");
            } 
        }

        public void TeamDisband()
        {
            Logger.Debug("Server::TeamDisband: ");
            // Only a leader can start a disband. For anyone else the method returns without a
            // request or a hook call. The team info is fetched first so the member list can be
            // cached for the notices sent after the disband.
            if (this.TeamMemberInfo != null && this.TeamMemberInfo.Role == TeamMemberRole.Leader)
            {
                GetTeamInfoOperation getTeamOp = new GetTeamInfoOperation(this);
                getTeamOp.Callback += BeforeDisbandGetTeamInfoResult;
                getTeamOp.TeamID= this.TeamMemberInfo.TeamID;
                getTeamOp.Request();
            }
        }
        private void BeforeDisbandGetTeamInfoResult(ServerResult result, System.Object obj)
        {
            BaseOperation op = obj as BaseOperation;
            // The disband is sent whether or not the fetch succeeded. After a failed fetch,
            // MyTeamInfoCached keeps whatever it held before.
            if (result == ServerResult.Success)
            {
                op.Callback -= BeforeDisbandGetTeamInfoResult;
                GetTeamInfoResponse resp = (GetTeamInfoResponse)op.PayLoad;
                this.MyTeamInfoCached = resp.TeamInfo;
            }
            DisbandTeamOperation taskOp = new DisbandTeamOperation(this);
            taskOp.Callback += TeamDisbandResult;
            taskOp.TeamID = this.TeamMemberInfo != null ? this.TeamMemberInfo.TeamID : 0;
            taskOp.Request();
        }
        void TeamDisbandResult(ServerResult result, System.Object obj)
        {
            BaseOperation op = obj as BaseOperation;
            op.Callback -= TeamDisbandResult;

            if (OnTeamDisbandCallback != null)
            {
                OnTeamDisbandCallback(result, op.PayLoad);
            }
            // On success every cached member except this user is sent a Team_Disband notice
            // carrying the team id, and the cache is then dropped.
            if (result == ServerResult.Success && this.MyTeamInfoCached != null)
            {
                List<TeamMemberInfo> teamMembers = this.MyTeamInfoCached.TeamMembers;
                for (int i = 0; i < teamMembers.Count; i++)
                {
                    TeamMemberInfo member = teamMembers[i];
                    if (member.MemberID != this.UserInfo.UId)
                    {
                        ChatClient.SendSpecialMessage_Offline(member.MemberID, "Team_Disband", this.TeamMemberInfo.TeamID.ToString());
                    }
                }
                this.MyTeamInfoCached = null;
            }
        }

        public void GetTeamLeaderboard(int limit)
        {
            Logger.Debug("Server::GetTeamLeaderboard: ");
            // The limit is passed through as given. The PayLoad goes to
            // OnGetTeamLeaderBoardCallback.
            GetTeamLeaderboardOperation op = new GetTeamLeaderboardOperation(this);
            op.Callback += GetTeamLeaderboardResult;
            op.Limit = limit;
            op.Request();
        }
        void GetTeamLeaderboardResult(ServerResult result, System.Object obj)
        {
            BaseOperation op = obj as BaseOperation;
            op.Callback -= GetTeamLeaderboardResult;

            if (OnGetTeamLeaderBoardCallback != null)
            {
                OnGetTeamLeaderBoardCallback(result, op.PayLoad);
            }
        }

        public void GetRecommendedTeamList()
        {
            Logger.Debug("Server::GetRecommendedTeamList: ");
            GetRecommendedTeamListOperation op = new GetRecommendedTeamListOperation(this);
            op.Callback += GetRecommendedTeamListResult;
            op.Request();
        }
        void GetRecommendedTeamListResult(ServerResult result, System.Object obj)
        {
            BaseOperation op = obj as BaseOperation;
            // Listeners receive the response's TeamList, not the whole response.
            GetRecommendedTeamListResponse resp = (GetRecommendedTeamListResponse)op.PayLoad;

            op.Callback -= GetRecommendedTeamListResult;

            if (OnGetRecommendedTeamListCallback != null)
            {
                OnGetRecommendedTeamListCallback(result, resp.TeamList);
            }
        }

        public void GetTeamRank(int teamId)
        {
            Logger.Debug("Server::GetTeamRank: ");
            // Rank lookup by team id. The PayLoad is forwarded directly.
            GetTeamRankOperation op = new GetTeamRankOperation(this);
            op.Callback += GetTeamRankResult;
            op.TeamID = teamId;
            op.Request();
        }
        void GetTeamRankResult(ServerResult result, System.Object obj)
        {
            BaseOperation op = obj as BaseOperation;
            op.Callback -= GetTeamRankResult;

            if (OnGetTeamRankCallback != null)
            {
                OnGetTeamRankCallback(result, op.PayLoad);
            }
        }

        public void TeamPromoteLeader(long userid)
        {
            Logger.Debug("Server::TeamPromoteLeader: ");
            // Promotion is cached too. On success the promoted member gets a Team_Promote notice.
            TeamMemberOperation op = new TeamMemberOperation(this);
            op.Callback += TeamPromoteLeaderResult;
            op.Action = TeamAction.PromoteLeader;
            op.TeamID = this.TeamMemberInfo != null ? this.TeamMemberInfo.TeamID : 0;
            op.MemberID = userid;
            op.Request();
            TeamOperationsCache.Add(op);
        }
        void TeamPromoteLeaderResult(ServerResult result, System.Object obj)
        {
            BaseOperation op = obj as BaseOperation;
            op.Callback -= TeamPromoteLeaderResult;

            if (OnTeamPromoteLeaderCallback != null)
            {
                OnTeamPromoteLeaderCallback(result, op.PayLoad);
            }
            TeamMemberOperation op_Team = _getAndRemoveFirstCachedTeamOperationOfType(typeof(TeamMemberOperation), TeamAction.PromoteLeader) as TeamMemberOperation;
            if (result == ServerResult.Success && op_Team != null)
            {
                _informTeamMemberAboutTeamOperations(op_Team.MemberID, "Team_Promote");
            } 
        }

        public void TeamSearch(string teamName)
        {
            Logger.Debug("Server::TeamSearch: " + teamName);
            // Search by team name. The PayLoad goes to OnTeamSearchCallback.
            SearchTeamOperation op = new SearchTeamOperation(this);
            op.Callback += TeamSearchResult;
            op.TeamName = teamName;
            op.Request();
        }
        void TeamSearchResult(ServerResult result, System.Object obj)
        {
            BaseOperation op = obj as BaseOperation;
            op.Callback -= TeamSearchResult;

            if (OnTeamSearchCallback != null)
            {
                OnTeamSearchCallback(result, op.PayLoad);
            }
        }

        public void TeamChangeLogo(TeamLogo teamLogo)
        {
            Logger.Debug("Server::TeamChangeLogo: ");
            // Logo and join-mode changes use the same operation. Flags tells the server which one
            // field to apply.
            UpdateTeamSettingOperation op = new UpdateTeamSettingOperation(this);
            op.Callback += TeamChangeLogoResult;
            op.Flags = TeamSettingFlags.Logo;
            op.TeamID = this.TeamMemberInfo != null ? this.TeamMemberInfo.TeamID : 0;
            op.Logo = teamLogo;
            op.Request();
        }
        void TeamChangeLogoResult(ServerResult result, System.Object obj)
        {
            BaseOperation op = obj as BaseOperation;
            op.Callback -= TeamChangeLogoResult;

            if (OnTeamChangeLogoCallback != null)
            {
                OnTeamChangeLogoCallback(result, op.PayLoad);
            }
        }

        public void TeamChangeJoinMethod(TeamMode teamMode)
        {
            Logger.Debug("Server::TeamChangeJoinMethod: ");
            UpdateTeamSettingOperation op = new UpdateTeamSettingOperation(this);
            op.Callback += TeamChangeJoinMethodResult;
            op.Flags = TeamSettingFlags.Mode;
            op.TeamID = this.TeamMemberInfo != null ? this.TeamMemberInfo.TeamID : 0;
            op.Mode = teamMode;
            op.Request();
        }
        void TeamChangeJoinMethodResult(ServerResult result, System.Object obj)
        {
            BaseOperation op = obj as BaseOperation;
            op.Callback -= TeamChangeJoinMethodResult;

            if (OnTeamChangeJoinMethodCallback != null)
            {
                OnTeamChangeJoinMethodCallback(result, op.PayLoad);
            }
        }

        private void OnIncomingTeamMessage(ServerResult result, System.Object obj)
        {
			// The subject string is recorded for AttemptToFlushFriendReq before it is dispatched.
			string message = (string)obj;
			TeamEventMessages.Add(message);
            ProcessIncomingTeamMessage(message);
        }
        private void ProcessIncomingTeamMessage(string teamMessage)
        {

            ServerCallback nextCallback = null;
            // Maps each known subject to its hook. An unknown subject leaves nextCallback null and
            // is dropped without notice. Known ones are queued with the subject as payload.
            switch (teamMessage)
            {
                case "Team_Join_Accept":
                    nextCallback = this.OnIncomingTeamJoinAcceptCallback;
                    break;
                case "Team_Join_Reject":
                    nextCallback = this.OnIncomingTeamJoinRejectCallback;
                    break;
                case "Team_Kick":
                    nextCallback = this.OnIncomingTeamKickCallback;
                    break;
                case "Team_Disband":
                    nextCallback = this.OnIncomingTeamDisbandCallback;
                    break;
                case "Team_Promote":
                    nextCallback = this.OnIncomingTeamPromoteCallback;
                    break;
			}
			
            if (nextCallback != null)
            {
                DoQueueCallback(nextCallback, ServerResult.Success, teamMessage);
			}
        }


        private BaseOperation _getAndRemoveFirstCachedTeamOperationOfType(Type teamOperationType, TeamAction teamMemberAction = TeamAction.Unknown)
        {
            // For TeamMemberOperation the action must match too. Any other operation type matches
            // on type alone. The first match is removed from the cache and returned, and null
            // means nothing matched.
            BaseOperation retOp = null;
            for (int i = 0; i < this.TeamOperationsCache.Count; i++)
            {
                BaseOperation op = this.TeamOperationsCache[i];
                Type opType = op.GetType();
                if (opType.Equals(teamOperationType))
                {
                    if (opType.Equals(typeof(TeamMemberOperation)))
                    {
                        TeamMemberOperation typedOp = (TeamMemberOperation)op;
                        if (typedOp.Action == teamMemberAction)
                        {
                            retOp = typedOp;
                        }
                    }
                    else
                    {
                        retOp = op;
                    }
                }

                if (retOp != null)
                {
                    this.TeamOperationsCache.RemoveAt(i);
                    break;
                }
            }

            return retOp;
        }
        private void _informTeamMemberAboutTeamOperations(long memberID, string subject)
        {
            // Notices are sent only when this user is the team leader, through
            // SendSpecialMessage_Offline with the team id as the message body.
            if (this.TeamMemberInfo != null && this.TeamMemberInfo.Role == TeamMemberRole.Leader)
            {
                ChatClient.SendSpecialMessage_Offline(memberID, subject, this.TeamMemberInfo.TeamID.ToString());
            }
        }
		}

}
