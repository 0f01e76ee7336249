/*
 * Bridges the UI layer and GameClientMgr. A UI call arrives as a DATASET, often carrying its reply
 * delegate under "callback". The static entry method reads and checks the input, usually turns on
 * the loading overlay, and passes a private completion handler to GameClientMgr with the UI
 * delegate as the opaque parameter. The handler rebuilds the server result as a DATASET with
 * "comparebool" and "message", hides the overlay and calls the delegate. Init subscribes handlers
 * for server-pushed events, which raise UI events by ID or open popups. Static lookups built in
 * _onAppLoaded turn result codes and announcement JSON into localized text, and the singleton
 * Instance supplies the numeric IDs every path reads.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using PrileTia.Endgods;
using PrileTia.Endgods.UserType;
using PrileTia.Endgods.Net;
using PrileTia.Endgods.Net.Result;
using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.Net.Photon.Dto;
using PrileTia.Endgods.Net.Photon.Serialization;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Utility;
/// <summary>
/// The singleton is created by Unity as a component. Static methods reach its public ID fields
/// through Instance, and they use it to start coroutines.
/// </summary>
public class APIManager : MonoBehaviour
{	
	/// <summary>
	/// Holds null until Awake has run on the first instance. Any static method that reads an ID
	/// field such as Instance.MSGID_Success, or that starts a coroutine, throws
	/// NullReferenceException if it is called before then.
	/// </summary>
	public static APIManager Instance { get { return _instance; } }		
	
    #region "Unique Variables"
    /// <summary>
    /// Queue of hero IDs the server reported as unlocked that the player has not yet viewed.
    /// Arrival order is kept, and _onHeroUnlock filters out duplicates and IDs missing from the
    /// hero repo. ShowNewUnlockedHero shows the head of the queue and ViewedUnlockedHero removes
    /// it.
    /// </summary>
    private static List<int> _newUnlockedHeroList = new List<int>();
    #endregion
    
    private static APIManager _instance = null;
    
    #region "Registered List"
    /// <summary>
    /// Maps a result-code repo dataset key, which is compared against the API_* context IDs, to the
    /// ServerResult values that have localized text for that context. The list runs parallel to
    /// ServerResultStringIDByContext: the same index in both lists gives a code and its string row
    /// ID.
    /// </summary>
    private static Dictionary< int, List<ServerResult> >    ServerResultByContext       = new Dictionary<int, List<ServerResult> >();  
    /// <summary>
    /// Per-context string row IDs in ResultStringRepo, appended in the same step as the codes in
    /// ServerResultByContext so that the two lists keep matching indexes.
    /// </summary>
    private static Dictionary< int, List<int> >             ServerResultStringIDByContext   = new Dictionary<int, List<int> >(); 
    /// <summary>
    /// Announcement repo datasets keyed by their "context" value. TranslateAnnouncementCodeToString
    /// matches this key against the "id" field of an incoming JSON announcement.
    /// </summary>
    private static Dictionary<string, DATASET>              AnnouncementByContext       = new Dictionary<string, DATASET>();
    #endregion
    
    #region "String ID"
    /// <summary>
    /// Scene loaded when a friend PvP invite is cancelled. NotifyAndKick loads the scene by the
    /// literal name "Main" instead of reading this field.
    /// </summary>
    public string MainSceneName = "Main";
    /// <summary>
    /// These are public fields on a MonoBehaviour, so Unity serializes them, and values set on the
    /// scene object replace the initializers written here. FlagID_Server gates incoming friend
    /// requests and team events, and AddFriend asks for a notification only when it is not set.
    /// FlagID_FPVPSeriesEnded is set when a friend PvP series is ended from the server side.
    /// </summary>
    public int  FlagID_Server           =   13,
                FlagID_FPVPSeriesEnded  =   30;
    
    #region "Event ID"
    /// <summary>
    /// UI event IDs raised through UIRaiseEvent.RaiseEventByID, and for chat and status changes
    /// also through UIRaiseEventByUID, so that listening UI elements refresh.
    /// </summary>
    public int  EventID_FriendListMoveOut           =   5,
                EventID_FriendPvpCancelled          =   85,
                EventID_Disconnect                  =   36,
                EventID_Login                       = 	9,     
                EventID_RefreshFriendList           =   21,
                EventID_RefreshChatMsg              =   15,
                EventID_RefreshFriendStatus         =   16,
                EventID_UpdatedPlayerProfile        =   17,
                EventID_UpdatedPlayerInfo           = 	18,     
                EventID_UpdatedPlayerHistory        =   19, 
                EventID_UpdatedPlayerGameInfo       =   20,
                EventID_UpdatedPlayerUserInfo       =   25,
                EventID_UpdatedTeamMemberInfo       =   127,
                EventID_IAPPurchaseProgress         =   37,         
                EventID_WorldLeaderboardLoaded      =   43, 
                EventID_FBCheckIsLogin              =   78,
                EventID_RefreshRoomMsg              =   79,
                EventID_AutoAcceptFPVPSeries        =   112,
                EventID_ReceivedFPVPSeriesEnd       =   115,
                EventID_TeamJoinAccepted            =   135,
                EventID_TeamJoinRejected            =   136,
                EventID_TeamKicked                  =   137,
                EventID_TeamDisbanded               =   138,
                EventID_TeamPromoted                =   139;
    #endregion    
    #region "Popup ID"
    /// <summary>
    /// Popup IDs passed to UIActionManager.ShowPopup. NotificationPopupID and TeamEventPopupID both
    /// default to 1, so team events open the same popup as general notifications unless the scene
    /// gives them different values.
    /// </summary>
    public int  ReconnectPopupID            =   38,
                NotificationPopupID         =   1,
                FriendResponsePopupID       =   5,
                FriendRequestPopupID        =   23,
                FriendPvpRequestPopupID     =   30,
                BossResponsePopupID         =   70,
                UnlockPopupID               = 	17,
                IAPPopupID                  = 	32,
                GiftPopupID                 =   37,
                TeamEventPopupID			=	1
                ;
    #endregion        
    #region "Page"
    /// <summary>
    /// Page IDs passed with scene loads: MainPageID after a kick or logout, GameMainPageID after a
    /// friend PvP cancel.
    /// </summary>
    public int  MainPageID = 1,
                GameMainPageID = 2;
    #endregion     
    #region "API Context ID"
    /// <summary>
    /// Context IDs handed to TranslateResultCodeToString. Each one must equal a result-code repo
    /// dataset key for its own messages to be found. Otherwise the lookup falls back to
    /// API_General, then to the enum name.
    /// </summary>
    public int  API_General                 = 	1,   
                API_Change_Nickname         = 	2,
                API_Change_Portrait         = 	3,
                API_Reset_Password          = 	4,
                API_Receive_Gift            = 	5,
                API_Save_Deck               = 	6,
                API_Remove_Deck             = 	7,
                API_Send_Chat               = 	8,
                API_Change_Email            = 	9,
                API_Change_Password         = 	10,
                API_Login                   = 	11,
                API_Register                = 	12,
                API_AutoLogin               = 	13,   
                API_Guest_AutoLogin         = 	14, 
                API_Guest_Register          = 	15,      
                API_Search_User             = 	16,
                API_Accept_Friend           = 	17,
                API_Add_Friend              = 	18, 
                API_Delete_Friend           = 	19,
                API_Unlock_Hero             = 	20,
                API_Update_Account          = 	21,
                API_Chat_Message            = 	22,
                API_Friend_Status           = 	23,
                API_Get_Leaderboard         = 	24,     
                API_Add_BattleReward        = 	25,     
                API_SpinReward	            = 	26,
                API_Hero_Pricing            = 	28,                
                API_Portrait_Pricing        = 	29,
                API_Skin_Pricing            = 	30,
                API_Item_Unlock             = 	31,
                API_Buy_Item                = 	32,
                API_Buy_IAP                 = 	33,
                API_Donation                =   39,
                API_Verify_Email            =   40,
                API_Get_Boss_Leaderboard    =   41,
                API_TEAM_SYSTEM				=	42
                ;
    #endregion    
    #region "Message ID"
    /// <summary>
    /// Language string IDs for LanguageManager.GetString. MSGID_CustSupportId and
    /// MSGID_CustSupportPortrait are read as text and parsed with TryParse into a sender ID and a
    /// portrait ID, so those language entries must hold digits to take effect.
    /// </summary>
    public int  MSGID_PublicRoomname        =   96,
                MSGID_RoomOpening           =   120,
                MSGID_RoomClosing           =   121,
                MSGID_Gold                  =   110,
                MSGID_Gem                   =   111,
                MSGID_HeavLevel             =   102,
                MSGID_HellLevel             =   103,
                MSGID_OfferingName          =   701,
                MSGID_Me                    =   599,
                MSGID_CustSupportName       =   598,
                MSGID_CustSupportId         =   597,
                MSGID_CustSupportPortrait   =   596,
                MSGID_FriendAccept          =   414,
                MSGID_FriendReject          =   415,
                MSGID_OldPasswordEmpty      =   355,
                MSGID_NewPasswordEmpty      =   356,
                MSGID_NewPasswordMismatch   =   357,
                MSGID_NewEmailEmpty         =   358,
                MSGID_PasswordEmtpy         =   359,
                MSGID_UsernameEmpty         =   360,
                MSGID_PlayerNameEmtpy       =   361,
                MSGID_ExceedDeckLimit       =   362,
                MSGID_Success               =   363,
                MSGID_Accept                =   364,
                MSGID_FailToReconnect       =   365,
                MSGID_Fail                  =   366,
                MSGID_PasswordMismatch      =   367,
                MSGID_OpponentReject        =   470,
                MSGID_RejectedOpponent      =   471,
                MSGID_TeamJoinAccepted      =   579,
                MSGID_TeamJoinRejected      =   580,
                MSGID_TeamKicked            =   581,
                MSGID_TeamDisbanded         =   582,
                MSGID_TeamPromoted          =   583        
    ;
    #endregion
    #endregion
    
    #region "Retry Connection Counter"
    /// <summary>
    /// Count of reconnect attempts since the last ResetRetryCount. The value 0 means the next
    /// network-type disconnect opens the reconnect popup. RetryConnect gives up and kicks the
    /// player once the count has reached 3.
    /// </summary>
    private static int _retryCount = 0;
    #endregion
    
    #region "Monobehaviour Methods"
    /// <summary>
    /// Only the first instance becomes Instance and is kept across scene loads. A later copy
    /// returns here without being marked DontDestroyOnLoad or replacing the singleton.
    /// </summary>
    void Awake()
    {        
        if (Instance != null)
        {
            return;
        }
        // DontDestroyOnLoad on the component keeps its whole GameObject alive through scene
        // changes, so the static listeners and coroutines started on Instance survive scene loads.
        DontDestroyOnLoad(this);    
        _instance = this;
    }
    void OnEnable()
    {
        // The repo lookups below can only be built after the app loader has finished loading the
        // repositories, so they wait for this event.
        AppLoader.AppLoadedEvent += new AppLoader.AppLoadedEventHandler(_onAppLoaded); 
    }
    void OnDisable()
    {
        // Removal works with a freshly created delegate because delegate equality compares the
        // target object and the method, and both match the delegate added in OnEnable.
        AppLoader.AppLoadedEvent -= new AppLoader.AppLoadedEventHandler(_onAppLoaded); 
    }
    /// <summary>
    /// Builds the static lookups from two repositories. For every result-code dataset it reads the
    /// "servercode" rows: a row whose "value" is non-empty contributes its enum value to one list
    /// and its key, as the string ID, to the parallel list. Rows with an empty value add to neither
    /// list, which keeps the two lists aligned. Dictionary.Add throws on a duplicate key, so a
    /// second run of this handler, or two datasets sharing a key or context, raises
    /// ArgumentException.
    /// </summary>
    private void _onAppLoaded()
    {   
        List<DATASET> resultRepo = RepoManager.GetRepoData(RepoManager.Instance.ResultCodeRepoID);          
        for( int i=0;i<resultRepo.Count;i++){
            ServerResultByContext.Add(resultRepo[i].Key, new List<ServerResult>());
            ServerResultStringIDByContext.Add(resultRepo[i].Key, new List<int>());
            List<DATATABLE> listServerResult = resultRepo[i].GetTableList("servercode");             
            string curServerResult = string.Empty;
            for( int j=0;j<listServerResult.Count;j++){      
                curServerResult = listServerResult[j].GetValue("value");
                if( !string.IsNullOrEmpty(curServerResult) ){
                    // Enum.Parse throws if the repo text is not the name of a ServerResult member,
                    // so repo values must be spelled exactly as the enum members.
                    ServerResultByContext[resultRepo[i].Key].Add( (ServerResult)System.Enum.Parse(typeof(ServerResult), curServerResult) );
                    // The row key is the ID of the localized text in ResultStringRepo that
                    // TranslateResultCodeToString later looks up.
                    ServerResultStringIDByContext[resultRepo[i].Key].Add( System.Convert.ToInt32(listServerResult[j].Key) ); 
                }
            }            
        }
        List<DATASET> announcementRepo = RepoManager.GetRepoData(RepoManager.Instance.AnnouncementCodeRepoID);
        for( int i=0;i<announcementRepo.Count;i++){
            // The "context" value becomes the lookup key. It is the text an incoming announcement
            // JSON must carry in its "id" field for its template to be found.
            AnnouncementByContext.Add(announcementRepo[i]["context"].ToString(),announcementRepo[i]);
        }
    }
    #endregion
    #region "Conversion"
    /// <summary>
    /// Resolves a code to text in three steps. First the given context's list is searched; if the
    /// code is there, its parallel string ID is looked up and localized. If not, and the context is
    /// not API_General, the same code is tried under API_General. Last comes the enum member name.
    /// Example: context API_Login (11) with a code listed only under context 1 gives the general
    /// text; with a code listed nowhere it gives resultCode.ToString(). The recursion ends because
    /// the second call passes API_General.
    /// </summary>
    public static string TranslateResultCodeToString( int context, ServerResult resultCode)
    {
        if( ServerResultByContext.ContainsKey(context) && ServerResultByContext[context].Contains(resultCode))
        {  
            // IndexOf returns the first match, so if a code appears twice in one context, the
            // string of its first row is used.
            int index = ServerResultByContext[context].IndexOf(resultCode);
            int repoStringID =  ServerResultStringIDByContext[context][index];
            return LanguageManager.ExtractFromLanguage(RepoManager.GetRepoDataTableList(RepoManager.Instance.ResultStringRepoID, repoStringID, "language")) ;
        }
        if(context != Instance.API_General )
            return TranslateResultCodeToString(Instance.API_General, resultCode);
        else
            return resultCode.ToString();
    }
    /// <summary>
    /// Fills the passed dataset with "context", "chatmsg" and "timerlength", and sometimes with
    /// extra keys copied from params. A message that does not begin with '{' is taken as plain
    /// text. Otherwise it is parsed as JSON with a required "id" and an optional "params" object.
    /// Known contexts get a localized template with '#' slots filled from params. For unknown
    /// contexts the params are copied through. Entries are written with Add, so the dataset should
    /// arrive without these keys.
    /// </summary>
    public static void TranslateAnnouncementCodeToString(ref DATASET announcementDataset, string message)
    {
        string formattedString = string.Empty;
        // Plain-text fallback: the raw message is shown under context "GENERAL" for a fixed
        // 10-second timer. A null message fails here on StartsWith.
        if(!message.StartsWith("{"))
        {
            announcementDataset.Add("context", "GENERAL");
            announcementDataset.Add("chatmsg", message);
            announcementDataset.Add("timerlength", 10);
            return;
        }
        string[] orderKeys = null;
        int repoID = 0;
        // "id" is read without a presence check, so an announcement JSON must carry it.
        DATASET announcementCode = JsonConvert.DeserializeObject<DATASET>(message);
        string context = announcementCode["id"].ToString();
        announcementDataset.Add("context", context);
        DATASET paramDS = null;
        if(announcementCode.ContainsKey("params"))
            paramDS = JsonConvert.DeserializeObject<DATASET>(announcementCode["params"].ToString());
        List<DATATABLE> msgList = null;
        if( AnnouncementByContext.ContainsKey(context))
            msgList = AnnouncementByContext[context].GetTableList("msgid");
        if(msgList != null){
            //Choose random string, since it support multi string;
            int randID = UnityEngine.Random.Range(0, msgList.Count);
            repoID = System.Convert.ToInt32( msgList[randID].GetValue("id"));
            formattedString = LanguageManager.ExtractFromLanguage(RepoManager.GetRepoDataTableList(RepoManager.Instance.AnnouncementStringRepoID, repoID, "language"));  
            List<DATATABLE> orderTables = AnnouncementByContext[context].GetTableList("order");
            if( orderTables != null){ 
                // The "order" table holds a comma-separated list of param names, such as
                // "heroId,roomId". After the loop below, each position holds the display text for
                // that name, and the array is substituted into the template in this order.
                orderKeys = LanguageManager.ExtractFromLanguage(orderTables).ToString().Split(',');
            }
            if(orderKeys != null && paramDS != null)
            {
                // Each key is replaced in place by its display value. A key that is missing from
                // params and is not "closeTime" keeps its raw name, and that name then appears in
                // the final text.
                for(int i=0; i<orderKeys.Length;i++)
                {
                    //Check Key
                    if( paramDS.ContainsKey(orderKeys[i]) )
                    {
                        if( orderKeys[i].CompareTo("roomId") == 0){
                            int roomid = System.Convert.ToInt32(paramDS["roomId"]);
                            // A room ID becomes the localized name of that PVP room.
                            orderKeys[i] = LanguageManager.ExtractFromLanguage( RepoManager.GetRepoDataTableList(RepoManager.Instance.PVPRoomRepoID, roomid, "name") );
                        }else if( orderKeys[i].CompareTo("stageId") == 0){
                            int levelID = System.Convert.ToInt32(paramDS["stageId"]);
                            int faction = System.Convert.ToInt32( RepoManager.GetRepoDataTableList(RepoManager.Instance.LevelRepoID, levelID, "faction") );
                            // A stage ID becomes the level name plus a 1-based stage number. Repo
                            // faction 0 selects HEAVEN and any other value HELL for the index
                            // lookup. Example: GetStageIndexByID returning 2 gives "LevelName 3".
                            orderKeys[i] = LanguageManager.ExtractFromLanguage( RepoManager.GetRepoDataTableList(RepoManager.Instance.LevelRepoID, levelID, "name"))+" "+(GameManager.GetStageIndexByID( levelID, ((faction ==0)?GAMEFACTION.HEAVEN : GAMEFACTION.HELL) )+1);                            
                        }else if( orderKeys[i].CompareTo("heroId") == 0){
                            int id = System.Convert.ToInt32(paramDS["heroId"]);
                            orderKeys[i] = LanguageManager.ExtractFromLanguage( RepoManager.GetRepoDataTableList(RepoManager.Instance.HeroRepoID, id, "name") );
                        }else if( orderKeys[i].CompareTo("donationId") == 0){
                            // The donation ID's value is not read; the slot becomes the localized
                            // offering name.
                            orderKeys[i] = LanguageManager.GetString(Instance.MSGID_OfferingName);
                        }else if( orderKeys[i].CompareTo("currencyType") == 0){
                            int currencyType = System.Convert.ToInt32(paramDS["currencyType"].ToString());
                            // Currency 0 shows the gem label; any other value shows the gold
                            // label.
                            orderKeys[i] = (currencyType== 0)? LanguageManager.GetString(Instance.MSGID_Gem) : LanguageManager.GetString(Instance.MSGID_Gold);
                        }
                        else if( orderKeys[i].CompareTo("faction") == 0){
                            int faction = System.Convert.ToInt32(paramDS["faction"].ToString());
                            // Faction 0 shows the heaven-level label; any other value shows the
                            // hell-level label.
                            orderKeys[i] = (faction == 0)?LanguageManager.GetString(Instance.MSGID_HeavLevel ): LanguageManager.GetString(Instance.MSGID_HellLevel);
                        }
                        else if( orderKeys[i].CompareTo("openTime") == 0){
                            // The time text is parsed, converted to UTC, then shown in the
                            // player's local time as a short time string. ToUniversalTime treats a
                            // DateTime of Unspecified kind as local time.
                            DateTime openTime = System.Convert.ToDateTime(paramDS["openTime"].ToString()).ToUniversalTime();
                            orderKeys[i] = Helper.ConvertToLocalTime( openTime ).ToShortTimeString();                                      
                        }
                        else if( orderKeys[i].CompareTo("nextOpenTime") == 0){
                            DateTime openTime = System.Convert.ToDateTime(paramDS["nextOpenTime"].ToString()).ToUniversalTime();
                            orderKeys[i] = Helper.ConvertToLocalTime( openTime ).ToShortTimeString();                                      
                        }
                        else if( orderKeys[i].CompareTo("activeDate") == 0){
                            DateTime openTime = System.Convert.ToDateTime(paramDS["activeDate"].ToString()).ToUniversalTime();
                            // Same conversion as the time fields, but only the short date is
                            // shown.
                            orderKeys[i] = Helper.ConvertToLocalTime( openTime ).ToShortDateString(); 
                        }
                        else if( orderKeys[i].CompareTo("bossId") == 0){
                            int bossId = System.Convert.ToInt32(paramDS["bossId"]);
                            orderKeys[i] = LanguageManager.ExtractFromLanguage( RepoManager.GetRepoDataTableList(RepoManager.Instance.BossRepoID, bossId, "bossname") );                            
                        }
                        else{
                            // Any other param present in the data is inserted as its plain
                            // ToString text.
                            orderKeys[i] = paramDS[orderKeys[i]].ToString();
                        }
                    }else{
                        // "closeTime" is not sent; it is derived from openTime plus duration in
                        // minutes. Example: openTime 20:00 UTC and duration 90 give 21:30 UTC,
                        // which is then shown as local time. If either input is missing, the slot
                        // keeps the text "closeTime".
                        if( orderKeys[i].CompareTo("closeTime") == 0 && paramDS.ContainsKey("openTime") && paramDS.ContainsKey("duration"))
                        {
                            DateTime openTime = System.Convert.ToDateTime(paramDS["openTime"].ToString()).ToUniversalTime();
                            int duration = System.Convert.ToInt32(paramDS["duration"]);
                            openTime = openTime.AddMinutes(duration);
                            orderKeys[i] = Helper.ConvertToLocalTime( openTime ).ToShortTimeString();                                      
                        }                
                    }
                          
                }
                // string.Split returns at least one element, so when order keys exist this list is
                // non-empty and the template substitution runs.
                List<string> orderKeyList = new List<string>(orderKeys);
                if (orderKeyList.Count > 0)
                    formattedString = LanguageManager.ReplaceCharWithString(formattedString, orderKeyList, '#');
            }
            // A context-level "duration" sets how long the announcement stays up. Otherwise the
            // 10-second default below applies.
            if(AnnouncementByContext[context].ContainsKey("duration")){
                announcementDataset.Add("timerlength", AnnouncementByContext[context]["duration"] );
            }
        }
        else if(paramDS!= null)
        {
            // With no template for the context, every param except "message" is copied into the
            // dataset as-is, and "message" becomes the shown text. A "timerlength" param therefore
            // overrides the default applied below.
            foreach(KeyValuePair<string, object> pair in paramDS){
                if(pair.Key.CompareTo("message") == 0){
                    formattedString = paramDS["message"].ToString();
                }
                else    
                    announcementDataset.Add(pair.Key, pair.Value); 
            }
            
        }
        // The 10-second default applies when neither the context template nor the copied params
        // set a timer.
        if(!announcementDataset.ContainsKey("timerlength")){
            announcementDataset.Add("timerlength", 10 );
        }        
        // chatmsg is the empty string when the context is unknown and params are missing or carry
        // no "message".
        announcementDataset.Add("chatmsg", formattedString);                
    }
    #endregion
    #region "API Methods" 
    /// <summary>
    /// Subscribes the static handlers to GameClientMgr's push notifications: disconnects, friend
    /// requests and responses, chat and room messages, hero unlocks, friend online and offline
    /// changes, player-stat updates, friend PvP invites, cancels and series resets, battle rewards
    /// and team events. It must run before the server starts sending, or those pushes have no
    /// handler here.
    /// </summary>
    public static void Init()
    {
        GameClientMgr.CallbackType type;
        
        #region "Static Listener"
        Debug.Log("Init Listening to GameClientMgr Events");
        
        // disconnect
        GameClientMgr.ListenToDisconnect(_onDisconnect); 
        
        // friends
        GameClientMgr.ListenToIncomingFriendRequest(_onFriendRequest);
        
        GameClientMgr.ListenToIncomingFriendReqAccept(_onFriendReqResponseAccept);
         
        GameClientMgr.ListenToIncomingFriendReqReject(_onFriendReqResponseReject);
    
        GameClientMgr.ListenToIncomingFriendRemove(_onFriendReqRemoval); 
             
        // chat 
        GameClientMgr.ListenToIncomingChatMessage(_onChatMessage); 
        
        GameClientMgr.ListenToIncomingRoomMessage(_onRoomMessage);
    
        // heroes
        GameClientMgr.ListenToIncomingUnlockHeroes(_onHeroUnlock);
    
        // friends status
        GameClientMgr.ListenToIncomingFriendOnline(_onFriendStatusChanged);
    
        // Online and offline notifications share one handler. It reads the new status from the
        // cached friend list, not from the notification.
        GameClientMgr.ListenToIncomingFriendOffline(_onFriendStatusChanged); 
        
        
        // when player stats are changed at server
        type = GameClientMgr.CallbackType.CBT_UPDATED_PLAYER_PROFILE;                
        // Each player-stat change type maps to a handler that raises its matching UI event on
        // success. The same local variable is reused for every registration.
        GameClientMgr.ListenToPlayerStatsChange(type, _onUpdatedPlayerProfile); 
               
        type = GameClientMgr.CallbackType.CBT_UPDATED_PLAYER_INFO;                
        GameClientMgr.ListenToPlayerStatsChange(type, _onUpdatedPlayerInfo); 
        
        type = GameClientMgr.CallbackType.CBT_UPDATED_PLAYER_HISTORY;                
        GameClientMgr.ListenToPlayerStatsChange(type,_onUpdatedPlayerHistory); 
        
        type = GameClientMgr.CallbackType.CBT_UPDATED_PLAYER_GAMEINFO;                
        GameClientMgr.ListenToPlayerStatsChange(type, _onUpdatedPlayerGameInfo); 
        
        type = GameClientMgr.CallbackType.CBT_UPDATED_PLAYER_USERINFO;                
        GameClientMgr.ListenToPlayerStatsChange(type, _onUpdatedPlayerUserInfo); 
        
        type = GameClientMgr.CallbackType.CBT_UPDATED_TEAM_MEMBERINFO;                
        GameClientMgr.ListenToPlayerStatsChange(type, _onUpdatedTeamMemberInfo); 
        
        
        // FPVP
        GameClientMgr.ListenToIncomingFriendPvpInvite(_onFriendPvpRequest);
        
        GameClientMgr.ListenToIncomingFriendPvpCancel(_onFriendPvpCancel);
        
        GameClientMgr.ListenToIncomingFriendPvpResetSeries(_onFriendPvpResetSeries);
        
        
        // battle reward                 
        GameClientMgr.ListenToIncomingBattleReward(_onBattleReward);
        
        // team
        GameClientMgr.ListenToIncomingTeamJoinAccept(_onIncomingTeamJoinAccept);
        
        GameClientMgr.ListenToIncomingTeamJoinReject(_onIncomingTeamJoinReject);
        
        GameClientMgr.ListenToIncomingTeamKick(_onIncomingTeamKick);
        
        GameClientMgr.ListenToIncomingTeamDisband(_onIncomingTeamDisband);
        
        GameClientMgr.ListenToIncomingTeamPromote(_onIncomingTeamPromote);
        
        #endregion
    }
    /// <summary>
    /// Asks GameClientMgr twice, once for the log line and once for the return value.
    /// </summary>
    public static bool HasLoginInfo()
    {
        Debug.Log("has login info: " + GameClientMgr.HasLoginInfo());
        return GameClientMgr.HasLoginInfo();
    }
    
    public static bool HasGuestLoginInfo()
    {
        return GameClientMgr.HasGuestLoginInfo();
    }
    
    public static bool IsLoggedInAsGuest()
    {
        return GameClientMgr.IsLoginAsGuest();
    }
    
    /// <summary>
    /// With the default false, a guest session does not count as logged in. Pass true to include
    /// guest accounts.
    /// </summary>
    public static bool IsLoggedIn(bool includeGuestAcct = false)
    {
        Debug.Log("is logged in: " + GameClientMgr.IsLogin(includeGuestAcct));
        return GameClientMgr.IsLogin(includeGuestAcct);
    }
      
    /*
     *   Automatically log in the latest account used
     */
    public static void AutoLogin(System.Action<DATASET> defferedCallback)
    {        
        UIManager.ShowLoading(true, false, LanguageManager.GetString(139));
        GameClientMgr.AutoLogin(_doneAutoLogin, defferedCallback);       
    }
        
    /// <summary>
    /// Same flow as AutoLogin for the stored guest account. Completion goes through
    /// _doneAutoLoginAsGuest, which uses the guest auto-login message context.
    /// </summary>
    public static void AutoLoginAsGuest(System.Action<DATASET> defferedCallback)
    {
        UIManager.ShowLoading(true, false, LanguageManager.GetString(139));
        GameClientMgr.AutoLoginAsGuest(_doneAutoLoginAsGuest, defferedCallback);       
    }
    
    /*  
     *  Input
     *      username (string)
     *      password (string)
     * 	Output
     * 		comparebool
     * 		message
     */    
    public static void Login(DATASET input)
    { 
    	System.Action<DATASET> callback = null;
        string username = string.Empty;
        string password = string.Empty;
        
        if( input.ContainsKey("username") )     username = (string)input["username"];        
        if( input.ContainsKey("password") )     password = (string)input["password"];
    	if( input.ContainsKey("callback") )     callback = (System.Action<DATASET>)input["callback"];          
        

        DATASET callbackResult = new DATASET();
        // No loading overlay is shown for these local failures, so there is nothing to hide.
        if(string.IsNullOrEmpty(username)) // inform client that they have to fill in username
        {
            callbackResult.Add("comparebool", false);
            callbackResult.Add("message", LanguageManager.GetString(Instance.MSGID_UsernameEmpty));   
            if(callback != null)  
                callback(callbackResult);                    
            return;
        }
        else if(string.IsNullOrEmpty(password)) // inform client that they have to fill in password
        {
            callbackResult.Add("comparebool", false);
            callbackResult.Add("message", LanguageManager.GetString(Instance.MSGID_PasswordEmtpy));
            if(callback != null)
                callback(callbackResult);        
            return;
        }  
        
        
        UIManager.ShowLoading(true, false, LanguageManager.GetString(139));
        // The UI delegate travels as the opaque parameter and comes back in _doneLogin, which
        // turns the overlay off.
        GameClientMgr.Login(username, password, _doneLogin, callback);
    }
    /*  
     *  Input
     *      username (string)
     *      password (string)
     * 	Output
     * 		comparebool
     * 		message
     */    
    public static void LoginGToken(DATASET input, System.Action<DATASET> callback)
    { 
        string username = string.Empty;
        string password = string.Empty;
        
        if( input.ContainsKey("username") )     username = (string)input["username"];        
        if( input.ContainsKey("password") )     password = (string)input["password"];
         
        DATASET callbackResult = new DATASET();
        if(string.IsNullOrEmpty(username)) // inform client that they have to fill in username
        {
            callbackResult.Add("comparebool", false);
            callbackResult.Add("message", LanguageManager.GetString(Instance.MSGID_UsernameEmpty));   
            if(callback != null)  
                callback(callbackResult);                    
            return;
        }
        else if(string.IsNullOrEmpty(password)) // inform client that they have to fill in password
        {
            callbackResult.Add("comparebool", false);
            callbackResult.Add("message", LanguageManager.GetString(Instance.MSGID_PasswordEmtpy));
            if(callback != null)
                callback(callbackResult);        
            return;
        }   
        
        UIManager.ShowLoading(true, false, LanguageManager.GetString(139));
        GameClientMgr.LoginUsingGToken(username, password, _doneLogin, callback);
    }
    
    /*  
     *  Intput
     *      username (string)
     *      password (string)
     *      nickname (string)   
     *      refererID (string)
     *      email    (string)
     *      
     *  Output
     *      comparebool
     *      message
     */    
    public static void Register(DATASET input)
    {   
    	System.Action<DATASET> callback = null;
        string username = string.Empty;
        string password = string.Empty;
        string refererID = string.Empty;
        string email = string.Empty;
        string nickname = string.Empty;
        
        if( input.ContainsKey("username") )     username = (string)input["username"];        
        if( input.ContainsKey("password") )     password = (string)input["password"];
        if( input.ContainsKey("nickname") )     nickname = (string)input["nickname"];
        if( input.ContainsKey("email") )     	email = (string)input["email"];
        if( input.ContainsKey("refererID") )    refererID = (string)input["refererID"];
    	if( input.ContainsKey("callback") )     callback = (System.Action<DATASET>)input["callback"];         
        
               
        UIManager.ShowLoading(true, false, LanguageManager.GetString(140));
        
        //if logged in and account is guest account, attempt to upgrade account
        if( GameClientMgr.IsLogin(true) && GameClientMgr.GetMyUserInfo().AccountType == AccountType.GUEST)
        {
            Debug.Log("Upgrade account");    	
            GameClientMgr.UpgradeGuestAcc(username, password, refererID, email, _doneRegister, callback);
        }
        else
        {
            GameClientMgr.Register(username, password, refererID, email, nickname, _doneRegister, callback);
        }
    }
    /*  
     *  Intput
     *      nickname (string)  
     *      
     *  Output
     *      comparebool
     *      message
     */  
    public static void RegisterAsGuest(DATASET input)
    {
        Debug.Log("RegisterAsGuest");
        System.Action<DATASET> callback = null;
        string nickname = string.Empty; 
        if( input.ContainsKey("callback") )     callback = (System.Action<DATASET>)input["callback"];         
        if( input.ContainsKey("nickname") )     nickname = (string)input["nickname"];         
        
        DATASET callbackResult = new DATASET();
        if(string.IsNullOrEmpty(nickname)) // inform client that they have to fill in player name
        {
            callbackResult.Add("comparebool", false);
            callbackResult.Add("message", LanguageManager.GetString(Instance.MSGID_PlayerNameEmtpy));
            if(callback != null)
                callback(callbackResult);        
            return;
        } 
        UIManager.ShowLoading(true, false, LanguageManager.GetString(141));
        GameClientMgr.RegisterAsGuest(nickname, _doneRegisterAsGuest, callback);
    }
    
    /*  
     *  Intput
     *      username (string)
     *      password (string)
     *      nickname (string)
     *      refererID (string)
     *      email    (string)
     *  Output
     *      comparebool
     *      message
     */   
    public static void RegisterGTokenAccount(DATASET input)
    {   
    	System.Action<DATASET> callback = null;
        string username = string.Empty;
        string password = string.Empty;
        string refererID = string.Empty;
        string email = string.Empty;
        string nickname = string.Empty;
        
        if( input.ContainsKey("username") )     username = (string)input["username"];        
        if( input.ContainsKey("password") )     password = (string)input["password"];
        if( input.ContainsKey("nickname") )     nickname = (string)input["nickname"];
        if( input.ContainsKey("email") )     	email = (string)input["email"];
        if( input.ContainsKey("refererID") )    refererID = (string)input["refererID"];
    	if( input.ContainsKey("callback") )     callback = (System.Action<DATASET>)input["callback"];         

        UIManager.ShowLoading(true, false, LanguageManager.GetString(140));
        GameClientMgr.RegisterGTokenAccount(username, password, refererID, email, nickname, _doneRegisterGToken, callback);
    }
    /// <summary>
    /// Unlike Register, this calls UpgradeGuestAcc without checking the current account type. It
    /// shares _doneRegister for completion.
    /// </summary>
    public static void UpgradeGuestAccount(DATASET input)
    {
        System.Action<DATASET> callback = null;
        string  username = string.Empty,
                password = string.Empty,
                refererID = string.Empty,
                email = string.Empty;
        
        if( input.ContainsKey("username") )     username = (string)input["username"];        
        if( input.ContainsKey("password") )     password = (string)input["password"];
        if( input.ContainsKey("email") )     	email = (string)input["email"];
        if( input.ContainsKey("refererID") )    refererID = (string)input["refererID"];
    	if( input.ContainsKey("callback") )     callback = (System.Action<DATASET>)input["callback"]; 
        
        UIManager.ShowLoading(true, false, LanguageManager.GetString(142));   
        GameClientMgr.UpgradeGuestAcc(username, password, refererID, email, _doneRegister, callback);
    }
    /// <summary>
    /// Clears every stored credential kind (actual, guest, token and Facebook) before the normal
    /// logout, so the stored-login checks in this class no longer have an account to offer.
    /// </summary>
    public static void Logout(DATASET input)
    {
        ClearLoginData();       	
    	LogoutWithoutClearing(input);
    }
    
    /// <summary>
    /// Logs out locally and reports success to the callback at once, in the same call, without
    /// waiting on the server. Stored credentials are kept.
    /// </summary>
    public static void LogoutWithoutClearing(DATASET input)
    {
        System.Action<DATASET> callback = null;
    	if( input.ContainsKey("callback") )     callback = (System.Action<DATASET>)input["callback"];     
        	
        Debug.Log("logout");
    	GameClientMgr.Logout();
        // clear variables
    	PlayerManager.DoneLogout();
    	
        DATASET callbackResult = new DATASET();
    	callbackResult.Add("comparebool", true);
        callbackResult.Add("message", LanguageManager.GetString(Instance.MSGID_Success));
        
    	if(callback != null)
    		callback(callbackResult); 
    }
    
    public static void ClearLoginData(){
    	GameClientMgr.ClearActualAcc();
    	GameClientMgr.ClearGuestAcc();    	
        GameClientMgr.ClearGTokenAcc();
        GameClientMgr.ClearFacebookAcc();
    }
    
    /*  
     *  Intput
     *  	password (string)
     *      newemail (string)     
     *      
     *  Output
     *      comparebool
     *      message
     */  
    public static void ChangeEmail(DATASET input)
    { 
        System.Action<DATASET> callback = null;
        string password = string.Empty;
        string newEmail = string.Empty;
        
        if( input.ContainsKey("password") ) password = (string)input["password"];
        if( input.ContainsKey("newemail") ) newEmail = (string)input["newemail"];
    	if( input.ContainsKey("callback") ) callback = (System.Action<DATASET>)input["callback"];        
        
        DATASET callbackResult = new DATASET();
        if(string.IsNullOrEmpty(password)) // inform client that they have to fill in password
        {
            callbackResult.Add("comparebool", false);
            callbackResult.Add("message", LanguageManager.GetString(Instance.MSGID_PasswordEmtpy));
            if(callback != null)
                callback(callbackResult);        
            return;
        }  
        else if(string.IsNullOrEmpty(newEmail)) // inform client that they have to fill in email
        {
            callbackResult.Add("comparebool", false);
            callbackResult.Add("message", LanguageManager.GetString(Instance.MSGID_NewEmailEmpty));
            if(callback != null)
                callback(callbackResult);        
            return;
        }       
        
        UIManager.ShowLoading(true, false, LanguageManager.GetString(143));
        GameClientMgr.ChangeEmail(password, newEmail, _doneChangeEmail, callback); 
    }

    /*  
     *  Intput
     *      None
     *      
     *  Output
     *      comparebool
     *      message
     */  
    public static void VerifyEmail(DATASET input)
    {
        Debug.Log("Attempt to verify EMAIL");
        System.Action<DATASET> callback = null;
        
    	if( input.ContainsKey("callback") ) callback = (System.Action<DATASET>)input["callback"];        
        
        UIManager.ShowLoading(true, false, LanguageManager.GetString(144));
        GameClientMgr.VerifyEmail(_doneVerifyEmail, callback); 
    }
    
    /*  
     *  Intput
     *      oldpass (string)
     *      newpass (string)
     *      newpass1 (string)  
     *      
     *  Output
     *      comparebool
     *      message
     */  
    public static void ChangePassword(DATASET input)
    { 
    	System.Action<DATASET> callback = null;
        string oldPass = string.Empty;
        string newPass = string.Empty;
        string newPass1 = string.Empty;
        
        if( input.ContainsKey("oldpass") )  oldPass = (string)input["oldpass"];
        if( input.ContainsKey("newpass") )  newPass = (string)input["newpass"];
        if( input.ContainsKey("newpass1") ) newPass1 = (string)input["newpass1"];
    	if( input.ContainsKey("callback") ) callback = (System.Action<DATASET>)input["callback"];        
        
        DATASET callbackResult = new DATASET();
        if(string.IsNullOrEmpty(oldPass)) // inform client that they have to fill in old password
        {
            callbackResult.Add("comparebool", false);
            callbackResult.Add("message", LanguageManager.GetString(Instance.MSGID_OldPasswordEmpty));
            if(callback != null)
                callback(callbackResult);        
            return;
        }  
        else if(string.IsNullOrEmpty(newPass)) // inform client that they have to fill in new password
        {
            callbackResult.Add("comparebool", false);
            callbackResult.Add("message", LanguageManager.GetString(Instance.MSGID_NewPasswordEmpty));
            if(callback != null)
                callback(callbackResult);        
            return;
        }    
        else if(string.Compare(newPass, newPass1) !=0 ) // neww passwords didn't match
        {
            callbackResult.Add("comparebool", false);
            callbackResult.Add("message", LanguageManager.GetString(Instance.MSGID_NewPasswordMismatch));
            if(callback != null)
                callback(callbackResult);        
            return;
        }
        
        UIManager.ShowLoading(true, false, LanguageManager.GetString(145));
        GameClientMgr.ChangePassword(oldPass, newPass, _doneChangePassword, callback); 
    }
    /*  
     *  Intput
     *      newname (string)
     *      
     *  Output
     *      comparebool
     *      message
     */     
    public static void ChangeNickName(DATASET input, System.Action<DATASET> callback)
    {
        string newName = string.Empty;

        if( input.ContainsKey("newname") )      newName = (string)input["newname"];
         
        GameClientMgr.ChangeNickname(newName, _doneChangeNickName, callback); 
    }
    /// <summary>
    /// Shows the completion pattern that most handlers below repeat. parm is the UI delegate passed
    /// in with the request and may be null. The result becomes "comparebool", true only for
    /// ServerResult.Success. "message" is the result code translated under this request's context,
    /// so success text also comes from the repo.
    /// </summary>
    private static void _doneChangeNickName(ServerResult result, object obj, object parm = null)
    {
        System.Action<DATASET> callback = null;
        if (parm != null)
        {
            callback = (System.Action<DATASET>)parm;
        }

        if (result == ServerResult.Success)
        {
            if (callback != null)
            {
                DATASET returnDs = new DATASET();
                returnDs.Add("comparebool", true);
                returnDs.Add("message", TranslateResultCodeToString(Instance.API_Change_Nickname, result));
                callback(returnDs);
            }
        }
        else
        {
            if (callback != null)
            {
                DATASET returnDs = new DATASET();
                returnDs.Add("comparebool", false);
                returnDs.Add("message", TranslateResultCodeToString(Instance.API_Change_Nickname, result));
                callback(returnDs);
            }
        }
    }
    /// <summary>
    /// Does nothing when "id" is missing, so the callback is not called in that case. The ID is
    /// taken through ToString and int.Parse, which accepts a boxed number or numeric text but
    /// throws on anything else.
    /// </summary>
    public static void ChangePortrait(DATASET data, System.Action<DATASET> defferedCallback)
    {
        Debug.Log("ChangePortrait");    
        if(data.ContainsKey("id"))           
        {   
            int portrait_id = int.Parse(data["id"].ToString());  
            Debug.Log("ChangePortrait: "+portrait_id);
            UIManager.ShowLoading(true, false, LanguageManager.GetString(146));
            GameClientMgr.ChangePortrait(portrait_id, _doneChangePortrait, defferedCallback);
        }
    }
    /// <summary>
    /// Same pattern as _doneChangeNickName with the portrait context. It also turns off the overlay
    /// that ChangePortrait turned on.
    /// </summary>
    private static void _doneChangePortrait(ServerResult result, object obj, object parm)
    {   
        System.Action<DATASET> callback = null;
        if (parm != null)
        {
            callback = (System.Action<DATASET>)parm;
        }

        if (result == ServerResult.Success)
        {
            if (callback != null)
            {
                DATASET returnDs = new DATASET();
                returnDs.Add("comparebool", true);
                returnDs.Add("message", TranslateResultCodeToString(Instance.API_Change_Portrait, result));
                callback(returnDs);
            }
        }
        else
        {
            if (callback != null)
            {
                DATASET returnDs = new DATASET();
                returnDs.Add("comparebool", false);
                returnDs.Add("message", TranslateResultCodeToString(Instance.API_Change_Portrait, result));
                callback(returnDs);
            }
        }
        
        UIManager.ShowLoading(false, false, string.Empty); 
    }

    /*  
     *  Intput
     *      username (string)
     *      
     *  Output
     *      comparebool
     *      message
     */     
    public static void ResetPassword(DATASET input, System.Action<DATASET> callback)
    { 
        string username = string.Empty;

        if( input.ContainsKey("username") ) 
            username = (string)input["username"];
        
        UIManager.ShowLoading(true, false, LanguageManager.GetString(145));
        GameClientMgr.ResetPassword(username, _doneResetPassword, callback); 
    }
    private static void _doneResetPassword(ServerResult result, object obj, object parm = null)
    {   
        System.Action<DATASET> callback = null;
        if (parm != null)
        {
            callback = (System.Action<DATASET>)parm;
        }

        if (result == ServerResult.Success)
        {
            if (callback != null)
            {
                DATASET returnDs = new DATASET();
                returnDs.Add("comparebool", true);
                returnDs.Add("message", TranslateResultCodeToString(Instance.API_Reset_Password, result));
                callback(returnDs);
            }
        }
        else
        {
            if (callback != null)
            {
                DATASET returnDs = new DATASET();
                returnDs.Add("comparebool", false);
                returnDs.Add("message", TranslateResultCodeToString(Instance.API_Reset_Password, result));
                callback(returnDs);
            }
        }
        
        UIManager.ShowLoading(false, false, string.Empty); 
    }
    /*
     *  Input
     *      keyword (string)
     *  Output
     *      comparebool
     *      message
     *      list    {
     *                  UID
     *                  battletag
     *              }
     */
    public static void SearchForUser(DATASET input)
    { 
    	System.Action<DATASET> callback = null;
    	string keyword = string.Empty;  
    	
    	if(input.ContainsKey("keyword")) keyword = (string)input["keyword"];   
    	if( input.ContainsKey("callback") ) callback = (System.Action<DATASET>)input["callback"];      

        UIManager.ShowLoading(true, false, LanguageManager.GetString(147));
        GameClientMgr.SearchUser( keyword, _doneSearchForUser, callback);

    }
    /*  
     *  Input
     *      chatmsg (string)
     *  Output
     *      comparebool
     *      message
     */       
    public static void SendChatMessage(DATASET input)
    {   System.Action<DATASET> callback = null;
    	long uid = 0;
    	string chatmsg = string.Empty;
    	 
        if( input.ContainsKey("chatmsg") )      chatmsg = (string)input["chatmsg"];
        if( input.ContainsKey("callback") )     callback = (System.Action<DATASET>)input["callback"];   
    	if( input.ContainsKey("UID") )			uid = long.Parse(input["UID"].ToString());
        
        DATASET callbackResult = new DATASET();
        if(string.IsNullOrEmpty(chatmsg)) // dont send empty message
        {
            callbackResult.Add("comparebool", true);
            if(callback != null)
                callback(callbackResult);        
            return;
        } 
		GameClientMgr.SendChatMessage(uid, chatmsg, _doneSendChatMsg, callback );   
    }
    /*  
     *  Input
     *      None
     *  Output
     *      comparebool
     *      message
     *      list    { id
     *                  roomname
	 *                  playercount
	 *                  roomstatus
     *              }
     */       
    public static void GetPvpRoomsData(DATASET input)
    {          
        GameClientMgr.GetPvpRooms(_doneGetPvpRoomsData, input);  
    }
    /// <summary>
    /// On success, finds the room whose RoomTypeId equals the requested "id" (0 when absent) and
    /// writes its live fields into the same dataset. A "popupid" opens that popup with the dataset;
    /// otherwise a "callback" in the dataset receives it. On failure neither happens; only the
    /// overlay is hidden.
    /// </summary>
    private static void _doneGetPvpRoomsData(ServerResult result, object obj, object parm = null)
    {
        if( result == ServerResult.Success )
        {            
            DATASET dataset = (DATASET)parm;
            List<RoomEntry> roomList = (List<RoomEntry>)obj;        
            
            int roomId = 0;
            if( dataset.ContainsKey("id") ){
                roomId = System.Convert.ToInt32(dataset["id"]);
            }
            
            // List.Find returns the first match, or null when no room has that type, in which case
            // no room fields are added.
            RoomEntry roomInfo = roomList.Find( delegate(RoomEntry x) 
            {
                return x.RoomTypeId == roomId;
            });
            
            if(roomInfo != null)
            {     
                _ConvertRoomInfoToDATASET(ref roomInfo, ref dataset); 
                            
            }
            
            int popupId = 0;
            if( dataset.ContainsKey("popupid") )
            {
                popupId = int.Parse(dataset["popupid"].ToString());
                UIActionManager.ShowPopup(popupId, dataset);
            }
            else if( dataset != null && dataset is DATASET && dataset.ContainsKey("callback") )
            {
                System.Action<DATASET> callback = null;
                callback = (System.Action<DATASET>)dataset["callback"];
                
                if(callback != null)
                    callback(dataset);
            }
        }
        UIManager.ShowLoading(false, false, string.Empty); 
    }
    /*  
     *  Input
     *      leaderboardtype (int)
     *      roomtype (int)
     *                  roomtype
	 *                              (1)Client.Model.Statistics.Enums.RoomType.NORMAL
	 *                  roomtype    (2)Client.Model.Statistics.Enums.RoomType.Ranked
	 *                              (4)Client.Model.Statistics.Enums.RoomType.Normal2
     *                              
     *  Output
     *      comparebool
     *      message
     *      list    { index
     *                  rank
     *                  nickname
	 *                  win
	 *                  loss
	 *                  netwin
	 *                  rankchange }
     */       
    public static void GetLeaderboard(DATASET input)
    {   
        //result will be passed on the leaderboard manager through the distributed dataset
        Instance.StartCoroutine("_getLeaderboard", input);          
    }
    /// <summary>
    /// Reads the leaderboard and room types, 0 when absent, and the reply delegate. The body
    /// finishes in one step, because yield break follows the request.
    /// </summary>
    private System.Collections.IEnumerator _getLeaderboard(DATASET input)
    {
        System.Action<DATASET> callback = null;       
        int leaderboardType = 0;
        if( input.ContainsKey("leaderboardtype") )
        {
            leaderboardType = System.Convert.ToInt32(input["leaderboardtype"]);       
        }
        int roomType = 0;
        if( input.ContainsKey("roomtype") )     
        {
           roomType = System.Convert.ToInt32(input["roomtype"]);        
        } 
        if( input.ContainsKey("callback") ) 
        {
           callback = (System.Action<DATASET>)input["callback"];   
        }          
        GameClientMgr.GetLeaderboard(leaderboardType, roomType, _doneGetLeaderboard, callback);
        
       
        yield break;
        
    }
    // input->dataset{month, year, roomtype}
    public static void GetLeaderboard_Month(DATASET input)
    {
        System.Action<DATASET> callback = null;
        
        int year    = 2015;          
        if( input.ContainsKey("year") )         
            year = System.Convert.ToInt32(input["year"]);    
            
        int month   = 7;
        if( input.ContainsKey("month") )         
            month = System.Convert.ToInt32(input["month"]);  
        
        int roomType     = 0;
        if( input.ContainsKey("roomtype") )         
            roomType     = System.Convert.ToInt32(input["roomtype"]);  
        
        if( input.ContainsKey("callback") ) 
           callback = (System.Action<DATASET>)input["callback"];   
           
        Debug.Log("Get leaderboard: "+month+" : "+year+" : "+roomType);
        GameClientMgr.GetLeaderboard_Month(month, year, roomType, _doneGetLeaderboard, callback);
    }
    
    /// <summary>
    /// Requests the friends board. _doneGetLeaderboard_Friend re-sorts it by rank and numbers the
    /// rows by position.
    /// </summary>
    public static void GetLeaderboard_Friend(DATASET input)
    {
        System.Action<DATASET> callback = null;
        
        if( input.ContainsKey("callback") ) 
            callback = (System.Action<DATASET>)input["callback"];
            
        GameClientMgr.GetLeaderboard_Friend( _doneGetLeaderboard_Friend, callback);
    }
    
    /// <summary>
    /// With UID 0 nothing is fetched. The input is filled with portrait 0's sprite and the same
    /// default text for nickname and battletag, and its "callback" is called at once. Any other UID
    /// starts a profile request whose handler adds the profile fields and then opens "popupid" or
    /// calls "callback". The input is written with Add on the offline path, so it should not
    /// already hold these keys.
    /// </summary>
    public static void GetPlayerProfileInfo(DATASET input)
    {
        long uid = 0;
        
        if( input.ContainsKey("UID") )         
            uid = System.Convert.ToInt64(input["UID"]);   
        
        System.Action<DATASET> callbackResult = null;     
        if(uid == 0)//use default info offline
        {
            List<DATASET> portraitDataset = RepoManager.GetRepoData(RepoManager.Instance.PortraitRepoID, 0);
            
            if(portraitDataset.Count > 0 && portraitDataset[0].ContainsKey("sprite"))                      
                input.Add("sprite", portraitDataset[0]["sprite"]);
            
            input.Add("nickname", LanguageManager.GetString(204));
            input.Add("battletag", LanguageManager.GetString(204));
            
            if(input.ContainsKey("callback"))
            {
                callbackResult = (System.Action<DATASET>)input["callback"];
                callbackResult(input);
            }
        }
        else//get from server
        {
            UIManager.ShowLoading(true, false, LanguageManager.GetString(148));
            GameClientMgr.GetUserInfo(uid, GameClientMgr.CallbackType.CBT_GET_USER_PROFILE, _onGetFriendProfileInfo, input);          
        }
    }
    
    
    /// <summary>
    /// Unlike GetPlayerProfileInfo, there is no UID-0 shortcut, and a history request is made for
    /// whatever UID is given.
    /// </summary>
    public static void GetPlayerHistoryRec(DATASET input)
    {
        long uid = 0;
        
        if( input.ContainsKey("UID") )         
            uid = System.Convert.ToInt64(input["UID"]);   

        UIManager.ShowLoading(true, false, LanguageManager.GetString(148));
        GameClientMgr.GetUserInfo(uid, GameClientMgr.CallbackType.CBT_GET_USER_HISTORY, _onGetFriendHistoryRecord, input); 
    }
    
    public static void FlushFriendEvents()
    {
        GameClientMgr.FlushFriendEvents();
    }
    
    /// <summary>
    /// Builds one dataset per non-null cached friend with "UID", "newmessage" and the profile
    /// fields. Friends come ordered with online ones before offline ones, each group by nickname.
    /// </summary>
    public static List<DATASET> GetMyFriends()
    {
        List<DATASET> list = new List<DATASET>();
        List<ProfileInfo> friendList = new List<ProfileInfo>();
        
        Dictionary<long, ProfileInfo> dicFriendList = GameClientMgr.GetFriendList(); 
        
        foreach (KeyValuePair<long, ProfileInfo> entry in dicFriendList) 
        { 
            if(entry.Value != null)
               friendList.Add(entry.Value);
        }
        
        // Online beats any other status; otherwise nicknames decide. Example: Ann offline, Cid
        // online, Bob online sorts as Bob, Cid, Ann.
        friendList.Sort( delegate(ProfileInfo a, ProfileInfo b){
            if( a.Status == UserStatus.ONLINE && b.Status != UserStatus.ONLINE )
                return -1;
            if( b.Status == UserStatus.ONLINE && a.Status != UserStatus.ONLINE )
                return 1;
                
            return a.Nickname.CompareTo(b.Nickname);
        });
        
        for(int i=0;i<friendList.Count;i++)
        {    
            DATASET dataset = new DATASET();
            if( friendList[i] != null)
            {
                dataset.Add("UID", friendList[i].UId);
                dataset.Add("newmessage", GameClientMgr.IsNewChatMsg(friendList[i].UId));                
                _ConvertProfileInfoToDATASET(friendList[i], ref dataset);
                list.Add(dataset);
            }
        }
        return list;
    }
    
    
    /// <summary>
    /// Writes through the indexer, so existing keys are overwritten instead of causing an error.
    /// "sprite" is set only when the portrait repo has a row with one; otherwise any earlier sprite
    /// stays.
    /// </summary>
    private static void _ConvertProfileInfoToDATASET(ProfileInfo profileInfo, ref DATASET friendDataset)
    {
        List<DATASET> portraitDataset = RepoManager.GetRepoData(RepoManager.Instance.PortraitRepoID, profileInfo.Portrait);
        
        if(portraitDataset.Count > 0 && portraitDataset[0].ContainsKey("sprite"))                      
            friendDataset["sprite"] = portraitDataset[0]["sprite"]; 

        
        friendDataset["nickname"] = profileInfo.Nickname;
        friendDataset["battletag"] = profileInfo.BattleTag;
        friendDataset["online"] = profileInfo.Status == UserStatus.ONLINE;
        friendDataset["portraitid"] = profileInfo.Portrait;
    }
    
    private static void _ConvertHistoryRecToDATASET(ref HistoryRecord historyRec, ref DATASET friendDataset)
    {
        friendDataset["heavenlevel"] = historyRec.HeavenLevel;
        friendDataset["helllevel"] = historyRec.HellLevel;
    }
    
    /// <summary>
    /// Adds the live player count and a display count padded by a random amount between the repo's
    /// min_inflate and max_inflate, both 0 when the room row or key is missing. Also adds the
    /// skip-hero-check flag and an open or close countdown.
    /// </summary>
    private static void _ConvertRoomInfoToDATASET(ref RoomEntry roomInfo, ref DATASET roomInfoDataset)
    {
        roomInfoDataset["playercount"] = roomInfo.PlayerCount;
            
        //inflated number of players
        int min_inflate = 0;
        int max_inflate = 0;
        
        DATATABLE roomTypeInfo = null;
        roomTypeInfo = RepoManager.GetRepoDataTable(RepoManager.Instance.PVPRoomRepoID, roomInfo.RoomTypeId);
        if(roomTypeInfo != null)
        {
            if( roomTypeInfo.ContainsKey("min_inflate") )
                min_inflate = System.Convert.ToInt32(roomTypeInfo.GetValue("min_inflate"));
            if( roomTypeInfo.ContainsKey("max_inflate") )
                max_inflate = System.Convert.ToInt32(roomTypeInfo.GetValue("max_inflate"));
        } 
        // Example: 12 real players with min_inflate 5 and max_inflate 10 show 12 plus whatever
        // GetRandomIntStatic returns for that range. With both bounds 0 the helper is called with
        // (0, 0).
        roomInfoDataset["inflateplayercount"] = roomInfo.PlayerCount + UIActionRandom.GetRandomIntStatic(min_inflate, max_inflate);
        
        //room skipheroCheck
        roomInfoDataset["skipherocheck"] = roomInfo.SkipHeroCheck;
                
        //room time
        DateTime openTime = roomInfo.OpenTime.ToUniversalTime();
        // The room is open until openTime plus OpenDuration minutes. Example: opened at 10:00 UTC
        // for 60 minutes with server time 10:30 gives closeTime 11:00, so the status is "closing",
        // comparebool is true and the timer is 1800 seconds.
        DateTime closeTime = openTime.AddMinutes(roomInfo.OpenDuration);
        TimeSpan elapsedTime = new TimeSpan();
            
        if( closeTime > GameClientMgr.GetServerTime() )
        {               
            roomInfoDataset["roomstatus"] = LanguageManager.GetString(Instance.MSGID_RoomClosing);
            roomInfoDataset["comparebool"] = true;
            elapsedTime = _CalculateRemainingTime(closeTime);
        }
        else
        {      
            // Once the room has closed, the countdown targets the next opening, built from
            // NextOpenTime and NextOpenDuration when the server sent one.
            if( roomInfo.NextOpenTime != null) 
            {
                openTime = System.Convert.ToDateTime(roomInfo.NextOpenTime ).ToUniversalTime();
                closeTime = openTime.AddMinutes(roomInfo.NextOpenDuration);
                Debug.Log(" new OT: "+openTime.ToLongTimeString()+" CT: "+closeTime.ToLongTimeString()+" ST: "+GameClientMgr.GetServerTime().ToLongTimeString());
            }
            elapsedTime = _CalculateRemainingTime(openTime);         
            roomInfoDataset["roomstatus"] = LanguageManager.GetString(Instance.MSGID_RoomOpening);
            roomInfoDataset["comparebool"] = false;
        }
        
        // Remaining time in seconds, as a double from TotalSeconds.
        roomInfoDataset["timerlength"] = elapsedTime.TotalSeconds;
        roomInfoDataset["opentime"] = openTime.ToShortTimeString();
        roomInfoDataset["closetime"] = closeTime.ToShortTimeString();
        // "opentime" and "closetime" hold the UTC times; the "local" variants pass through
        // Helper.ConvertToLocalTime first.
        roomInfoDataset["localopentime"] = Helper.ConvertToLocalTime(openTime).ToShortTimeString();
        roomInfoDataset["localclosetime"] = Helper.ConvertToLocalTime(closeTime).ToShortTimeString();
    }
    
    /// <summary>
    /// Copies the stored active donation into the dataset, or writes nothing when none is stored.
    /// percentage is a float fraction: 250 collected of 1000 expected gives 0.25. Float division by
    /// a zero ExpectedAmount gives Infinity or NaN, not an exception.
    /// </summary>
    private static void _ConvertDonationInfoToDATASET(ref DATASET donationInfoDataset)
    {
        if(StoredActiveDonation != null)
        {
            TimeSpan elapsedTime = new TimeSpan();
            donationInfoDataset["id"]                   = StoredActiveDonation.Id;
            donationInfoDataset["expectedAmount"]       = StoredActiveDonation.ExpectedAmount;
            donationInfoDataset["currentAmount"]        = StoredActiveDonation.CurrentAmount;
            donationInfoDataset["percentage"]           = (float)StoredActiveDonation.CurrentAmount/(float)StoredActiveDonation.ExpectedAmount;
            donationInfoDataset["status"]               = (int)StoredActiveDonation.Status;
            donationInfoDataset["currency"]             = StoredActiveDonation.Currency;
            donationInfoDataset["rewardType"]           = StoredActiveDonation.RewardType;

            // A succeeded donation grants a doubled reward. The label "x2" goes under the key that
            // matches its reward type; other reward types get no modifier key.
            if (StoredActiveDonation.Status == DonationRewardStatus.SUCCEEDED) 
            {
                //assign boost
                switch(StoredActiveDonation.RewardType)
                {
                case RewardType.EXP:
                    donationInfoDataset["pvp_expmodifer"] = "x2";
                    break;
                case RewardType.GEM:
                    donationInfoDataset["pvp_gemmodifer"] = "x2";
                    break;
                case RewardType.GOLD:
                    donationInfoDataset["pvp_goldmodifer"] = "x2";
                    break;
                }   
            } 
            
            // The countdown target depends on status. NEW counts to EndTime. IN_PROGRESS counts to
            // ActiveTime. SUCCEEDED counts to ActiveTime plus Duration hours, so active at 12:00
            // with Duration 24 ends at 12:00 the next day. Any other status, or a missing time,
            // leaves timerlength at 0.
            if (StoredActiveDonation.Status == DonationRewardStatus.NEW)
            {
                //bout to start, endTime
                if( StoredActiveDonation.EndTime != null)
                {  
                    elapsedTime = _CalculateRemainingTime(StoredActiveDonation.EndTime.Value.ToUniversalTime());  
                    
                }     
            } 
            else if (StoredActiveDonation.Status == DonationRewardStatus.IN_PROGRESS)
            {
                //ongoing activeTime + Duration
                if( StoredActiveDonation.ActiveTime != null)
                {  
                    elapsedTime = _CalculateRemainingTime(StoredActiveDonation.ActiveTime.Value.ToUniversalTime());           
                    
                }
            }   
            else if (StoredActiveDonation.Status == DonationRewardStatus.SUCCEEDED)
            {
                //bout to end, endTime
                if( StoredActiveDonation.ActiveTime != null)
                {  
                    DateTime endTime = StoredActiveDonation.ActiveTime.Value.AddHours(StoredActiveDonation.Duration);
                    elapsedTime = _CalculateRemainingTime(endTime.ToUniversalTime());                     
                    
                }
            }
            donationInfoDataset["timerlength"] = elapsedTime.TotalSeconds;
        }
    }
    
    /// <summary>
    /// Positive while dueTime lies ahead of the server clock, negative once it has passed. Example:
    /// due 15:00:00 UTC with server time 14:58:30 UTC gives 90 seconds.
    /// </summary>
    public static TimeSpan _CalculateRemainingTime(DateTime dueTime)
    {        
         return dueTime.Subtract(GameClientMgr.GetServerTime().ToUniversalTime());  
    }
    
    /// <summary>
    /// One entry per saved deck, keyed "name", in the dictionary's enumeration order. A deck's
    /// faction label and "factiontype" come from the hero repo row of its first selected hero.
    /// Empty decks, or decks whose first hero is not in the repo, carry only the name.
    /// </summary>
    public static List<DATASET> GetSavedDeck()
    {
        List<DATASET> list = new List<DATASET>();
            
        Dictionary<string, Deck> dicSavedDeckList = GameClientMgr.GetMyGameInfo().HeroesDeck;
        
        foreach (KeyValuePair<string, Deck> entry in dicSavedDeckList) 
        {             
            DATASET dataset = new DATASET();
            dataset.Add("name", entry.Key);
            
            if(entry.Value.SelectedHeroes.Count > 0)
            {
                List<DATASET> heroDs = RepoManager.GetRepoData(RepoManager.Instance.HeroRepoID, entry.Value.SelectedHeroes[0]);
                if(heroDs.Count > 0)
                {
                    if(heroDs[0].ContainsKey("factionname"))
                        dataset.Add("faction", LanguageManager.ExtractFromLanguage( heroDs[0].GetTableList("factionname") ));
                    if(heroDs[0].ContainsKey("faction"))
                        dataset.Add("factiontype", System.Convert.ToInt32(heroDs[0]["faction"]));
                }
            }
            list.Add(dataset);
        }
        return list;
    }
    
    /// <summary>
    /// Returns the hero repo rows of the named deck, but only when its faction is HEAVEN or HELL
    /// and equals the player's current faction; otherwise the list is empty. Hero IDs missing from
    /// the repo are skipped, so the result can be shorter than the deck.
    /// </summary>
    public static List<DATASET> GetSavedDeckByName(string deckName)
    {
        List<DATASET> output = new List<DATASET>();
        
        Dictionary<string, Deck> dicSavedDeckList = GameClientMgr.GetMyGameInfo().HeroesDeck;
        
        if(dicSavedDeckList.ContainsKey(deckName))
        {      
            GAMEFACTION faction = GAMEFACTION.NONE;
        
            switch(dicSavedDeckList[deckName].Faction)
            {
            case Faction.HEAVEN:
                faction = GAMEFACTION.HEAVEN;
                break;
            case Faction.HELL:
                faction = GAMEFACTION.HELL;
                break;
            }
            if(faction != GAMEFACTION.NONE && faction == PlayerManager.Faction)
            {
                for(int i = 0; i< dicSavedDeckList[deckName].SelectedHeroes.Count; i++)
                {
                    List<DATASET> heroDs = RepoManager.GetRepoData(RepoManager.Instance.HeroRepoID, dicSavedDeckList[deckName].SelectedHeroes[i]);
                    if(heroDs.Count > 0) 
                    {
                        output.Add(heroDs[0]);
                    }    
                }                
            }                    
        }        
        return output;
    }
    
    /// <summary>
    /// A missing "UID" yields comparebool false and no "UID" key. long.Parse throws on non-numeric
    /// text.
    /// </summary>
    public static DATASET UserIsMyself(DATASET input)
    {             
        DATASET returnDs = new DATASET();
        long uid = 0;
        bool isMyself = false;
        if(input.ContainsKey("UID")) 
        {
            uid = long.Parse(input["UID"].ToString());
            isMyself = uid == GameClientMgr.GetMyUserInfo().UId;
            returnDs.Add("UID", uid);
        }
        returnDs.Add("comparebool", isMyself);      
        return returnDs;
    }    
    
    /// <summary>
    /// True only when the parsed UID is a key of the cached friend list; a missing "UID" yields
    /// false.
    /// </summary>
    public static DATASET UserIsFriend(DATASET input)
    {           
        DATASET returnDs = new DATASET();
        long uid = 0;
        bool isFriend = false;
        if(input.ContainsKey("UID")) 
        {
            uid = long.Parse(input["UID"].ToString());              
            isFriend = GameClientMgr.GetFriendList().ContainsKey(uid);
        }
        returnDs.Add("comparebool", isFriend);        
        return returnDs;
    }    
    
    /// <summary>
    /// False for a non-friend or a missing UID. Otherwise it reports whether the cached friend
    /// status is ONLINE.
    /// </summary>
    public static DATASET CheckFriendOnline(DATASET input)
    {           
        DATASET returnDs = new DATASET();
        long uid = 0;
        bool isOnline = false;
        if(input.ContainsKey("UID")) 
        {
            uid = long.Parse(input["UID"].ToString());              
            if(GameClientMgr.GetFriendList().ContainsKey(uid) )
                isOnline = GameClientMgr.GetFriendList()[uid].Status == UserStatus.ONLINE;
            
        }
        returnDs.Add("comparebool", isOnline);
        return returnDs;
    }     
    
    /// <summary>
    /// Wraps GameClientMgr.IsNewChatMsg for one user; a missing "UID" gives false without asking.
    /// </summary>
    public static DATASET CheckNewMsgFromUser(DATASET input)
    {           
        DATASET returnDs = new DATASET();
        long uid = 0;
        bool newMsg = false;
        if(input.ContainsKey("UID")) 
        {
            uid = long.Parse(input["UID"].ToString());                 
            newMsg = GameClientMgr.IsNewChatMsg(uid);            
        }
        returnDs.Add("comparebool", newMsg);
        return returnDs;
    }
    
    /// <summary>
    /// Asks GameClientMgr whether any new chat message exists, without naming a user.
    /// </summary>
    public static DATASET CheckNewMsg()
    {           
        DATASET returnDs = new DATASET();        
        returnDs.Add("comparebool", GameClientMgr.IsNewChatMsg());      
        return returnDs;
    }      
    
    /// <summary>
    /// Derives the deck's Faction from its first hero's repo faction, then enforces the per-faction
    /// deck limit before saving. The loop stops at the first saved deck with the same name, which
    /// allows the save as an overwrite. It also stops when the count of saved decks sharing the new
    /// deck's factiontype reaches ConfigManager.MAX_DECK_PER_FACTION, which blocks the save.
    /// Example with a limit of 3: two heaven decks saved lets a third through, and three block a
    /// fourth.
    /// </summary>
    public static void SaveDeck(string deckName, Deck deck, System.Action<DATASET> defferedCallback)
    {
        Debug.Log("save deck: "+deckName);
        GAMEFACTION faction = GAMEFACTION.NONE;
        if(deck.SelectedHeroes.Count > 0)
        {
            List<DATASET> heroDs = RepoManager.GetRepoData(RepoManager.Instance.HeroRepoID, deck.SelectedHeroes[0]);
            if(heroDs != null && heroDs.Count>0 && heroDs[0].ContainsKey("faction"))
            {
                // The repo's numeric faction is cast straight to GAMEFACTION. Only HEAVEN and HELL
                // set deck.Faction, so other values leave the deck's existing Faction.
                faction = (GAMEFACTION)System.Convert.ToInt32(heroDs[0]["faction"]);
                
                switch(faction)
                {
                    case GAMEFACTION.HEAVEN:
                        deck.Faction = Faction.HEAVEN;
                        break;
                    case GAMEFACTION.HELL:
                        deck.Faction = Faction.HELL;
                        break;
                }
            }
        }
        
        bool okToSave = true;
        List<DATASET> savedDecks = GetSavedDeck();
        
        // Counts only faction types 0 and 1; other values fail the bounds check and are not
        // counted.
        int[] factionCounter = new int[2];
        int tempFactionType = 0;
        for(int i=0;i<savedDecks.Count;i++)
        {
            if( savedDecks[i].ContainsKey("name") && deckName == (string)savedDecks[i]["name"]){
                okToSave = true;
                break;     
            }
            
            if(savedDecks[i].ContainsKey("factiontype"))
            {
                tempFactionType = System.Convert.ToInt32(savedDecks[i]["factiontype"]);                
                if( ((int)faction == tempFactionType) && tempFactionType>=0 && tempFactionType < factionCounter.Length)
                {
                    factionCounter[tempFactionType]++;
                    if(factionCounter[tempFactionType] >= ConfigManager.MAX_DECK_PER_FACTION)
                    {
                        okToSave = false;
                        break;
                    } 
                }
            }           
        }
        if(!okToSave)
        {
            DATASET callbackResult = new DATASET();
            List<string> cList = new List<string>();
            cList.Add(ConfigManager.MAX_DECK_PER_FACTION.ToString());
            callbackResult.Add("comparebool", false);
            // The limit number is passed as the replacement list with '#' as the marker, for the
            // exceed-deck-limit text.
            callbackResult.Add("message", LanguageManager.GetString(Instance.MSGID_ExceedDeckLimit, new object[] { '#', cList }));
            defferedCallback(callbackResult);
            return;
        }
        
        UIManager.ShowLoading(true, false, LanguageManager.GetString(146));
        GameClientMgr.OverwriteDeck(deckName, deck, _doneSaveDeck, defferedCallback);         
    }
    /// <summary>
    /// Shows the overlay and asks the server to delete the deck; _doneRemoveDeck hides it and
    /// reports under the remove-deck context.
    /// </summary>
    public static void RemoveDeck(string deckName, System.Action<DATASET> defferedCallback)
    {
        UIManager.ShowLoading(true, false, LanguageManager.GetString(146));
        GameClientMgr.RemoveDeck(deckName, _doneRemoveDeck, defferedCallback);
    }
    
    /// <summary>
    /// Fire-and-forget: no completion handler or callback is passed.
    /// </summary>
    public static void SaveTutorialProgress(int tutprogress)
    {
    	GameClientMgr.SaveTutorialProgress(tutprogress);
    }
    
    /// <summary>
    /// Turns the chat log with one user into display rows. Each row has the sender's nickname and
    /// portrait sprite, the message, the timestamp and whether the sender is the local player. The
    /// local player is shown with the "Me" text and their own portrait. A friend uses the cached
    /// friend profile. The customer-support sender is recognized by the numeric ID held in a
    /// language string.
    /// </summary>
    public static List<DATASET> GetChatLog(DATASET input)
    {    
        List<DATASET> list = new List<DATASET>();
        
        long uid = 0;
        if(input.ContainsKey("UID")) 
            uid = long.Parse(input["UID"].ToString());
        
        Debug.LogWarning("Chatting with: "+input["UID"]);
        
        List<ChatLogEntry> chatLog = GameClientMgr.GetChatLog(uid);
        string nickname = string.Empty;
        int portraitId = 0;
        bool isMySelf = false;
        
        
        
        if(chatLog != null)
        {
            for(int i=0; i<chatLog.Count; i++)
            {
            	DATASET dataset = new DATASET();                
                // Sender IDs are stored as text and parsed here; long.Parse throws on non-numeric
                // text.
                long senderId = long.Parse(chatLog[i].Sender);
                
                if(  senderId == GameClientMgr.GetMyUserInfo().UId)
                {
                    isMySelf = true;
                    nickname = LanguageManager.GetString(Instance.MSGID_Me);
                    portraitId = GameClientMgr.GetMyProfileInfo().Portrait;
                }
                else
                {
                    long customerSupportId = 0;
                    isMySelf = false;                
                    if( GameClientMgr.GetFriendList().ContainsKey(senderId) ){
	                    nickname = GameClientMgr.GetFriendList()[senderId].Nickname;
	                    portraitId = GameClientMgr.GetFriendList()[senderId].Portrait;                                            
                    }
                    else if ( long.TryParse(LanguageManager.GetString(Instance.MSGID_CustSupportId) , out customerSupportId) && customerSupportId == senderId){
                    	nickname = LanguageManager.GetString(Instance.MSGID_CustSupportName);
                    	int.TryParse(LanguageManager.GetString(Instance.MSGID_CustSupportPortrait), out portraitId);
                    }
                }       
                
                List<DATASET> portraitDataset = RepoManager.GetRepoData(RepoManager.Instance.PortraitRepoID, portraitId);
                if(portraitDataset.Count > 0 && portraitDataset[0].ContainsKey("sprite")){                                   
                    dataset.Add("sprite", portraitDataset[0]["sprite"]);
                }
                    
                dataset.Add("UID", input["UID"]);
                dataset.Add("senderid", senderId.ToString());
                dataset.Add("nickname", nickname);
                dataset.Add("chatmsg", chatLog[i].Message);
                dataset.Add("timestamp", chatLog[i].TimeStamp);
                dataset.Add("ismyself", isMySelf);                
                
                // add to list
                list.Add(dataset);
            }
        } 
        
        return list;
    }
    
    /// <summary>
    /// Reads the public room's log, whose name comes from a language string. Each row carries
    /// "nickname" as set here, the message and the timestamp.
    /// </summary>
    public static List<DATASET> GetRoomLog(DATASET input)
    {    
        List<DATASET> list = new List<DATASET>();
        
        string roomName =LanguageManager.GetString( Instance.MSGID_PublicRoomname);
        List<ChatLogEntry> roomLog = GameClientMgr.GetRoomLog(roomName);
        string nickname = string.Empty;
        
        if(roomLog != null)
        {
            for(int i=0; i<roomLog.Count; i++)
            {
            	DATASET dataset = new DATASET();
                dataset.Add("nickname", nickname);
                dataset.Add("chatmsg", roomLog[i].Message);
                dataset.Add("timestamp", roomLog[i].TimeStamp);
                
                // add to list
                list.Add(dataset);
            }
        } 
        
        return list;
    }
    
    /// <summary>
    /// Shows the first logged public-room message as an announcement, then calls PopRoomMsg for
    /// that room. A null log returns an empty dataset with no "comparebool". An empty log returns
    /// comparebool false.
    /// </summary>
    public static DATASET GetAnnouncementMsg(DATASET input)
    {
        string roomName = LanguageManager.GetString(Instance.MSGID_PublicRoomname);
        List<ChatLogEntry> roomLog = GameClientMgr.GetRoomLog(roomName);
        DATASET dsout = new DATASET();
        if(roomLog != null)
        {
        	if( roomLog.Count > 0)
        	{
            	dsout.Add("comparebool", true);
            	TranslateAnnouncementCodeToString(ref dsout, roomLog[0].Message);
                GameClientMgr.PopRoomMsg(roomName);
            }
        	else
            	dsout.Add("comparebool", false);
        }
        return dsout;
    }
        
    /*  
     *  Input
     *      UID (long)
     *      
     *  Output
     *      compareboolean
     */   
    public static void AddFriend(DATASET data, System.Action<DATASET> defferedCallback)
    {
        Debug.Log("Add friend request");
        
        if(data.ContainsKey("UID"))           
        {   
            long uid = System.Convert.ToInt64(data["UID"]);
            Debug.Log("Add friend ID: "+uid);
            UIManager.ShowLoading(true, false, string.Empty);
            
            bool sendNotif = !UISetFlag.CheckFlag(Instance.FlagID_Server);
            
            Debug.Log(sendNotif);
            GameClientMgr.AddFriend(uid, sendNotif, _doneAddFriend, defferedCallback);
        }
    }
    
    /*  
     *  Input
     *      UID (long)
     *      
     *  Output
     *      compareboolean
     */   
    public static void DeleteFriend(DATASET data, System.Action<DATASET> defferedCallback)
    {
        if(data.ContainsKey("UID"))           
        {   
            long uid = System.Convert.ToInt64(data["UID"]);
            Debug.Log("Del friend ID: "+uid);
            UIManager.ShowLoading(true, false, string.Empty);
            GameClientMgr.RemoveFriend(uid, _doneDeleteFriend, defferedCallback);
        }
    }    
    
    /*  
     *  Input
     *      UID (long)
     *      
     *  Output
     *      compareboolean
     */
    public static void FriendReqAccept(DATASET input)
    {   
        Debug.Log("FriendReqAccept");
        
        if(input.ContainsKey("UID"))
        {
            long uid = System.Convert.ToInt64(input["UID"]);   
            GameClientMgr.FriendReqAccept(uid, _doneAcceptFriend, null); 
        }        
    }
    
    
    /*  
     *  Input
     *      UID (long)
     *      
     *  Output
     *      compareboolean
     */
    public static void FriendReqReject(DATASET input)
    {   
        Debug.Log("FriendReqReject");
        
        if(input.ContainsKey("UID"))
        {
            long uid = System.Convert.ToInt64(input["UID"]);   
            GameClientMgr.FriendReqReject(uid, null, null); 
        }        
    }
    
    
    /*  
     *  Input
     *      UID (long)
     *      
     *  Output
     *      compareboolean
     */
    public static void FriendPvpReqAccept(DATASET input)
    {   
        Debug.Log("FriendPvpReqAccept");
        
        if(input.ContainsKey("UID"))
        {
            long uid = System.Convert.ToInt64(input["UID"]);   
            
            int roomId =  int.Parse(input["RoomID"].ToString());
            
            GameManager.SetOpponentInfo(input);
            GameManager.SetGameType(GAMETYPE.FPVP);
            GameManager.SetSelectedStage(roomId);  
            GameManager.SetFriendPvpRequestReceiverBool(true);
            
            GameClientMgr.FriendPvpAccept(uid, roomId, null, null); 
            
        }        
    }
    /*  
     *  Input
     *      UID (long)
     *      
     *  Output
     *      compareboolean
     */
    public static void FriendPvpReqReject(DATASET input)
    {   
        Debug.Log("FriendPvpReqReject");   
        GameManager.ResetOpponentInfo();
     
        if(input.ContainsKey("UID"))
        {
            long uid = System.Convert.ToInt64(input["UID"]);              
            GameClientMgr.FriendPvpReject(uid, null, null); 
         
        }        
    }    
    
    /*  
     *  Input
     *      None
     *      
     *  Output
     *      None
     */
    public static void ResetFriendPVPSeries()
    {
        if(GameManager.GameType == GAMETYPE.FPVP && GameManager.GetOpponentUId() != 0)
        {
            GameClientMgr.ResetFriendPVPSeries(GameManager.GetOpponentUId(), null, null); 
        }        
    }       
    
    /*  
     *  Input
     *      id (int)
     *      
     *  Output
     *      compareboolean
     *      compareinteger
     *      message
     *      itemname
     *      aitemsprite
     */
    public static void ViewGift(DATASET data, System.Action<DATASET> defferedCallback)
    {
        if(!data.ContainsKey("index"))
            return;
        
        if(!data.ContainsKey("UID"))
            return;
            
        DATASET dataset = new DATASET();   
        string itemname = string.Empty;
        string itemsprite = string.Empty;
        
        int index = System.Convert.ToInt32(data["index"]);
        dataset.Add("index", index);
        
        long uid = System.Convert.ToInt64(data["UID"]);
        dataset.Add("UID", uid);
        
        List<GiftListItem> gifts = new List<GiftListItem>();
        
        if(data.ContainsKey("istutorial"))
        {
            gifts = UIActionTutorialCommands.GetTutorialGiftListItem();
        }
        else
        {
            gifts = GameClientMgr.GetMyGameInfo().GiftsList;
        }
        
        if( index < gifts.Count )
        {
            switch(gifts[index].ItemType)
            {
                case ItemType.HERO:
                    DATATABLE dataTable = RepoManager.GetRepoDataTable(RepoManager.Instance.HeroRepoID, gifts[index].ItemId);
                    if(dataTable != null)
                    {   
                        itemname = dataTable.GetValue("name");
                        itemsprite = dataTable.GetValue("sprite");
                        dataset.Add("path_hi", dataTable.GetValue("path_hi"));
                        dataset.Add("bundle", dataTable.GetValue("bundle"));
                    }
                break;   
                case ItemType.PORTRAIT:
                    List<DATASET> portraitList = RepoManager.GetRepoData(RepoManager.Instance.PortraitRepoID, gifts[index].ItemId);
                    if(portraitList != null && portraitList.Count > 0)
                    {
                        if(portraitList[0].ContainsKey("name")){
                            itemname = portraitList[0]["name"].ToString();
                        }
                        if(portraitList[0].ContainsKey("sprite")){
                            itemsprite = portraitList[0]["sprite"].ToString();
                        }
                        
                    } 
                break;
                case ItemType.SKIN:
                    // A skin's picture is its hero's sprite, so the skin row must name its hero.
                    // Its name and asset paths come from the skin row itself.
                    List<DATASET> skinList =  RepoManager.GetRepoData(RepoManager.Instance.SkinRepoID, gifts[index].ItemId);
                    if(!(skinList.Count > 0 && skinList[0].ContainsKey("heroid")))
                        return;                    
                    int heroId = System.Convert.ToInt32(skinList[0]["heroid"]);
                    
                    if( skinList[0].ContainsKey("name") ){
                         itemname = skinList[0]["name"].ToString();
                    }
                        
                    if(skinList[0].ContainsKey("path_hi")){
                         dataset.Add("path_hi", (string)skinList[0]["path_hi"]);
                    }
                      
                    if( skinList[0].ContainsKey("bundle")){
                         dataset.Add("bundle", (string)skinList[0]["bundle"]);
                    }
                      
                    DATATABLE dataTable1 = RepoManager.GetRepoDataTable(RepoManager.Instance.HeroRepoID, heroId);
                    if(dataTable1 != null)
                        itemsprite = dataTable1.GetValue("sprite");                    
                
                break;
                case ItemType.GOLD:
                case ItemType.GEM:
                    dataset.Add("amount", gifts[index].ItemQuantity);
                break;
                default:
                break;
            }
            // The gift's ItemType is mapped to the shop's ITEM_TYPE numbering so that shop-side UI
            // can show it.
            dataset.Add("comparetype", (int)ShopManager.ConvertTo_ITEM_TYPE(gifts[index].ItemType)); 
            dataset.Add("message", gifts[index].Message);
            dataset.Add("itemname", itemname);
            dataset.Add("itemsprite", itemsprite);
            dataset.Add("callback", defferedCallback);
            GetPlayerProfileInfo(dataset);
        }
    }    
    
    /// <summary>
    /// Does nothing without "index". The gift is identified by its position, so the list the UI
    /// shows must match the player's current gift list.
    /// </summary>
    public static void RecieveGift(DATASET input, System.Action<DATASET> defferedCallback)
    { 
        if(input.ContainsKey("index"))
        {
            int index = System.Convert.ToInt32(input["index"]);            
            
            UIManager.ShowLoading(true, false, string.Empty);
            GameClientMgr.RecieveGift(index, _doneRecieveGift, defferedCallback); 
        }
    }  

    /// <summary>
    /// Hides the overlay first. On success it raises the player-info and game-info refresh events
    /// before calling back, so balance and gift displays update.
    /// </summary>
    private static void _doneRecieveGift(ServerResult result, object obj, object parm)
    {
        System.Action<DATASET> callback = null;
        if( parm != null)
        {
            callback = (System.Action<DATASET>)parm;
        } 
        UIManager.ShowLoading(false, false, string.Empty);
        if (result == ServerResult.Success)
        {
            UIRaiseEvent.RaiseEventByID(Instance.EventID_UpdatedPlayerInfo);
            UIRaiseEvent.RaiseEventByID(Instance.EventID_UpdatedPlayerGameInfo);  
            if (callback != null)
            {
                DATASET returnDs = new DATASET();
                returnDs.Add("comparebool", true);
                returnDs.Add("message", TranslateResultCodeToString(Instance.API_Receive_Gift, result));
                callback(returnDs);
            }
        }
        else
        {
            if (callback != null)
            {
                DATASET returnDs = new DATASET();
                returnDs.Add("comparebool", false);
                returnDs.Add("message", TranslateResultCodeToString(Instance.API_Receive_Gift, result));
                callback(returnDs);
            }
        }
    } 
    
    /// <summary>
    /// Same pattern as _doneChangeNickName under the save-deck context. It ends by hiding the
    /// overlay that SaveDeck showed.
    /// </summary>
    private static void _doneSaveDeck(ServerResult result, object obj, object parm)
    {
        System.Action<DATASET> callback = null;
        if( parm != null)
            callback = (System.Action<DATASET>)parm;

        if (result == ServerResult.Success)
        {
            if (callback != null)
            {
                DATASET returnDs = new DATASET();
                returnDs.Add("comparebool", true);
                returnDs.Add("message", TranslateResultCodeToString(Instance.API_Save_Deck, result));
                callback(returnDs);
            }
        }
        else
        {
            if (callback != null)
            {
                DATASET returnDs = new DATASET();
                returnDs.Add("comparebool", false);
                returnDs.Add("message", TranslateResultCodeToString(Instance.API_Save_Deck, result));
                callback(returnDs);
            }
        }
        UIManager.ShowLoading(false, false, string.Empty);
    }  
    /// <summary>
    /// Same pattern under the remove-deck context, followed by hiding the overlay.
    /// </summary>
    private static void _doneRemoveDeck(ServerResult result, object obj, object parm)
    {
        System.Action<DATASET> callback = null;
        if( parm != null)
            callback = (System.Action<DATASET>)parm;

        if (result == ServerResult.Success)
        {
            if (callback != null)
            {
                DATASET returnDs = new DATASET();
                returnDs.Add("comparebool", true);
                returnDs.Add("message", TranslateResultCodeToString(Instance.API_Remove_Deck, result));
                callback(returnDs);
            }
        }
        else
        {
            if (callback != null)
            {
                DATASET returnDs = new DATASET();
                returnDs.Add("comparebool", false);
                returnDs.Add("message", TranslateResultCodeToString(Instance.API_Remove_Deck, result));
                callback(returnDs);
            }
        }
        UIManager.ShowLoading(false, false, string.Empty);
    }  
    /// <summary>
    /// SendChatMessage shows no overlay, so this handler does not hide one. The result is reported
    /// under the send-chat context.
    /// </summary>
    private static void _doneSendChatMsg(ServerResult result, object obj, object parm)
    {
        System.Action<DATASET> callback = null;
        if( parm != null )
        {
            callback = (System.Action<DATASET>)parm;
        } 

        if (result == ServerResult.Success)
        {
            if (callback != null)
            {
                DATASET returnDs = new DATASET();
                returnDs.Add("comparebool", true);
                returnDs.Add("message", TranslateResultCodeToString(Instance.API_Send_Chat, result));
                callback(returnDs);
            }
        }
        else
        {
            if (callback != null)
            {
                DATASET returnDs = new DATASET();
                returnDs.Add("comparebool", false);
                returnDs.Add("message", TranslateResultCodeToString(Instance.API_Send_Chat, result));
                callback(returnDs);
            }
        }
    }
    /// <summary>
    /// Same pattern under the change-email context, then hides the overlay ChangeEmail showed.
    /// </summary>
    private static void _doneChangeEmail(ServerResult result, object obj, object parm)
    {   
        System.Action<DATASET> callback = null;
        if( parm != null)
        {
            callback = (System.Action<DATASET>)parm;
        }

        if (result == ServerResult.Success)
        {
            if (callback != null)
            {
                DATASET returnDs = new DATASET();
                returnDs.Add("comparebool", true);
                returnDs.Add("message", TranslateResultCodeToString(Instance.API_Change_Email, result));
                callback(returnDs);
            }
        }
        else
        {
            if (callback != null)
            {
                DATASET returnDs = new DATASET();
                returnDs.Add("comparebool", false);
                returnDs.Add("message", TranslateResultCodeToString(Instance.API_Change_Email, result));
                callback(returnDs);
            }
        }
        UIManager.ShowLoading(false, false, string.Empty);
    }

    /// <summary>
    /// Same pattern under the verify-email context, then hides the overlay.
    /// </summary>
    private static void _doneVerifyEmail(ServerResult result, object obj, object parm)
    {   
        System.Action<DATASET> callback = null;
        if( parm != null)
        {
            callback = (System.Action<DATASET>)parm;
        }

        if (result == ServerResult.Success)
        {
            if (callback != null)
            {
                DATASET returnDs = new DATASET();
                returnDs.Add("comparebool", true);
                returnDs.Add("message", TranslateResultCodeToString(Instance.API_Verify_Email, result));
                callback(returnDs);
            }
        }
        else
        {
            if (callback != null)
            {
                DATASET returnDs = new DATASET();
                returnDs.Add("comparebool", false);
                returnDs.Add("message", TranslateResultCodeToString(Instance.API_Verify_Email, result));
                callback(returnDs);
            }
        }
        UIManager.ShowLoading(false, false, string.Empty);
    }  
    
    
    /// <summary>
    /// Same pattern, but the message is translated under API_General instead of a request-specific
    /// context.
    /// </summary>
    private static void _doneChangeName(ServerResult result, object obj, object parm)
    {   
        System.Action<DATASET> callback = null;
        if( parm != null)
        {
            callback = (System.Action<DATASET>)parm;
        }

        if (result == ServerResult.Success)
        {
            if (callback != null)
            {
                DATASET returnDs = new DATASET();
                returnDs.Add("comparebool", true);
                returnDs.Add("message", TranslateResultCodeToString(Instance.API_General, result));
                callback(returnDs);
            }
        }
        else
        {
            if (callback != null)
            {
                DATASET returnDs = new DATASET();
                returnDs.Add("comparebool", false);
                returnDs.Add("message", TranslateResultCodeToString(Instance.API_General, result));
                callback(returnDs);
            }
        }
        UIManager.ShowLoading(false, false, string.Empty);
    }
    
    /// <summary>
    /// Same pattern under the change-password context, then hides the overlay.
    /// </summary>
    private static void _doneChangePassword(ServerResult result, object obj, object parm)
    {   
        System.Action<DATASET> callback = null;
        if( parm != null)
        {
            callback = (System.Action<DATASET>)parm;
        }

        if (result == ServerResult.Success)
        {
            if (callback != null)
            {
                DATASET returnDs = new DATASET();
                returnDs.Add("comparebool", true);
                returnDs.Add("message", TranslateResultCodeToString(Instance.API_Change_Password, result));
                callback(returnDs);
            }
        }
        else
        {
            if (callback != null)
            {
                DATASET returnDs = new DATASET();
                returnDs.Add("comparebool", false);
                returnDs.Add("message", TranslateResultCodeToString(Instance.API_Change_Password, result));
                callback(returnDs);
            }
        }
        UIManager.ShowLoading(false, false, string.Empty);
    }
    
    /// <summary>
    /// Completes both password and token logins. On success PlayerManager.DoneLogin runs before the
    /// callback, so the callback sees the logged-in player state. A non-null result object is used
    /// as the message text in place of the translated code, on both success and failure.
    /// </summary>
    private static void _doneLogin(ServerResult result, object obj, object parm)
    { 
        System.Action<DATASET> callback = null;
        if( parm != null)
        {
            callback = (System.Action<DATASET>)parm;
        }

        if (result == ServerResult.Success)
        {
            PlayerManager.DoneLogin();
            if (callback != null)
            {
                DATASET returnDs = new DATASET();
                returnDs.Add("comparebool", true);
                string logMessage = obj != null ? obj.ToString() : TranslateResultCodeToString(Instance.API_Login, result);
                returnDs.Add("message", logMessage);
                callback(returnDs);
            }
        }
        else
        {
            if (callback != null)
            {
                DATASET returnDs = new DATASET();
                returnDs.Add("comparebool", false);
                string logMessage = obj != null ? obj.ToString() : TranslateResultCodeToString(Instance.API_Login, result);
                returnDs.Add("message", logMessage);
                callback(returnDs);
            }
        }
        UIManager.ShowLoading(false, false, string.Empty);
    }  
    
    /// <summary>
    /// Completes registration and guest upgrades. On success PlayerManager.DoneLogin runs before
    /// the callback, since the server leaves the player logged in afterwards.
    /// </summary>
    private static void _doneRegister(ServerResult result, object obj, object parm)
    {
        System.Action<DATASET> callback = null;
        if( parm != null)
        {
            callback = (System.Action<DATASET>)parm;
        }

        if (result == ServerResult.Success)
        {
            PlayerManager.DoneLogin();
            if (callback != null)
            {
                DATASET returnDs = new DATASET();
                returnDs.Add("comparebool", true);
                returnDs.Add("message", TranslateResultCodeToString(Instance.API_Register, result));
                callback(returnDs);
            }
        }
        else
        {
            if (callback != null)
            {
                DATASET returnDs = new DATASET();
                returnDs.Add("comparebool", false);
                returnDs.Add("message", TranslateResultCodeToString(Instance.API_Register, result));
                callback(returnDs);
            }
        }
        UIManager.ShowLoading(false, false, string.Empty);
    } 
    
    /// <summary>
    /// Reports the result object's text, or an empty string, and never a translated code. It also
    /// logs the message.
    /// </summary>
    private static void _doneRegisterGToken(ServerResult result, object obj, object parm)
    {  
        System.Action<DATASET> callback = null;
        if( parm != null)
        {
            callback = (System.Action<DATASET>)parm;
        }

        if (result == ServerResult.Success)
        {
            PlayerManager.DoneLogin();
            if (callback != null)
            {
                DATASET returnDs = new DATASET();
                returnDs.Add("comparebool", true);
                string log = (obj != null) ? obj.ToString() : string.Empty;
                Debug.Log("message: "+log);
                returnDs.Add("message", log );
                callback(returnDs);
            }
        }
        else
        {
            if (callback != null)
            {
                DATASET returnDs = new DATASET();
                returnDs.Add("comparebool", false);
                string log = (obj != null) ? obj.ToString() : string.Empty;
                Debug.Log("message: "+log);
                returnDs.Add("message", log );
                callback(returnDs);
            }
        }
        UIManager.ShowLoading(false, false, string.Empty);
    } 
    
    
    /// <summary>
    /// Auto-login completion: on success marks the player logged in, then reports under the
    /// auto-login context and hides the overlay.
    /// </summary>
    private static void _doneAutoLogin(ServerResult result, object obj, object parm)
    {
        System.Action<DATASET> callback = null;
        if( parm != null)
        {
            callback = (System.Action<DATASET>)parm;
        }

        if (result == ServerResult.Success)
        {
            PlayerManager.DoneLogin();
            if (callback != null)
            {
                DATASET returnDs = new DATASET();
                returnDs.Add("comparebool", true);
                returnDs.Add("message", TranslateResultCodeToString(Instance.API_AutoLogin, result));
                callback(returnDs);
            }
        }
        else
        {
            if (callback != null)
            {
                DATASET returnDs = new DATASET();
                returnDs.Add("comparebool", false);
                returnDs.Add("message", TranslateResultCodeToString(Instance.API_AutoLogin, result));
                callback(returnDs);
            }
        }
        UIManager.ShowLoading(false, false, string.Empty);
    }  
    
    /// <summary>
    /// Guest auto-login completion, using the guest auto-login context.
    /// </summary>
    private static void _doneAutoLoginAsGuest(ServerResult result, object obj, object parm)
    {
        System.Action<DATASET> callback = null;
        if( parm != null)
        {
            callback = (System.Action<DATASET>)parm;
        }

        if (result == ServerResult.Success)
        {
            PlayerManager.DoneLogin();
            if (callback != null)
            {
                DATASET returnDs = new DATASET();
                returnDs.Add("comparebool", true);
                returnDs.Add("message", TranslateResultCodeToString(Instance.API_Guest_AutoLogin, result));
                callback(returnDs);
            }
        }
        else
        {
            if (callback != null)
            {
                DATASET returnDs = new DATASET();
                returnDs.Add("comparebool", false);
                returnDs.Add("message", TranslateResultCodeToString(Instance.API_Guest_AutoLogin, result));
                callback(returnDs);
            }
        }
        UIManager.ShowLoading(false, false, string.Empty);
    }  
    
    /// <summary>
    /// Guest registration completion: it marks the player logged in on success and reports under
    /// the guest-register context.
    /// </summary>
    private static void _doneRegisterAsGuest(ServerResult result, object obj, object parm)
    {
        System.Action<DATASET> callback = null;
        if( parm != null)
        {
            callback = (System.Action<DATASET>)parm;
        }

        if (result == ServerResult.Success)
        {
            PlayerManager.DoneLogin();
            if (callback != null)
            {
                DATASET returnDs = new DATASET();
                returnDs.Add("comparebool", true);
                returnDs.Add("message", TranslateResultCodeToString(Instance.API_Guest_Register, result));
                callback(returnDs);
            }
        }
        else
        {
            if (callback != null)
            {
                DATASET returnDs = new DATASET();
                returnDs.Add("comparebool", false);
                returnDs.Add("message", TranslateResultCodeToString(Instance.API_Guest_Register, result));
                callback(returnDs);
            }
        }
        UIManager.ShowLoading(false, false, string.Empty);
    } 
	
	/// <summary>
	/// On success, maps each found user to a row with "UID" as text, nickname, portrait sprite when
	/// the repo has one, battletag and avatar ID, under "list". The message is added for both
	/// outcomes, and the overlay is hidden after the callback.
	/// </summary>
	private static void _doneSearchForUser(ServerResult result, object obj, object parm = null)
    {
        System.Action<DATASET> callback = null;
        if( parm != null)
        {
            callback = (System.Action<DATASET>)parm;
        }
		
        DATASET dataset = new DATASET();
        List<ProfileInfo> users = (List<ProfileInfo>)obj;
        		
        if( result == ServerResult.Success )
        {
            dataset.Add("comparebool", true);
            
            List<DATASET> friendList = new List<DATASET>();
            List<DATASET> portraitDataset = null;
            for(int i=0;i< users.Count; i++)
            {
                DATASET friendDataset = new DATASET();
                friendDataset.Add("UID", users[i].UId.ToString());
                friendDataset.Add("nickname", users[i].Nickname);
                portraitDataset = RepoManager.GetRepoData(RepoManager.Instance.PortraitRepoID, users[i].Portrait);
                if(portraitDataset.Count > 0 && portraitDataset[0].ContainsKey("sprite"))                      
                    friendDataset.Add("sprite", portraitDataset[0]["sprite"]);

                friendDataset.Add("battletag", users[i].BattleTag);
                friendDataset.Add("avatarid", users[i].AvatarId);
                
                // add to list
                friendList.Add(friendDataset);
            }           
            
            dataset.Add("list", friendList);
        }else{
            dataset.Add("comparebool", false);              
        }
        
        /** ADD MESSAGE **/
        dataset.Add("message", TranslateResultCodeToString(Instance.API_Search_User, result));
               
        if(callback != null)
            callback(dataset);
            
        UIManager.ShowLoading(false, false, string.Empty); 
    }
    /// <summary>
    /// Raises the friend-list refresh on success whether or not a callback was given.
    /// FriendReqAccept passes none.
    /// </summary>
    private static void _doneAcceptFriend(ServerResult result, object obj, object parm=null) 
    {
        UIManager.ShowLoading(false, false, string.Empty);
        System.Action<DATASET> callback = null;
        if( parm != null)
        {
            callback = (System.Action<DATASET>)parm;
        }

        if (result == ServerResult.Success)
        {
            UIRaiseEvent.RaiseEventByID(Instance.EventID_RefreshFriendList);
            if (callback != null)
            {   
                DATASET returnDs = new DATASET();
                returnDs.Add("comparebool", true);   
                returnDs.Add("message", TranslateResultCodeToString(Instance.API_Accept_Friend, result));
                callback(returnDs);
            }
        }
        else
        {
            if (callback != null)
            {
                DATASET returnDs = new DATASET();
                returnDs.Add("comparebool", false);
                returnDs.Add("message", TranslateResultCodeToString(Instance.API_Accept_Friend, result));
                callback(returnDs);
            }
        }
    }
    /// <summary>
    /// Reports under the add-friend context, then hides the overlay after any callback has run.
    /// </summary>
    private static void _doneAddFriend(ServerResult result, object obj, object _callbackParam=null) 
    {		
        System.Action<DATASET> callback = null;
        if (_callbackParam != null)
        {
            callback = (System.Action<DATASET>)_callbackParam;
        }
        if (callback != null)
        {
            if (result == ServerResult.Success)
            {
                DATASET returnDs = new DATASET();
                returnDs.Add("comparebool", true);
                returnDs.Add("message", TranslateResultCodeToString(Instance.API_Add_Friend, result));
                
                if(callback.Target == null)
                    callback(returnDs);
                else
                    callback(returnDs);
            }
            else
            {
                DATASET returnDs = new DATASET();
                returnDs.Add("comparebool", false);
                returnDs.Add("message", TranslateResultCodeToString(Instance.API_Add_Friend, result));
                if (callback.Target == null)
                    callback(returnDs);
                else
                    callback(returnDs);
            }
        }
        UIManager.ShowLoading(false, false, string.Empty);
    }
    
    /// <summary>
    /// Hides the overlay first. On success it refreshes the friend list before calling back.
    /// </summary>
    private static void _doneDeleteFriend(ServerResult result, object obj, object parm=null)
    {       
        UIManager.ShowLoading(false, false, string.Empty);
        System.Action<DATASET> callback = null;
        if( parm != null)
        {
            callback = (System.Action<DATASET>)parm;
        }
        if (result == ServerResult.Success)
        {
            UIRaiseEvent.RaiseEventByID(Instance.EventID_RefreshFriendList);
            if (callback != null)
            {
                DATASET returnDs = new DATASET();
                returnDs.Add("comparebool", true);
                returnDs.Add("message", TranslateResultCodeToString(Instance.API_Delete_Friend, result));
                callback(returnDs);
            }
        }
        else
        {
            if (callback != null)
            {
                DATASET returnDs = new DATASET();
                returnDs.Add("comparebool", false);
                returnDs.Add("message", TranslateResultCodeToString(Instance.API_Delete_Friend, result));
                callback(returnDs);
            }
        }
    }
    
    /// <summary>
    /// Removes the hero from the queue and shows the next queued one, so each dismissed unlock
    /// popup leads to the next. List.Remove removes the first occurrence, and _onHeroUnlock keeps
    /// the queue free of duplicates.
    /// </summary>
    public static void ViewedUnlockedHero(int id)
    {
        Debug.Log("viewed hero "+id);
        if(_newUnlockedHeroList.Contains(id))
            _newUnlockedHeroList.Remove(id);
        
        ShowNewUnlockedHero();
    }
    
    /// <summary>
    /// Returns the queue itself, not a copy, so changes made by the caller alter what
    /// ShowNewUnlockedHero will show.
    /// </summary>
    public static List<int> GetNewUnlockedHeroList()
    {
        return _newUnlockedHeroList;
    }
    
    /// <summary>
    /// Waits until GameDataRepo reports updated hero shop info. Then it opens the unlock popup for
    /// the head of the queue without removing it; removal happens in ViewedUnlockedHero.
    /// </summary>
    public static void ShowNewUnlockedHero()
    {
        if(!GameDataRepo.UpdatedHeroShopInfo)
            return;
        
        if(_newUnlockedHeroList.Count > 0)
        {
            _showHeroUnlock(_newUnlockedHeroList[0], null);            
        }
    }
    
    /// <summary>
    /// Queues newly unlocked heroes pushed by the server. IDs already queued or missing from the
    /// hero repo are skipped. The popup opens only when the queue grew, no match is running
    /// (InGameManager.Instance is null) and no other popup is visible. Example: queue [4] and a
    /// push of [4, 7, 99], where 99 is not in the repo, gives [4, 7]; the count goes from 1 to 2
    /// and hero 4's popup opens. On success the callback gets an empty dataset.
    /// </summary>
    private static void _onHeroUnlock(ServerResult result, object obj, object _callbackParam=null)
    {
        System.Action<DATASET> callback = null;
        if (_callbackParam != null)
        {
            callback = (System.Action<DATASET>)_callbackParam;
        }
        DATASET dataset = new DATASET();
        List<int> unlockedHeroList = (List<int>)obj;
        if( result == ServerResult.Success )
        {  
            int previousUnlockedCount = _newUnlockedHeroList.Count;
            
            DATATABLE repoDataTable = null;
            
            for(int i=0;i<unlockedHeroList.Count;i++){  
                repoDataTable = RepoManager.GetRepoDataTable(RepoManager.Instance.HeroRepoID, unlockedHeroList[i]);
                if(!_newUnlockedHeroList.Contains(unlockedHeroList[i]) && repoDataTable!=null)
                {
                    _newUnlockedHeroList.Add(unlockedHeroList[i]);
                }
            }
            
            if(previousUnlockedCount != _newUnlockedHeroList.Count && InGameManager.Instance == null && !UIPopup.PopupVisible)
            {  
                ShowNewUnlockedHero();
            }
        }else{
            dataset.Add("comparebool", false);
            dataset.Add("message", TranslateResultCodeToString(Instance.API_Unlock_Hero, result));
        }
          
        if(callback != null)
            callback(dataset);
        UIManager.ShowLoading(false, false, string.Empty); 
    }    
    
    /// <summary>
    /// Uses the hero's repo row as the popup data, or an empty dataset if the hero is missing, and
    /// marks it as a success with the success text.
    /// </summary>
    private static void _showHeroUnlock(int id, System.Action<DATASET> callback)
    {   
        List<DATASET> ds = RepoManager.GetRepoData(RepoManager.Instance.HeroRepoID, id);
        DATASET input = null;
        if(ds.Count>0)
            input = ds[0];
         
        if(input == null)
          input = new DATASET();
        input["comparebool"] = true;
        input["message"] = LanguageManager.GetString(Instance.MSGID_Success);
        UIActionManager.ShowPopup(Instance.UnlockPopupID, input, callback);
        
    }
    
    /// <summary>
    /// Raises the profile-updated event on success. A failure produces a dataset translated under
    /// the update-account context. On success the callback, if any, receives an empty dataset. The
    /// other player-stat handlers below follow the same shape with their own event IDs.
    /// </summary>
    private static void _onUpdatedPlayerProfile(ServerResult result, object obj, object _callbackParam=null)
    {
        System.Action<DATASET> callback = null;
        if (_callbackParam != null)
        {
            callback = (System.Action<DATASET>)_callbackParam;
        }
        DATASET dataset = new DATASET();
        if( result == ServerResult.Success )
        {  
            UIRaiseEvent.RaiseEventByID(Instance.EventID_UpdatedPlayerProfile);
        }else{
            dataset.Add("comparebool", false);
            dataset.Add("message", TranslateResultCodeToString(Instance.API_Update_Account, result));
        }
          
        if(callback != null)
            callback(dataset);
    }
    /// <summary>
    /// Same shape as _onUpdatedPlayerProfile, raising the player-info event.
    /// </summary>
    private static void _onUpdatedPlayerInfo(ServerResult result, object obj, object _callbackParam=null)
    {
        System.Action<DATASET> callback = null;
        if (_callbackParam != null)
        {
            callback = (System.Action<DATASET>)_callbackParam;
        }
        DATASET dataset = new DATASET();
        if( result == ServerResult.Success )
        {  
            UIRaiseEvent.RaiseEventByID(Instance.EventID_UpdatedPlayerInfo);
        }else{
            dataset.Add("comparebool", false);
            dataset.Add("message", TranslateResultCodeToString(Instance.API_Update_Account, result));
        }
          
        if(callback != null)
            callback(dataset);
    }    
    /// <summary>
    /// Same shape, raising the player-history event.
    /// </summary>
    private static void _onUpdatedPlayerHistory(ServerResult result, object obj, object _callbackParam=null)
    {
        System.Action<DATASET> callback = null;
        if (_callbackParam != null)
        {
            callback = (System.Action<DATASET>)_callbackParam;
        }
        DATASET dataset = new DATASET();
        
        if( result == ServerResult.Success )
        {  
            UIRaiseEvent.RaiseEventByID(Instance.EventID_UpdatedPlayerHistory);
        }else{
            dataset.Add("comparebool", false);
            dataset.Add("message", TranslateResultCodeToString(Instance.API_Update_Account, result));
        }
          
        if(callback != null)
            callback(dataset);
    }    
    
    /// <summary>
    /// Same shape, raising the game-info event.
    /// </summary>
    private static void _onUpdatedPlayerGameInfo(ServerResult result, object obj, object _callbackParam=null)
    {
        System.Action<DATASET> callback = null;
        if (_callbackParam != null)
        {
            callback = (System.Action<DATASET>)_callbackParam;
        }
        DATASET dataset = new DATASET();
        if( result == ServerResult.Success )
        {  
            UIRaiseEvent.RaiseEventByID(Instance.EventID_UpdatedPlayerGameInfo);
        }else{
            dataset.Add("comparebool", false);
            dataset.Add("message", TranslateResultCodeToString(Instance.API_Update_Account, result));
        }
          
        if(callback != null)
            callback(dataset);
    }    
    
    /// <summary>
    /// Same shape, raising the user-info event.
    /// </summary>
    private static void _onUpdatedPlayerUserInfo(ServerResult result, object obj, object _callbackParam=null)
    {
        System.Action<DATASET> callback = null;
        if (_callbackParam != null)
        {
            callback = (System.Action<DATASET>)_callbackParam;
        }
        DATASET dataset = new DATASET();
        if( result == ServerResult.Success )
        {  
            UIRaiseEvent.RaiseEventByID(Instance.EventID_UpdatedPlayerUserInfo);
        }else{
            dataset.Add("comparebool", false);
            dataset.Add("message", TranslateResultCodeToString(Instance.API_Update_Account, result));
        }
          
        if(callback != null)
            callback(dataset);
    }               

    /// <summary>
    /// Same shape, raising the team-member-info event.
    /// </summary>
    private static void _onUpdatedTeamMemberInfo(ServerResult result, object obj, object _callbackParam=null)
    {
        System.Action<DATASET> callback = null;
        if (_callbackParam != null)
        {
            callback = (System.Action<DATASET>)_callbackParam;
        }
        DATASET dataset = new DATASET();
        if( result == ServerResult.Success )
        {  
            UIRaiseEvent.RaiseEventByID(Instance.EventID_UpdatedTeamMemberInfo);
        }else{
            dataset.Add("comparebool", false);
            dataset.Add("message", TranslateResultCodeToString(Instance.API_Update_Account, result));
        }
          
        if(callback != null)
            callback(dataset);
    }       
    /// <summary>
    /// Refreshes chat UI only for messages from a cached friend or the customer-support ID. Both
    /// the general event and the sender-specific event are raised. A null object leaves the sender
    /// at 0, which matches only if 0 is a friend key or the parsed support ID.
    /// </summary>
    private static void _onChatMessage(ServerResult result, object obj, object _callbackParam = null) 
    {
        System.Action<DATASET> callback = null;
        if (_callbackParam != null)
        {
            callback = (System.Action<DATASET>)_callbackParam;
        }
        DATASET dataset = new DATASET();
        if( result == ServerResult.Success )
        {
            long senderID = 0;
            if( obj != null){
                senderID = long.Parse((obj as ChatLogEntry).Sender);
            }
                   
            long customerSupportId = 0;
            if( GameClientMgr.GetFriendList().ContainsKey(senderID) 
            ||  ( long.TryParse(LanguageManager.GetString(Instance.MSGID_CustSupportId) , out customerSupportId) && senderID == customerSupportId)
             )
            {
                UIRaiseEvent.RaiseEventByID(Instance.EventID_RefreshChatMsg);
                UIRaiseEventByUID.RaiseEventByUID(Instance.EventID_RefreshChatMsg, senderID);
            }
            
        }
        else
        {
            dataset.Add("comparebool", false);
            dataset.Add("message", TranslateResultCodeToString(Instance.API_Chat_Message, result));
        } 
        
        if(callback != null)
            callback(dataset);
    }
    /// <summary>
    /// Raises the general room-message event and the UID-specific one with UID 0, which is the key
    /// the room chat listens under.
    /// </summary>
    private static void _onRoomMessage(ServerResult result, object obj, object _callbackParam = null) 
    {
        System.Action<DATASET> callback = null;
        if (_callbackParam != null)
        {
            callback = (System.Action<DATASET>)_callbackParam;
        }
        DATASET dataset = new DATASET();
        if( result == ServerResult.Success )
        {
                UIRaiseEvent.RaiseEventByID(Instance.EventID_RefreshRoomMsg);
                UIRaiseEventByUID.RaiseEventByUID(Instance.EventID_RefreshRoomMsg, 0);
            
        }
        else
        {
            dataset.Add("comparebool", false);
            dataset.Add("message", TranslateResultCodeToString(Instance.API_Chat_Message, result));
        } 
        
        if(callback != null)
            callback(dataset);
    }
    
    /// <summary>
    /// The notification object is the friend's UID as text. When that friend is now OFFLINE in the
    /// cached list, two things happen. A pending friend PvP with them as opponent is cancelled, and
    /// their series is reset through _onFriendPvpResetSeries, which is handed the UID directly.
    /// Refresh events are raised for every successful status change, with UID 0 when no object
    /// came.
    /// </summary>
    private static void _onFriendStatusChanged(ServerResult result, object obj, object _callbackParam = null)
    { 
        System.Action<DATASET> callback = null;
        if (_callbackParam != null)
        {
            callback = (System.Action<DATASET>)_callbackParam;
        }
        DATASET dataset = new DATASET();
        if( result == ServerResult.Success )
        {
            long uid = 0;
            if( obj != null)
            {
                uid = long.Parse(obj.ToString());
                if( GameClientMgr.GetFriendList().ContainsKey(uid) && GameClientMgr.GetFriendList()[uid].Status == UserStatus.OFFLINE){
                    if( GameManager.GameType == GAMETYPE.FPVP && GameManager.GetOpponentUId() != 0 && GameManager.GetOpponentUId() == uid)
                        _onFriendPvpCancel(ServerResult.Success, null);
                
                    _onFriendPvpResetSeries(ServerResult.Success, uid);   
                }
            }
            
            UIRaiseEvent.RaiseEventByID(Instance.EventID_RefreshFriendStatus);
            UIRaiseEventByUID.RaiseEventByUID(Instance.EventID_RefreshFriendStatus, uid);
        }
        else 
        {
            dataset.Add("comparebool", false);
            dataset.Add("message", TranslateResultCodeToString(Instance.API_Friend_Status, result));
        }
        if(callback != null)
            callback(dataset);
    }
    
    // for gui
    private static void _onFriendRequest(ServerResult result, object obj, object _callbackParam = null)
    {        
        Debug.Log("Friend Req: "+ result.ToString());
        if(obj != null)
            Debug.Log(obj.GetType());
        if( UISetFlag.CheckFlag(Instance.FlagID_Server) )    
        {
            Debug.Log("FRIEND REQ!");             
            if( result == ServerResult.Success )
            {
                DATASET dataset = new DATASET();
                
                long senderUID = long.Parse(obj.ToString());
                dataset.Add("UID", senderUID);
                
                dataset.Add("message", LanguageManager.GetString(Instance.MSGID_Accept));
                dataset.Add("popupid", Instance.FriendRequestPopupID);   
                GameClientMgr.GetUserInfo(senderUID, GameClientMgr.CallbackType.CBT_GET_USER_PROFILE, _onGetFriendProfileInfoAndHistRec, dataset);
            }
        }
        else    
            Debug.Log("IGNORE FRIEND REQ!");  
    }
    /// <summary>
    /// Stores the fetched profile in GameClientMgr's friend cache, adds its display fields to the
    /// dataset, and requests the history with the same dataset. The overlay is hidden here even
    /// though the history request is still pending.
    /// </summary>
    private static void _onGetFriendProfileInfoAndHistRec(ServerResult result, object obj, object parm = null)
    {
        if( result == ServerResult.Success )
        {   
            ProfileInfo profileInfo = (ProfileInfo)obj;
            //DEBUG
            Debug.Log("_onGetFriendProfileInfoAndHistRec Success");            
            DATASET dataset = (DATASET)parm;
            long uid = 0;
            if( dataset.ContainsKey("UID")){
                uid = System.Convert.ToInt64(dataset["UID"]);
            }            
            
            GameClientMgr.UpdateFriendProfile(uid, ref profileInfo);
            _ConvertProfileInfoToDATASET(profileInfo, ref dataset);
            
            GameClientMgr.GetUserInfo(uid, GameClientMgr.CallbackType.CBT_GET_USER_HISTORY, _onGetFriendHistoryRecord, dataset);            
        }
        UIManager.ShowLoading(false, false, string.Empty); 
    }
    /// <summary>
    /// Stores the profile and adds its fields, then either opens "popupid" or calls the dataset's
    /// "callback", the same choice as in _doneGetPvpRoomsData. On failure neither runs and only the
    /// overlay is hidden.
    /// </summary>
    private static void _onGetFriendProfileInfo(ServerResult result, object obj, object parm = null)
    {
        if( result == ServerResult.Success )
        {   
            ProfileInfo profileInfo = (ProfileInfo)obj;
            //DEBUG
            Debug.Log("_onGetFriendProfileInfo Success");
            
            DATASET dataset = (DATASET)parm;
            long uid = 0;
            if( dataset.ContainsKey("UID")){
                uid = System.Convert.ToInt64(dataset["UID"]);
            }
            
            GameClientMgr.UpdateFriendProfile(uid, ref profileInfo);           
            _ConvertProfileInfoToDATASET(profileInfo, ref dataset);      
                             
            int popupId = 0;
            if( dataset.ContainsKey("popupid") )
            {
                popupId = int.Parse(dataset["popupid"].ToString());
                UIActionManager.ShowPopup(popupId, dataset);
            }
            else if( parm != null && parm is DATASET && dataset.ContainsKey("callback") )
            {
                System.Action<DATASET> callback = null;
                callback = (System.Action<DATASET>)dataset["callback"];
                
                if(callback != null)
                    callback(dataset);
            }                       
        }              
        UIManager.ShowLoading(false, false, string.Empty); 
    }
    /// <summary>
    /// Adds the heaven and hell levels to the dataset built by the earlier step, then opens
    /// "popupid" or calls its "callback". parmDataset refers to the same dataset as the local one.
    /// </summary>
    private static void _onGetFriendHistoryRecord(ServerResult result, object obj, object parm = null)
    {
        if( result == ServerResult.Success )
        {   
            HistoryRecord historyRec = (HistoryRecord)obj;
            //DEBUG
            Debug.Log("_onGetFriendHistoryRecord Success");            
            DATASET dataset = (DATASET)parm;            
            _ConvertHistoryRecToDATASET(ref historyRec, ref dataset);  
                      
            int popupId = 0;
            if( dataset.ContainsKey("popupid") )
            {
                popupId = int.Parse(dataset["popupid"].ToString());
                UIActionManager.ShowPopup(popupId, dataset);
            }
            else if( parm != null && parm is DATASET )
            {
                DATASET parmDataset = (DATASET)parm;
                if( parmDataset.ContainsKey("callback") )
                {
                    System.Action<DATASET> callback = null;
                    callback = (System.Action<DATASET>)parmDataset["callback"];
                    
                    if(callback != null)
                        callback(dataset);  
                }
            }                
            
                     
        }              
        UIManager.ShowLoading(false, false, string.Empty); 
    }
    
    /// <summary>
    /// Raised by the server and also called directly when the opponent goes offline, with a null
    /// object in that case. It stops friend matchmaking and shows a notice. When the notice closes,
    /// the game main page is loaded if any session, guest included, is still active.
    /// </summary>
    private static void _onFriendPvpCancel(ServerResult result, object obj, object _callbackParam = null)
    {
        Debug.LogWarning("Received friend PVP cancel");
        UIRaiseEvent.RaiseEventByID(Instance.EventID_FriendPvpCancelled);
        GameManager.CancelFindFriendMatch();
        DATASET dataset = new DATASET();
        dataset["message"] = LanguageManager.GetString(421);
        UIActionManager.ShowPopup(Instance.NotificationPopupID, dataset, delegate(DATASET ds)
        {
            if( IsLoggedIn(true) ){   
                UIManager.LoadSceneAsync(Instance.MainSceneName, Instance.GameMainPageID);
            }
        });
    }
    
    /// <summary>
    /// The invite is rejected at once while a match is running or matchmaking is under way. In an
    /// ongoing series with the same sender, it is accepted automatically without a popup, but only
    /// when the sender's UID is greater than the local player's. Example: local 100 and sender 250
    /// auto-accepts; local 250 and sender 100 shows the popup. Otherwise, a friend's cached profile
    /// fills the popup before the history fetch, and a non-friend's profile is fetched first.
    /// </summary>
    private static void _onFriendPvpRequest(ServerResult result, object obj, object _callbackParam = null)
    {
        Debug.Log("Friend Req: "+ result.ToString());
        if(obj != null)
            Debug.Log(obj.GetType());
            
        if( result == ServerResult.Success )
        {
            if( InGameManager.Instance != null || GameManager.IsFindingMatch )
            {
                ServerManager.Instance.FriendPvpReject((obj as FriendPvpRequest).UId);
            }
            else
            {
                DATASET dataset = new DATASET();
                
                long senderUID =  (obj as FriendPvpRequest).UId;
                dataset.Add("UID", senderUID);
                dataset.Add("RoomID", (obj as FriendPvpRequest).RoomTypeId);
                dataset.Add("message", (LanguageManager.GetString(Instance.MSGID_Accept)+obj.ToString()+"?"));
                dataset.Add("popupid", Instance.FriendPvpRequestPopupID);
                
                if( GameClientMgr.GetFriendList().ContainsKey(senderUID) )
                {  
                    if(GameManager.IsInFPVPSeries() && GameManager.GetOpponentUId() == senderUID && GameManager.GetOpponentUId() > PlayerManager.UID)
                    {   
                        Debug.Log("Already in series, Auto Accept FPVP");
                        GameManager.SetGameType(GAMETYPE.FPVP);
                        GameManager.SetFriendPvpRequestReceiverBool(true); 
                        // The accept reuses the stored opponent and selected stage of the series,
                        // not the RoomTypeId of this invite.
                        GameClientMgr.FriendPvpAccept(GameManager.GetOpponentUId(), GameManager.GetSelectedStageID(), null, null); 
                        UIRaiseEvent.RaiseEventByID(Instance.EventID_AutoAcceptFPVPSeries);  
                        return;
                    }
        
                    dataset.Add("nickname", GameClientMgr.GetFriendList()[senderUID].Nickname);        
                    dataset.Add("battletag", GameClientMgr.GetFriendList()[senderUID].BattleTag);
                    dataset.Add("portraitid", GameClientMgr.GetFriendList()[senderUID].Portrait); 
                                       
                    List<DATASET> portraitDataset = RepoManager.GetRepoData(RepoManager.Instance.PortraitRepoID, GameClientMgr.GetFriendList()[senderUID].Portrait);
                    
                    if(portraitDataset.Count > 0 && portraitDataset[0].ContainsKey("sprite"))                      
                        dataset.Add("sprite", portraitDataset[0]["sprite"]);
                    
                    GameClientMgr.GetUserInfo(senderUID, GameClientMgr.CallbackType.CBT_GET_USER_HISTORY, _onGetFriendHistoryRecord, dataset);
                }
                else
                {             
                    GameClientMgr.GetUserInfo(senderUID, GameClientMgr.CallbackType.CBT_GET_USER_PROFILE, _onGetFriendProfileInfoAndHistRec, dataset);
                }
            }
        }        
    }
    
    /// <summary>
    /// The object holds the opponent's UID as text. Their stored win and loss counts are reset. If
    /// they are the current series opponent, matchmaking is stopped, the game type and stage are
    /// cleared, the series-ended flag is set and the series-end event is raised.
    /// </summary>
    private static void _onFriendPvpResetSeries(ServerResult result, object obj, object _callbackParam = null)
    {
        if(obj != null)
        {
            long uid = long.Parse(obj.ToString());
            GameManager.ResetFPVPWinLose(uid);
            if(GameManager.IsInFPVPSeries() && GameManager.GetOpponentUId() != 0 && GameManager.GetOpponentUId() == uid)
            {
                GameManager.CancelFindFriendMatch();
                GameManager.SetInFPVPSeriesFalse();
                GameManager.SetGameType(GAMETYPE.NONE);
                GameManager.SetSelectedStage(0);
                UISetFlag.SetFlag(Instance.FlagID_FPVPSeriesEnded, true, string.Empty);
                UIRaiseEvent.RaiseEventByID(Instance.EventID_ReceivedFPVPSeriesEnd);
            }
        }
    }
    
    /// <summary>
    /// The object holds the accepting user's UID as text. Their nickname is read from the cached
    /// friend list, or left empty, and put in front of the accepted text in the response popup.
    /// </summary>
    private static void _onFriendReqResponseAccept(ServerResult result, object obj, object _callbackParam = null)
    {
        System.Action<DATASET> callback = null;
        if (_callbackParam != null)
        {
            callback = (System.Action<DATASET>)_callbackParam;
        }
        long uid = long.Parse(obj.ToString());
        string nickname = string.Empty;
        if(GameClientMgr.GetFriendList().ContainsKey(uid) && GameClientMgr.GetFriendList()[uid] != null)
            nickname = GameClientMgr.GetFriendList()[uid].Nickname;
        
        if( result == ServerResult.Success )
        {
            Debug.Log("_onFriendRequestAccept Success");
            DATASET dataset = new DATASET();
            dataset.Add("comparebool", true);
            dataset.Add("message", nickname + LanguageManager.GetString(Instance.MSGID_FriendAccept));
            UIActionManager.ShowPopup(Instance.FriendResponsePopupID, dataset, callback);
            UIRaiseEvent.RaiseEventByID(Instance.EventID_RefreshFriendList);
        }
        else
        {
            Debug.Log("Friend Req Response: " + result.ToString());
        }
    }
    
    /// <summary>
    /// Unlike the accept handler, the object's text is shown directly before the rejected text,
    /// with no friend-list lookup.
    /// </summary>
    private static void _onFriendReqResponseReject(ServerResult result, object obj, object _callbackParam = null)
    {
        System.Action<DATASET> callback = null;
        if (_callbackParam != null)
        {
            callback = (System.Action<DATASET>)_callbackParam;
        }
        if( result == ServerResult.Success )
        {
            Debug.Log("_onFriendRequestReject Success");
            DATASET dataset = new DATASET();
            dataset.Add("comparebool", true);
            dataset.Add("message", obj.ToString() + LanguageManager.GetString(Instance.MSGID_FriendReject));
            UIActionManager.ShowPopup(Instance.FriendResponsePopupID, dataset, callback);
        }
        else
        {
            Debug.Log("Friend Req Response: " + result.ToString());
        }
    }
    
    /// <summary>
    /// Delegate.Target is null for a static method, so a static callback passed here is skipped,
    /// and only instance-method callbacks are called.
    /// </summary>
    private static void _onFriendReqRemoval(ServerResult result, object obj, object _callbackParam = null)
    {
        System.Action<DATASET> callback = null;
        if (_callbackParam != null)
        {
            callback = (System.Action<DATASET>)_callbackParam;
        }
        DATASET dataset = new DATASET();
        if( result == ServerResult.Success )
        {
            dataset.Add("comparebool", true);
            UIRaiseEvent.RaiseEventByID(Instance.EventID_RefreshFriendList);
        }
        else
        {
            dataset.Add("comparebool", false);
            Debug.Log("Friend Req Removal: " + result.ToString());
        }
        if(callback != null && callback.Target != null)
            callback(dataset);
    }
    
    /// <summary>
    /// On success, each entry becomes a row numbered from 1 with the server rank, identity, record,
    /// signed rank change and portrait. A rank at or above int.MaxValue is shown as the text "&gt;
    /// 1000" instead of a number. A positive rank change gets a "+" prefix: 3 shows "+3", -2 shows
    /// "-2" and 0 shows "0". The loaded event fires for either outcome, and the callback runs only
    /// when it has a non-null Target.
    /// </summary>
    private static void _doneGetLeaderboard(ServerResult result, object obj, object _callbackParam = null)
    {
        System.Action<DATASET> callback = null;
        if (_callbackParam != null)
        {
            callback = (System.Action<DATASET>)_callbackParam;
        }
        DATASET dataset = new DATASET();
        List<LeaderboardEntry> lbEntries = (List<LeaderboardEntry>)obj;
        if( result == ServerResult.Success )
        {
            dataset.Add("comparebool", true);
            List<DATASET> leaderboardDsList = new List<DATASET>();
            if(lbEntries != null)
            {
                for(int i=0;i<lbEntries.Count;i++)
                {
                    DATASET tableData = new DATASET();
                    tableData.Add("index", (i+1));
                    if(lbEntries[i].Rank >= int.MaxValue)
                        tableData.Add("rank", "> 1000" );
                    else
                        tableData.Add("rank", lbEntries[i].Rank);
                    tableData.Add("UID", lbEntries[i].UId.ToString());
                    tableData.Add("nickname", lbEntries[i].Name);
                    tableData.Add("win", lbEntries[i].Win);
                    tableData.Add("loss", lbEntries[i].Loss);
                    tableData.Add("netwin", lbEntries[i].NetWin);
                    int rankChange = lbEntries[i].RankChange;
                    tableData.Add("rankchange", (rankChange > 0) ? "+" + rankChange.ToString() : rankChange.ToString());
                    List<DATASET> portraitDataset = RepoManager.GetRepoData(RepoManager.Instance.PortraitRepoID, lbEntries[i].PortraitId);
                    if(portraitDataset.Count > 0 && portraitDataset[0].ContainsKey("sprite"))
                        tableData.Add("sprite", portraitDataset[0]["sprite"]);
                    tableData.Add("portraitid", lbEntries[i].PortraitId);
                    
                    // add to list
                    leaderboardDsList.Add(tableData);
                }
            }
            dataset.Add("list", leaderboardDsList);
        }else{
            dataset.Add("comparebool", false);
        }
        
        /** ADD MESSAGE **/
        dataset.Add("message", TranslateResultCodeToString(Instance.API_Get_Leaderboard, result));
        UIRaiseEvent.RaiseEventByID(Instance.EventID_WorldLeaderboardLoaded);
        
        if(callback != null && callback.Target != null)
            callback(dataset);
    }
    
    /// <summary>
    /// Sorts the entries by ascending rank and then numbers the rows by position, so "rank" is the
    /// place among friends. Example: server ranks 40, 7 and 120 become rows ranked 1, 2 and 3 in
    /// the order 7, 40, 120. The shown name is a friend's battletag or the player's own. Other
    /// entries get no "nickname" key.
    /// </summary>
    private static void _doneGetLeaderboard_Friend(ServerResult result, object obj, object _callbackParam = null)
    {
        System.Action<DATASET> callback = null;
        if (_callbackParam != null)
        {
            callback = (System.Action<DATASET>)_callbackParam;
        }
        DATASET dataset = new DATASET();
        List<LeaderboardEntry> lbEntries = (List<LeaderboardEntry>)obj;
        // Sorting runs before the result check and is skipped when the list is null.
        if(lbEntries != null)
            lbEntries.Sort(CompareRank);
        if( result == ServerResult.Success )
        {
            dataset.Add("comparebool", true);
            List<DATASET> leaderboardDsList = new List<DATASET>();
            if(lbEntries != null)
            {
                for(int i=0;i<lbEntries.Count;i++)
                {
                    DATASET tableData = new DATASET();
                    tableData.Add("index", (i+1));
                    tableData.Add("rank", (i+1));
                    tableData.Add("UID", lbEntries[i].UId.ToString());
                    if(GameClientMgr.GetFriendList().ContainsKey(lbEntries[i].UId))
                        tableData.Add("nickname", GameClientMgr.GetFriendList()[lbEntries[i].UId].BattleTag);
                    else if(lbEntries[i].UId == GameClientMgr.GetMyUserInfo().UId)
                        tableData.Add("nickname", GameClientMgr.GetMyProfileInfo().BattleTag);
                    tableData.Add("win", lbEntries[i].Win);
                    tableData.Add("loss", lbEntries[i].Loss);
                    tableData.Add("netwin", lbEntries[i].NetWin);
                    int rankChange = lbEntries[i].RankChange;
                    tableData.Add("rankchange", (rankChange > 0) ? "+" + rankChange.ToString() : rankChange.ToString());
                    
                    // add to list
                    leaderboardDsList.Add(tableData);
                }
            }
            dataset.Add("list", leaderboardDsList);
        }else{
            dataset.Add("comparebool", false);
        }
        
        /** ADD MESSAGE **/
        dataset.Add("message", TranslateResultCodeToString(Instance.API_Get_Leaderboard, result));
        UIRaiseEvent.RaiseEventByID(Instance.EventID_WorldLeaderboardLoaded);
        
        if(callback != null && callback.Target != null)
            callback(dataset);
    }
    
    /// <summary>
    /// Ascending order by Rank for List.Sort: lower ranks come first, and equal ranks compare as 0.
    /// </summary>
    public static int CompareRank(LeaderboardEntry x, LeaderboardEntry y)
    {
        if(x.Rank > y.Rank)
            return 1;
        if(x.Rank < y.Rank)
            return -1;
        return 0;
    }
    
    private static void _onBattleReward(ServerResult result, object obj, object _callbackParam = null)
    {
        Debug.Log("INCOMING BATTLEREWARD... DO SOMETHING?");
    }
    
    /// <summary>
    /// Asks the server to spin for a battle reward; _doneSpinReward turns the prize into display
    /// data.
    /// </summary>
    public static void SpinForReward(System.Action<DATASET> defferedCallback)
    {  
        GameClientMgr.SpinBattleReward(_doneSpinReward, defferedCallback);
    }
    
    /// <summary>
    /// Asks the server to grant the battle reward; _doneAddBattleReward leaves the game server
    /// afterwards.
    /// </summary>
    public static void AddBattleReward(System.Action<DATASET> defferedCallback)
    {
        Debug.Log("AddBattleReward");
        GameClientMgr.AddBattleReward(_doneAddBattleReward, defferedCallback);
	}
    
    /// <summary>
    /// Leaves the game server whatever the result, before the callback runs, so the callback
    /// already sees the battle connection closed.
    /// </summary>
    private static void _doneAddBattleReward(ServerResult result, object obj, object _callbackParam = null) 
    {
    	Debug.Log("_doneAddBattleReward: "+result);
        System.Action<DATASET> callback = null;
        if (_callbackParam != null)
        {
            callback = (System.Action<DATASET>)_callbackParam;
        }
        DATASET returnDs = new DATASET();
        if (result == ServerResult.Success)
        {
            returnDs.Add("comparebool", true);
        }
        else
        {
            returnDs.Add("comparebool", false);
            returnDs.Add("message", TranslateResultCodeToString(Instance.API_Add_BattleReward, result));
        }
        
		ClientBattleManager.Instance.LeaveGameServer();
        if(callback != null)
            callback(returnDs);
    }
    
    /// <summary>
    /// On success with a prize, reports its ID, amount and ITEM_TYPE. Gems and gold get a text
    /// built from the same string IDs as MSGID_Gem and MSGID_Gold plus the amount. Heroes and skins
    /// read "path_hi", "bundle" and the localized name from their repo. For any other reward type
    /// repoID stays 0, so only the ID fields and comparebool are sent. A missing response or prize
    /// gives comparebool false with no message.
    /// </summary>
    private static void _doneSpinReward(ServerResult result, object obj, object _callbackParam = null)
    {
        System.Action<DATASET> callback = null;
        if (_callbackParam != null)
        {
            callback = (System.Action<DATASET>)_callbackParam;
        }
        DATASET returnDs = new DATASET();
        if( result == ServerResult.Success )
        {
            if( obj != null )
            {   
                SpinBattleRewardResponse spinBattleReward = (SpinBattleRewardResponse)obj;
                if(spinBattleReward.PrizeWon != null)
                {
                    returnDs.Add("comparebool", true);
                    int prizeId = spinBattleReward.PrizeWon.itemID;
                    int repoID = 0;
                    string repoDataKey = "path";  
                    Debug.Log("reward id: "+prizeId+" : "+spinBattleReward.PrizeWon.rewardItemType+" : "+ spinBattleReward.PrizeWon.rewardAmount);
                    returnDs.Add("id", prizeId);
                    returnDs.Add("rewardid", prizeId);
                    returnDs.Add("rewardamount", spinBattleReward.PrizeWon.rewardAmount);  
                    returnDs.Add("isspinreward", true); 
                    
                    switch(spinBattleReward.PrizeWon.rewardItemType)
                    {
                        case BattleRewardType.GEM:
                            returnDs.Add("type", (int)ITEM_TYPE.GEM);
                            returnDs.Add("message", LanguageManager.GetString(111) +" : "+spinBattleReward.PrizeWon.rewardAmount);                       
                            break;
                        case BattleRewardType.GOLD:
                            returnDs.Add("type", (int)ITEM_TYPE.GOLD);
                            returnDs.Add("message", LanguageManager.GetString(110) +" : "+spinBattleReward.PrizeWon.rewardAmount); 
                            break;
                        case BattleRewardType.HERO:
                            returnDs.Add("type", (int)ITEM_TYPE.HERO); 
                            repoID = RepoManager.Instance.HeroRepoID;
                            repoDataKey = "path_hi";
                            break;
                        case BattleRewardType.SKIN:
                            returnDs.Add("type", (int)ITEM_TYPE.SKIN);  
                            repoID = RepoManager.Instance.SkinRepoID;
                            repoDataKey = "path_hi";
                            break;   
                    }
                    
                    if( repoID > 0)
                    {
                        List<DATASET> heroDS = RepoManager.GetRepoData(repoID, prizeId);
                        if(heroDS != null && heroDS.Count>0)
                        {                            
                            if(heroDS[0].ContainsKey(repoDataKey)){
                                returnDs.Add(repoDataKey, heroDS[0][repoDataKey]);
                            }
                            
                            if(heroDS[0].ContainsKey("bundle")){
                                returnDs.Add("bundle", heroDS[0]["bundle"]);
                            }

                            if(heroDS[0].ContainsKey("name")){
                                returnDs.Add("message", LanguageManager.ExtractFromLanguage( heroDS[0].GetTableList("name")) );
                            }
                        }
                    }
                }
                else            
                {   
                    Debug.Log("prize won is null");
                    returnDs.Add("comparebool", false);                
                }
            }
            else
            {
                Debug.Log("no reward info");
                returnDs.Add("comparebool", false);
            }
        }
        else
        {
            returnDs.Add("comparebool", false);
            returnDs.Add("message", TranslateResultCodeToString(Instance.API_SpinReward, result));
        }
        if(callback != null)
            callback(returnDs);  
    }
  
    
    /// <summary>
    /// Network-type failures are handled by context. During a battle (a ClientBattleManager
    /// exists), the player is notified and sent back to the main scene. Otherwise a reconnect is
    /// scheduled, with the popup shown only on the first attempt. A server kick also notifies and
    /// returns to the main scene. Other results change nothing here, but the friend-list move-out
    /// and disconnect events are raised in every case before the callback.
    /// </summary>
    private static void _onDisconnect(ServerResult result, object obj, object _callbackParam = null)
    {
        System.Action<DATASET> callback = null;
        if (_callbackParam != null)
        {
            callback = (System.Action<DATASET>)_callbackParam;
        }
        DATASET dataset = new DATASET();
        switch(result)
        {
            case ServerResult.TimeOut:
            case ServerResult.UnknownError:
            case ServerResult.ExceptionError:
            case ServerResult.ServerError:
            case ServerResult.NetworkError:
            case ServerResult.PhotonError:
                if(ClientBattleManager.Instance != null)
                {
                    dataset.Add("message", ServerManager.Instance.PhotonClient.OfflineReason);
                    NotifyAndKick(dataset);
                }
                else
                {
                    dataset.Add("message", ServerManager.Instance.PhotonClient.OfflineReason + "\nReconnecting...");                    
                    if(_retryCount == 0)
                        UIActionManager.ShowPopup(Instance.ReconnectPopupID, dataset);
                    RetryConnect(dataset);
                }
                break;   
            case ServerResult.PlayerKicked:
                dataset.Add("message", ServerManager.Instance.PhotonClient.OfflineReason);
                NotifyAndKick(dataset);
                break;
            default:
                break;
        }
        UIRaiseEvent.RaiseEventByID(Instance.EventID_FriendListMoveOut);
        UIRaiseEvent.RaiseEventByID(Instance.EventID_Disconnect);
        if(callback != null)
            callback(dataset);
    }
    

    /// <summary>
    /// The popup callback does the teardown, so nothing below runs until the player dismisses the
    /// notice. It clears flag 7, cancels any friend PvP with the stored opponent, cleans up AI and
    /// battle state if a match was running, and stops friend matchmaking. It then logs out,
    /// clearing stored credentials only when kick is true, and loads the "Main" scene. Within this
    /// class it is called without kick, so stored logins survive.
    /// </summary>
    public static void NotifyAndKick(DATASET dataset, bool kick = false)
    {
        UIRaiseEvent.RaiseEventByID(59);//can't have opponent if server down 
        UIActionManager.ShowPopup(Instance.NotificationPopupID, dataset, delegate(DATASET ds){
            
            UISetFlag.SetFlag(7, false, string.Empty);
            GameClientMgr.FriendPvpCancel(GameManager.GetOpponentUId(), delegate(ServerResult resultSrv, object obj, object customParm){}, null);

            if(InGameManager.Instance != null)
            {
                AIManager.Instance.CleanUp(); 
                ClientBattleManager.Instance.Reset(false);
            }
            GameManager.CancelFindFriendMatch();
                
            if(kick){
                Logout(new DATASET());                
            } else {               
                LogoutWithoutClearing(new DATASET());
            }
            UIActionManager.LoadSceneAsync("Main", Instance.MainPageID);
        });
    }
    
    /// <summary>
    /// Trace from a reset count: the first disconnect sees 0, so the popup opens and the count
    /// becomes 1; later disconnects take it to 2 and 3 without a popup. The next one finds 3,
    /// replaces the message with the fail-to-reconnect text and kicks. That gives three attempts
    /// per ResetRetryCount.
    /// </summary>
    private static void RetryConnect(DATASET callbackResult){
        
        if(_retryCount == 3)
        {//held on too long without response, auto kick sia
            callbackResult["message"] = LanguageManager.GetString(Instance.MSGID_FailToReconnect);
            NotifyAndKick(callbackResult);
        }else{
            _retryCount++;
            // The coroutine runs on the singleton, so the retry needs a live, active Instance.
            Instance.StartCoroutine( Instance.RetryConnectCoroutine() );
        }   
    }
    
    /// <summary>
    /// Called once the lobby is joined, so the next disconnect opens the reconnect popup and gets
    /// its three retries again.
    /// </summary>
    public static void ResetRetryCount()
    {
        _retryCount = 0;
    }
    
    /// <summary>
    /// Waits 10 seconds, then closes the connection, leaves any game server and starts a new
    /// chat-server connection. The next disconnect or lobby join decides what happens after that.
    /// </summary>
    private IEnumerator RetryConnectCoroutine()
    {
        yield return new WaitForSeconds(10f);
        Debug.LogWarning("RetryConnectCoroutine "+_retryCount);
        ServerManager.Instance.PhotonClient.Disconnect();
        ServerManager.Instance.LeaveGameServer();
		ServerManager.Instance.ReconnectToChatServer();
    }
    
    /// <summary>
    /// Built only from the donation stored by the last reward-list response; empty when none is
    /// stored.
    /// </summary>
    public static DATASET GetDonationInfo()
    {
        DATASET dataset = new DATASET();
        _ConvertDonationInfoToDATASET(ref dataset);
        return dataset;
    }
    
    /// <summary>
    /// The input dataset is the callback parameter. A "callback" in it receives the same dataset,
    /// filled with donation fields and "hasactivedonation".
    /// </summary>
    public static void GetDonationRewardList(DATASET data)
    {        
        UIManager.ShowLoading(true, false, string.Empty);
        GameClientMgr.GetDonationRewardList(GetDonationRewardListCallback, data);        
    }
    
    public static void GetDonationSummary(int id, object callbackParam)
    {        
        GameClientMgr.GetDonationSummary(id, GetDonationSummaryCallback, callbackParam);        
    }

    /// <summary>
    /// Set to the first reward in a list response whose status is NEW, IN_PROGRESS or SUCCEEDED. It
    /// is left as it was when a response has none.
    /// </summary>
    public static DonationReward StoredActiveDonation
    {
        get;
        private set;
    }
    /// <summary>
    /// The active reward's ID, or the ID of the last reward in the response when none is active. It
    /// is unchanged for an empty list.
    /// </summary>
    public static long LastActiveDonationId{
        get; 
        private set;
    }
    /// <summary>
    /// Set to true when any reward in a list response has status NEW.
    /// </summary>
    public static bool CanDonate
    {
        get;
        private set;
    }

    /// <summary>
    /// On success, stores the first active reward. It writes that reward's fields into the caller's
    /// dataset and copies the player's own donated amount for it when the response has one. The
    /// active ID, the donate flag and "hasactivedonation" are updated next, and then the dataset's
    /// "callback" runs. On failure only the overlay is hidden.
    /// </summary>
    private static void GetDonationRewardListCallback(ServerResult result, object o, object parm)
    {
        if(result == ServerResult.Success)
        {
            GetDonationRewardListResponse resp = (GetDonationRewardListResponse)o;            
            DATASET dataset = (DATASET)parm;            
            
            bool flagged = false;
            
            foreach(DonationReward reward in resp.DonationRewards)
            {
                if( reward.Status == DonationRewardStatus.NEW ||
                    reward.Status == DonationRewardStatus.IN_PROGRESS || 
                    reward.Status == DonationRewardStatus.SUCCEEDED)
                {
                    StoredActiveDonation = reward;
                    if(parm != null && parm is DATASET){
                        _ConvertDonationInfoToDATASET(ref dataset);
                        if(resp.MyDonations.ContainsKey(reward.Id)){
                            PlayerManager.MyDonationAmount = resp.MyDonations[reward.Id];
                        }
                    }
                    flagged = true;
                    LastActiveDonationId = reward.Id;
                    break;
                }                
            }
            
            foreach(DonationReward reward in resp.DonationRewards)
            {
                if( reward.Status == DonationRewardStatus.NEW){
                    CanDonate = true;                    
                }
            }
            
            // Fallback when nothing is active: the last entry's ID is used, taken in the server's
            // list order.
            if(!flagged && resp.DonationRewards.Count > 0){
                LastActiveDonationId = resp.DonationRewards[resp.DonationRewards.Count-1].Id;
            }
            
            dataset["hasactivedonation"] = flagged;
                     
            if(dataset.ContainsKey("callback"))
            {
                System.Action<DATASET> callback = (System.Action<DATASET>)dataset["callback"];
                if(callback != null)
                    callback(dataset);
            }
         
        }
        
        UIManager.ShowLoading(false, false, string.Empty);
    }
    
    /// <summary>
    /// Shows the overlay and sends the gem amount for donation id; SendDonationCallback hides it
    /// and reports the gold reward.
    /// </summary>
    public static void SendDonation(int gems, int id, System.Action<DATASET> defferedCallback)
    {        
        UIManager.ShowLoading(true, false, string.Empty);
        GameClientMgr.SendDonation(gems, id, SendDonationCallback, defferedCallback);        
    }
    
    /// <summary>
    /// comparebool mirrors success. On success the message is the general success text and "reward"
    /// holds the gold granted. A failure is translated under the donation context.
    /// </summary>
    private static void SendDonationCallback(ServerResult result, object o, object callbackParam)
    {
        UIManager.ShowLoading(false, false, string.Empty);
        DATASET callbackResult = new DATASET();
        callbackResult.Add("comparebool", result == ServerResult.Success); 
        if(result == ServerResult.Success)
        {
            callbackResult.Add("message", LanguageManager.GetString(Instance.MSGID_Success));
            SendDonationResponse resp = (SendDonationResponse)o;
            callbackResult.Add("reward", resp.GoldReward);
        }
        else
        {
            callbackResult.Add("message", TranslateResultCodeToString(Instance.API_Donation, result));
        }
        
        System.Action<DATASET> callback = (System.Action<DATASET>)callbackParam;
        callback(callbackResult);
    }
    
    /// <summary>
    /// Sorts the donors by amount, highest first, and numbers the rows from 1. Example: amounts 50,
    /// 200 and 120 give rows 200, 120 and 50 at index 1, 2 and 3; the server's own rank is kept
    /// separately under "rank". The list is sent in a new dataset under "list", not in the caller's
    /// dataset. Failure produces no callback.
    /// </summary>
    private static void GetDonationSummaryCallback(ServerResult result, object o, object parm)
    {        
        if(result == ServerResult.Success)
        {
            if(parm != null && parm is DATASET){
                DATASET dataset = (DATASET)parm;
                GetDonationSummaryResponse resp = (GetDonationSummaryResponse)o;              
                resp.DonationSummary.Sort(delegate(DonationLog a, DonationLog b) 
                { 
                    return b.Amount.CompareTo(a.Amount);
                });                
                List<DATASET> donationLogDsList = new List<DATASET>();
                for(int i=0;i<resp.DonationSummary.Count;i++)
                {
                    DonationLog log = resp.DonationSummary[i];
                    DATASET logDs = new DATASET();
                    logDs.Add("index", (i+1));
                    logDs.Add("amount", log.Amount);                    
                    logDs.Add("UID", log.UId.ToString());
                    logDs.Add("battletag", log.BattleTag);
                    logDs.Add("rank", log.Rank);
                    List<DATASET> portraitDataset = RepoManager.GetRepoData(RepoManager.Instance.PortraitRepoID, log.PortraitId);
                    if(portraitDataset.Count > 0 && portraitDataset[0].ContainsKey("sprite"))                      
                        logDs.Add("sprite", portraitDataset[0]["sprite"]);
                    donationLogDsList.Add(logDs);
                }
                
                if(dataset.ContainsKey("callback"))
                {
                    DATASET resultDataset = new DATASET();
                    resultDataset.Add("list", donationLogDsList);
                    System.Action<DATASET> callback = (System.Action<DATASET>)dataset["callback"];
                    if(callback != null)
                        callback(resultDataset);
                }
            }
        }
    }

    /// <summary>
    /// callbackParam must be a DATASET; its "callback" receives the match list.
    /// </summary>
    public static void GetLiveMatches(int id, object callbackParam)
    {
        GameClientMgr.GetLiveMatches(id, GetLiveMatchesCallback, callbackParam);
    }

    /// <summary>
    /// Writes "matchlist" into the caller's dataset: one entry per match with its ID, mode, server
    /// address and player rows. The "callback" is read with as, so a value of another type is
    /// treated as no callback.
    /// </summary>
    private static void GetLiveMatchesCallback(ServerResult result, object o, object parm)
    {
        DATASET dataset = (DATASET)parm;
        System.Action<DATASET> callback = dataset["callback"] as System.Action<DATASET>;
        GetMatchListResponse resp = (GetMatchListResponse)o;
        List<DATASET> dsList = new List<DATASET>();
        foreach(MatchInfo matchInfo in resp.MatchList){
            List<DATASET> playerDsList = new List<DATASET>();
            foreach(ProfileInfo playerInfo in matchInfo.Players){
                DATASET playerDs = new DATASET();
                playerDs.Add("avatarid", playerInfo.AvatarId);
                playerDs.Add("battletag", playerInfo.BattleTag);
                playerDs.Add("nickname", playerInfo.Nickname);
                playerDs.Add("UID", playerInfo.UId);
                List<DATASET> portraitDataset = RepoManager.GetRepoData(RepoManager.Instance.PortraitRepoID, playerInfo.Portrait);
                if(portraitDataset.Count > 0 && portraitDataset[0].ContainsKey("sprite"))                      
                    playerDs.Add("sprite", portraitDataset[0]["sprite"]);
                playerDsList.Add(playerDs);
            }
            
            DATASET matchDs = new DATASET();
            matchDs.Add("matchid", matchInfo.MatchId);
            matchDs.Add("matchmode", matchInfo.MatchMode);
            matchDs.Add("server", matchInfo.GameServerIP);
            matchDs.Add("players", playerDsList);
            dsList.Add(matchDs);
        }
        dataset["matchlist"] = dsList;
        if(callback != null)
            callback(dataset);
    }

    /// <summary>
    /// Requests the boss list; GetBossListCallback converts it for deferredCallback.
    /// </summary>
    public static void GetBossList(System.Action<DATASET> deferredCallback)
    { 
        GameClientMgr.GetBossList(GetBossListCallback, deferredCallback);        
    }

    /// <summary>
    /// "timerlength" is the number of seconds from server time to the next UTC midnight, shared by
    /// every boss row. Example: server time 22:00 UTC gives 7200. The begin, end and kill times are
    /// likewise seconds from the server clock, negative once passed. Reward tiers list their rank
    /// range, gold, gem and item ID lists. Nothing is called back on failure or with a null
    /// callback.
    /// </summary>
    private static void GetBossListCallback(ServerResult result, object o, object parm)
    {
        if(result == ServerResult.Success)
        {
            System.Action<DATASET> callback = (System.Action<DATASET>)parm;
            if(callback != null) 
            {
                BossFightResponse resp = (BossFightResponse)o;

                //Next day for reset
                DateTime nextDayOfReset = DateTime.UtcNow.Date.AddDays(1);
                TimeSpan elapsedTime = _CalculateRemainingTime(nextDayOfReset);
                double resetTime = elapsedTime.TotalSeconds;

                List<DATASET> bossListDs = new List<DATASET>();
                for(int i = 0; i < resp.BossList.Count; i++)
                {
                    BossInfo info = resp.BossList[i];
                    DATASET dataset = new DATASET();

                    dataset.Add("id", info.BossId);
                    dataset.Add("uid", info.UId);                    
                    dataset.Add("health", info.Health);
                    dataset.Add("curHealth", info.CurHealth);     
                    dataset.Add("entrancefee", info.EntranceFee);  
                    dataset.Add("currencytype", (int)info.CurrencyType);     
                    dataset.Add("todaytries", resp.ToDayTries);     
                    dataset.Add("timerlength", resetTime);

                    dataset.Add("begintimelength", _CalculateRemainingTime(info.BeginTime).TotalSeconds);
                    if(info.EndTime.HasValue)
                        dataset.Add("endtimelength", _CalculateRemainingTime(info.EndTime.Value).TotalSeconds);
                    if(info.KilledTime.HasValue)
                        dataset.Add("killedtimelength", _CalculateRemainingTime(info.KilledTime.Value).TotalSeconds);
                    dataset.Add("killeruid", info.KillerUid.ToString());                    
                    dataset.Add("status", (int)info.Status);
                    dataset.Add("isalive", info.IsAlive);                    
                    
                    dataset.Add("baseexpreward", info.BaseExpReward);
                    dataset.Add("expperdmgrewards", info.ExpPerDmgReward);
                    dataset.Add("maxexpreward", info.MaxExpReward);
                    dataset.Add("matchDuration", info.MatchDuration);
                    
                    List<BossReward> rewardList = info.Rewards;
                    if (rewardList != null)
                    {
                        List<DATASET> rewardsDsList = new List<DATASET>();
                        for (int j = 0; j<rewardList.Count; j++)
                        {
                            DATASET rewardDataset = new DATASET();
                            
                            BossReward reward = rewardList[j];
                            RewardInfo rewardInfo = reward.Prizes;
                            
                            rewardDataset.Add("rankstart", reward.RankStart);
                            rewardDataset.Add("rankend", reward.RankEnd);
                            rewardDataset.Add("gold", rewardInfo.Gold);
                            rewardDataset.Add("gem", rewardInfo.Gem);
                            
                            if(reward.Prizes.Hero != null)
                            {
                                List<DATASET> spriteList = _intListToListDataset(rewardInfo.Hero, "hero");                                   
                                rewardDataset.Add("hero", spriteList);
                            }
                            
                            if(reward.Prizes.Skin != null)
                            {
                                List<DATASET> spriteList = _intListToListDataset(rewardInfo.Skin, "skin");                                   
                                rewardDataset.Add("skin", spriteList);
                            }
                            
                            if(reward.Prizes.Portrait != null)
                            {
                                List<DATASET> spriteList = _intListToListDataset(rewardInfo.Portrait, "portrait");                                   
                                rewardDataset.Add("portrait", spriteList);
                            }
                            
                            if(reward.Prizes.Frame != null)
                            {
                                List<DATASET> spriteList = _intListToListDataset(rewardInfo.Frame, "frame");                                   
                                rewardDataset.Add("frame", spriteList);
                            }
                            
                            rewardsDsList.Add(rewardDataset);
                        }                                                
                        dataset.Add("rewards", rewardsDsList);
                    }
                    
                    List<DATASET> bossDs = RepoManager.GetRepoData(RepoManager.Instance.BossRepoID, info.BossId);
                    string bossName = string.Empty;
                    if(bossDs.Count > 0 && bossDs[0].ContainsKey("bossname"))
                    {
                        bossName = LanguageManager.ExtractFromLanguage(bossDs[0].GetTableList("bossname"));
                    }
                    
                    dataset.Add("name", bossName);
                    bossListDs.Add(dataset);
                }
                
                DATASET out_dataset = new DATASET();                
                out_dataset.Add("list", bossListDs);
                callback(out_dataset);
            }
        }
    }
    
    /// <summary>
    /// Wraps each int in its own single-key dataset so list UI can bind it. Example: [3, 8] with
    /// key "hero" gives [{hero: 3}, {hero: 8}].
    /// </summary>
    private static List<DATASET> _intListToListDataset(List<int> list, string intKey)
    {
        List<DATASET> outList = new List<DATASET>();
        for(int i = 0; i<list.Count; i++)
        {
            DATASET dataset = new DATASET();
            dataset.Add(intKey, list[i]);
            outList.Add(dataset);
        }
        return outList;
    }

    /// <summary>
    /// Requests the boss's damage board; GetBossLeaderboardCallback formats it.
    /// </summary>
    public static void GetBossLeaderboard(int bossId, System.Action<DATASET> deferredCallback)
    { 
        GameClientMgr.GetBossLeaderboard(bossId, GetBossLeaderboardCallback, deferredCallback);        
    }
    
    /// <summary>
    /// Rows follow the world leaderboard's rank and rank-change formatting, and add damage, match
    /// count and a mm:ss duration. The callback runs only when its Target is non-null.
    /// </summary>
    private static void GetBossLeaderboardCallback(ServerResult result, object obj, object _callbackParam = null) 
    {
        System.Action<DATASET> callback = null;
        if (_callbackParam != null)
        {
            callback = (System.Action<DATASET>)_callbackParam;
        }
        DATASET dataset = new DATASET();
        List<BossLeaderboardEntry> leaderboardList = (List<BossLeaderboardEntry>)obj;
        if( result == ServerResult.Success )
        {  
            dataset.Add("comparebool", true);
            List<DATASET> leaderboardDsList = new List<DATASET>();
            if(leaderboardList != null)
            {
                for(int i=0;i<leaderboardList.Count;i++)
                {
                    DATASET tableData = new DATASET();
                    tableData.Add("index", (i+1));
                    if(leaderboardList[i].Rank >= int.MaxValue)
                        tableData.Add("rank", "> 1000" );
                    else
                        tableData.Add("rank", leaderboardList[i].Rank);
                    tableData.Add("UID", leaderboardList[i].UId.ToString());
                    tableData.Add("nickname", leaderboardList[i].Name);
                    tableData.Add("damage", leaderboardList[i].Damaged);
                    tableData.Add("totalMatch", leaderboardList[i].TotalMatch);
                    int rankChange = leaderboardList[i].RankChange;
                    tableData.Add("rankchange", (rankChange > 0) ? "+" + rankChange.ToString() : rankChange.ToString());
                    List<DATASET> portraitDataset = RepoManager.GetRepoData(RepoManager.Instance.PortraitRepoID, leaderboardList[i].PortraitId);
                    if(portraitDataset.Count > 0 && portraitDataset[0].ContainsKey("sprite"))
                        tableData.Add("sprite", portraitDataset[0]["sprite"]);
                    tableData.Add("netwin", leaderboardList[i].PortraitId);
                    int duration = leaderboardList[i].Duration;
                    int minutes = duration / 60;
                    // Splits seconds into minutes and the remainder and pads each below 10 with a
                    // leading zero. Example: 125 gives "02:05", 600 gives "10:00", and 3725 gives
                    // "62:05", because hours are not split out.
                    int seconds = duration - minutes * 60;
                    tableData.Add("duration", (minutes < 10 ? "0" : string.Empty) + minutes + ":" + (seconds < 10 ? "0" : string.Empty) + seconds);
                    leaderboardDsList.Add(tableData);
                }
            }
            
            dataset.Add("list", leaderboardDsList); 
        }else{
            dataset.Add("comparebool", false);            
        }
        
        /** ADD MESSAGE **/
        dataset.Add("message", TranslateResultCodeToString(Instance.API_Get_Boss_Leaderboard, result));
               
        if(callback != null && callback.Target != null)
            callback(dataset);
    }
    
    /// <summary>
    /// "teammode" is unboxed with (int), so it must be a boxed int exactly; a boxed long or other
    /// type throws InvalidCastException. "teamlogo" must be a TeamLogo. Missing keys keep a FREE
    /// mode, an empty name and a default logo.
    /// </summary>
    public static void CreateTeam(DATASET input, System.Action<DATASET> defferedCallback)
    {   
        string teamName = string.Empty;
        TeamMode teamMode = TeamMode.FREE;     
        TeamLogo teamLogo = new TeamLogo();
        
        if (input.ContainsKey("teamname"))      teamName = (string)input["teamname"];
        if (input.ContainsKey("teammode"))      teamMode = (TeamMode)(int)input["teammode"];
        if (input.ContainsKey("teamlogo"))      teamLogo = (TeamLogo)input["teamlogo"];

        UIManager.ShowLoading(true, false, LanguageManager.GetString(148));
        GameClientMgr.CreateTeam(teamName, teamMode, teamLogo, _doneCreateTeam, defferedCallback);        
    }

    /// <summary>
    /// On success the player's team member info is refreshed before the UI hears back, and
    /// GetMyTeamMemberInfo hands returnDs to the callback once that request completes. On failure
    /// the callback gets returnDs at once.
    /// </summary>
    private static void _doneCreateTeam(ServerResult result, object o, object parm)
    {
        Debug.Log("_doneCreateTeam"+result);
        System.Action<DATASET> callback = null;
        if (parm != null)
        {
            callback = (System.Action<DATASET>)parm;
        }
        UIManager.ShowLoading(false, false, string.Empty);
        DATASET returnDs = new DATASET();
        returnDs.Add("message", TranslateResultCodeToString(Instance.API_TEAM_SYSTEM, result));
        
        if (result == ServerResult.Success)
        {
            returnDs.Add("comparebool", true);  
            GetMyTeamMemberInfo(returnDs, callback);
        }
        else
        {
            returnDs.Add("comparebool", false);
            if (callback != null)
            {
                callback(returnDs);
            }
        }
    }

    /// <summary>
    /// Team 0 is sent when "teamid" is absent; _doneGetTeamInfo converts the reply and hides the
    /// overlay.
    /// </summary>
    public static void GetTeamInfo(DATASET input, System.Action<DATASET> deferredCallback)
    {
        int teamId = 0;
        
        if(input.ContainsKey("teamid")) teamId = System.Convert.ToInt32(input["teamid"]);

        UIManager.ShowLoading(true, false, LanguageManager.GetString(149));
        GameClientMgr.GetTeamInfo(teamId, _doneGetTeamInfo, deferredCallback); 
    }
    
    /// <summary>
    /// A successful result with no team object is reported as comparebool false. The message is the
    /// translated code in both cases.
    /// </summary>
    private static void _doneGetTeamInfo(ServerResult result, object obj, object parm)
    { 
        System.Action<DATASET> callback = null;
        if(parm != null)
        {
            callback = (System.Action<DATASET>)parm;
        }
        UIManager.ShowLoading(false, false, string.Empty);
        DATASET teamDataset = new DATASET();
        
        if(result == ServerResult.Success)
        {            
            if(obj != null)
            {
                TeamInfo teamInfo = (TeamInfo)obj;            
                //DEBUG
                Debug.Log("_doneGetTeamInfo Success");                   
                _ConvertTeamInfoToDATASET(ref teamInfo, ref teamDataset);
                teamDataset.Add("comparebool", true); 
            }else            
                teamDataset.Add("comparebool", false);                 

        }else{
            teamDataset.Add("comparebool", false);
        }  

        teamDataset.Add("message", TranslateResultCodeToString(Instance.API_TEAM_SYSTEM, result));
        
        if(callback != null)
            callback(teamDataset);
        
    }    
    
    /// <summary>
    /// Writes the team's fields through the indexer, then a "list" of members numbered from 1 in
    /// server order with their role, status, record and portrait. Portraits go under "portrait"
    /// here, not "sprite". An absent member list gives an empty "list".
    /// </summary>
    private static void _ConvertTeamInfoToDATASET(ref TeamInfo teamInfo, ref DATASET teamDataset)
    {     
        teamDataset["teamid"] = teamInfo.ID;     
        teamDataset["name"] = teamInfo.Name;
        teamDataset["membercount"] = teamInfo.MemCount;
        teamDataset["maxmembercount"] = teamInfo.MaxMemCount;
        teamDataset["netwin"] = teamInfo.NetWin;
        teamDataset["lose"] = teamInfo.Lose;
        teamDataset["win"] = teamInfo.Win;
        teamDataset["leaderid"] = teamInfo.LeaderID;
        teamDataset["leadername"] = teamInfo.LeaderBattleTag;
        teamDataset["mode"] = (int)teamInfo.Mode;
        
        List<TeamMemberInfo> memberInfo = teamInfo.TeamMembers;
        List<DATASET> memberDsList = new List<DATASET>();
        
        if (memberInfo != null)
        {
            for (int i = 0; i < memberInfo.Count; i++)
            {
                DATASET memberInfoDataset = new DATASET();
    
                memberInfoDataset.Add("index", (i + 1));
                memberInfoDataset.Add("rank", (i + 1));
                memberInfoDataset.Add("UID", memberInfo[i].MemberID);
                memberInfoDataset.Add("battletag", memberInfo[i].BattleTag);
                memberInfoDataset.Add("memberstatus", (int)memberInfo[i].Status);
                memberInfoDataset.Add("memberrole", (int)memberInfo[i].Role);
                memberInfoDataset.Add("userlose", memberInfo[i].Lose);
                memberInfoDataset.Add("userwin", memberInfo[i].Win);
                memberInfoDataset.Add("usernetwin", memberInfo[i].NetWin);
                memberInfoDataset.Add("teamid", memberInfo[i].TeamID);
                
                List<DATASET> portraitDataset = RepoManager.GetRepoData(RepoManager.Instance.PortraitRepoID, memberInfo[i].Portrait);
                
                if(portraitDataset.Count > 0 && portraitDataset[0].ContainsKey("sprite"))                      
                    memberInfoDataset.Add("portrait", portraitDataset[0]["sprite"]);
                
                // add to list
                memberDsList.Add(memberInfoDataset);
            }
        }
        
        teamDataset["list"] = memberDsList;
    }
    
    /// <summary>
    /// The input is the callback parameter. _doneGetPlayerTeamMemberInfo adds the member fields and
    /// opens "popupid" or calls "callback".
    /// </summary>
    public static void GetPlayerTeamMemberInfo(DATASET input)
    {
        long uid = 0;
        
        if( input.ContainsKey("UID") )         
            uid = System.Convert.ToInt64(input["UID"]);   
        
        UIManager.ShowLoading(true, false, LanguageManager.GetString(148));
        GameClientMgr.GetUserInfo(uid, GameClientMgr.CallbackType.CBT_GET_USER_TEAMMEMBERINFO, _doneGetPlayerTeamMemberInfo, input); 
    }
    
    /// <summary>
    /// Adds the member fields to the caller's dataset and shows it, the same popup-or-callback
    /// choice as the other lookup handlers. On failure only the overlay is hidden.
    /// </summary>
    private static void _doneGetPlayerTeamMemberInfo(ServerResult result, object obj, object parm = null)
    {
        if( result == ServerResult.Success )
        {   
            TeamMemberInfo memberInfo = (TeamMemberInfo)obj;
            //DEBUG
            Debug.Log("_doneGetPlayerTeamMemberInfo Success");
            DATASET memberInfoDataset = (DATASET)parm;
                   
            _ConvertTeamMemberInfoToDATASET(ref memberInfo, ref memberInfoDataset);
            
            int popupId = 0;
            if( memberInfoDataset.ContainsKey("popupid") )
            {
                popupId = int.Parse(memberInfoDataset["popupid"].ToString());
                UIActionManager.ShowPopup(popupId, memberInfoDataset);
            }
            else if( parm != null && parm is DATASET )
            {
                DATASET dataset = (DATASET)parm; 
                if( dataset.ContainsKey("callback") )
                {
                    System.Action<DATASET> callback = null;
                    callback = (System.Action<DATASET>)dataset["callback"];
                    
                    if(callback != null)
                        callback(memberInfoDataset); 
                }
            }                       
        }              
        UIManager.ShowLoading(false, false, string.Empty); 
    }
    
    /// <summary>
    /// Refreshes the local player's team member info on the server side. The given input and
    /// callback are wrapped together as the callback parameter.
    /// </summary>
    public static void GetMyTeamMemberInfo(DATASET input, System.Action<DATASET> deferredCallback)
    {        
        DATASET callbackParams = new DATASET();        
        callbackParams.Add("input", input);
        callbackParams.Add("callback", deferredCallback);        
        
        UIManager.ShowLoading(true, false, LanguageManager.GetString(148));
        GameClientMgr.GetMyTeamMemberInfo(_doneGetMyTeamMemberInfo, callbackParams); 
    }
    
    /// <summary>
    /// The response object is not read here. The wrapped callback receives the original input
    /// dataset once the request completes, whether it succeeded or not, provided both wrapped
    /// values have the expected types.
    /// </summary>
    private static void _doneGetMyTeamMemberInfo(ServerResult result, object o, object parm)
    {   
        UIManager.ShowLoading(false, false, string.Empty);
        if( parm != null && parm is DATASET )
        {
            DATASET paramsDataset = (DATASET)parm;             
            if(paramsDataset.ContainsKey("input") && paramsDataset.ContainsKey("callback"))
            {                
                object inputObj = paramsDataset["input"];
                object callbackObj = paramsDataset["callback"];
                if(inputObj != null && inputObj is DATASET && callbackObj != null && callbackObj is System.Action<DATASET>)
                {
                    DATASET input = (DATASET)inputObj;
                    System.Action<DATASET> callback = (System.Action<DATASET>)callbackObj;                    
                    callback(input);                                    
                }
            }
        } 
    }

    /// <summary>
    /// Dates are shown as local short dates; "dateleft" is written only when the member has left.
    /// Portraits go under "portrait".
    /// </summary>
    private static void _ConvertTeamMemberInfoToDATASET(ref TeamMemberInfo memberInfo, ref DATASET teamMemberDataset)
    {
        teamMemberDataset["battletag"] = memberInfo.BattleTag;
        teamMemberDataset["teamid"] = memberInfo.TeamID;
        teamMemberDataset["nickname"] = memberInfo.Nickname;
        teamMemberDataset["UID"] = memberInfo.MemberID;
        teamMemberDataset["memberrole"] = (int)memberInfo.Role;
        teamMemberDataset["memberstatus"] = (int)memberInfo.Status;
        teamMemberDataset["netwin"] = memberInfo.NetWin;
        teamMemberDataset["lose"] = memberInfo.Lose;
        teamMemberDataset["win"] = memberInfo.Win;
        teamMemberDataset["datejoined"] = Helper.ConvertToLocalTime(memberInfo.DateJoined).ToShortDateString();
        
        if(memberInfo.DateLeft != null)
            teamMemberDataset["dateleft"] = Helper.ConvertToLocalTime(memberInfo.DateLeft.Value).ToShortDateString();
            
        teamMemberDataset["canjoin"] = (int)memberInfo.CanJoin;
        
        List<DATASET> portraitDataset = RepoManager.GetRepoData(RepoManager.Instance.PortraitRepoID, memberInfo.Portrait);
        
        if(portraitDataset.Count > 0 && portraitDataset[0].ContainsKey("sprite"))                      
            teamMemberDataset["portrait"] = portraitDataset[0]["sprite"];
    }

    /// <summary>
    /// All three logo parts must be present and non-negative. Otherwise no request is made and the
    /// callback is not called.
    /// </summary>
    public static void ChangeTeamLogo(DATASET input, System.Action<DATASET> deferredCallback)
    {
        int backgroundIcon = -1;
        int foregroundIcon = -1;
        int frameIcon = -1;
        
        if (input.ContainsKey("background"))        
            backgroundIcon = System.Convert.ToInt32(input["background"]);
        
        if (input.ContainsKey("foreground"))        
            foregroundIcon = System.Convert.ToInt32(input["foreground"]);
         
        if (input.ContainsKey("frame"))        
            frameIcon = System.Convert.ToInt32(input["frame"]);

        if(backgroundIcon >= 0 && foregroundIcon >= 0 && frameIcon >= 0)
        {
            UIManager.ShowLoading(true, false, LanguageManager.GetString(148));
            GameClientMgr.TeamChangeLogo(new TeamLogo { Background = backgroundIcon, Foreground = foregroundIcon, Frame = frameIcon }, _doneChangeTeamLogo, deferredCallback);            
        }
    }
    
    private static void _doneChangeTeamLogo(ServerResult result, object o, object parm)
    {   
        System.Action<DATASET> callback = null;
        if (parm != null)
        {
            callback = (System.Action<DATASET>)parm;
        }
        UIManager.ShowLoading(false, false, string.Empty);
        if (result == ServerResult.Success)
        {
            DATASET returnDs = new DATASET();
            returnDs.Add("comparebool", true);
            returnDs.Add("message", TranslateResultCodeToString(Instance.API_TEAM_SYSTEM, result));
            if (callback != null)
                callback(returnDs);
        }
        else
        {
            DATASET returnDs = new DATASET();
            returnDs.Add("comparebool", false);
            returnDs.Add("message", TranslateResultCodeToString(Instance.API_TEAM_SYSTEM, result));         
            if (callback != null)
                callback(returnDs);
        }
    }
    
    /// <summary>
    /// Convert.ToInt32 accepts any numeric or numeric-text value for "mode", unlike the direct
    /// unbox in CreateTeam. A missing mode sends FREE.
    /// </summary>
    public static void ChangeJoinTeamMethod(DATASET input, System.Action<DATASET> defferedCallback)
    {
        TeamMode mode = TeamMode.FREE;
        
        if(input.ContainsKey("mode"))
        {
            mode = (TeamMode)System.Convert.ToInt32(input["mode"]);
        }
        Debug.Log("CHANGEJOIMETHOD: mode " + mode);
        
        UIManager.ShowLoading(true, false, LanguageManager.GetString(148));
        GameClientMgr.TeamChangeJoinMethod(mode, _doneChangeJoinTeamMethod, defferedCallback);
    }  
    
    private static void _doneChangeJoinTeamMethod(ServerResult result, object o, object parm)
    {   
        System.Action<DATASET> callback = null;
        if (parm != null)
        {
            callback = (System.Action<DATASET>)parm;
        }
        UIManager.ShowLoading(false, false, string.Empty);
        
        DATASET returnDs = new DATASET();
        if (result == ServerResult.Success)
        {
            returnDs.Add("comparebool", true);
        }
        else
        {
            returnDs.Add("comparebool", false);
        }
        
        returnDs.Add("message", TranslateResultCodeToString(Instance.API_TEAM_SYSTEM, result));
        
        if (callback != null)
            callback(returnDs);
            
    }  
    
    /// <summary>
    /// On success _doneDisbandTeam refreshes the player's team info before calling back.
    /// </summary>
    public static void DisbandTeam(System.Action<DATASET> defferedCallback)
    {   
        UIManager.ShowLoading(true, false, LanguageManager.GetString(148));
        GameClientMgr.TeamDisband(_doneDisbandTeam, defferedCallback);
    }  
    
    /// <summary>
    /// Same success-refreshes-then-callback pattern as _doneCreateTeam.
    /// </summary>
    private static void _doneDisbandTeam(ServerResult result, object o, object parm)
    {  
        Debug.Log("_doneDisbandTeam: "+result);
        System.Action<DATASET> callback = null;
        if (parm != null)
        {
            callback = (System.Action<DATASET>)parm;
        }
        UIManager.ShowLoading(false, false, string.Empty);
        DATASET returnDs = new DATASET();
        returnDs.Add("message", TranslateResultCodeToString(Instance.API_TEAM_SYSTEM, result));
        if (result == ServerResult.Success)
        { 
            returnDs.Add("comparebool", true);
            GetMyTeamMemberInfo(returnDs, callback);            
        }
        else
        {
            returnDs.Add("comparebool", false);  
            if(callback != null)
            {
                callback(returnDs);                
            }          
        }
    }
    
    /// <summary>
    /// On success _doneLeaveTeam refreshes the player's team info before calling back.
    /// </summary>
    public static void LeaveTeam(System.Action<DATASET> defferedCallback)
    {   
        UIManager.ShowLoading(true, false, LanguageManager.GetString(148));
        GameClientMgr.TeamLeave(_doneLeaveTeam, defferedCallback);
    }  
    
    private static void _doneLeaveTeam(ServerResult result, object o, object parm)
    {   
        System.Action<DATASET> callback = null;
        if (parm != null)
        {
            callback = (System.Action<DATASET>)parm;
        }
        UIManager.ShowLoading(false, false, string.Empty);       
        DATASET returnDs = new DATASET();
        returnDs.Add("message", TranslateResultCodeToString(Instance.API_TEAM_SYSTEM, result));
        if (result == ServerResult.Success)
        { 
            returnDs.Add("comparebool", true);
            GetMyTeamMemberInfo(returnDs, callback);            
        }
        else
        { 
            returnDs.Add("comparebool", false);
            if(callback != null)
            {       
                callback(returnDs);                
            }            
        }
    }
    
    /// <summary>
    /// Team 0 is sent when "teamid" is absent. On success the player's team info is refreshed
    /// before the callback.
    /// </summary>
    public static void JoinTeam(DATASET input, System.Action<DATASET> defferedCallback)
    {   
        int teamId = 0;
        if(input.ContainsKey("teamid")) teamId = System.Convert.ToInt32(input["teamid"]);

        UIManager.ShowLoading(true, false, LanguageManager.GetString(148));
        GameClientMgr.JoinTeam(teamId,  _doneJoinTeam, defferedCallback);
    }  
    
    private static void _doneJoinTeam(ServerResult result, object o, object parm)
    {  
        Debug.Log("_doneJoinTeam: "+result);
        System.Action<DATASET> callback = null;
        if (parm != null)
        {
            callback = (System.Action<DATASET>)parm;
        }
        UIManager.ShowLoading(false, false, string.Empty);
        
        DATASET returnDs = new DATASET();
        returnDs.Add("message", TranslateResultCodeToString(Instance.API_TEAM_SYSTEM, result));
        if (result == ServerResult.Success)
        { 
            returnDs.Add("comparebool", true);
            GetMyTeamMemberInfo(returnDs, callback);            
        }
        else
        {
            returnDs.Add("comparebool", false);     
            if(callback != null)
            {
                callback(returnDs);                
            }       
        }
    }
    
    /// <summary>
    /// Sends the keyword unchecked; _doneTeamSearch lists the matching teams.
    /// </summary>
    public static void TeamSearch(DATASET input, System.Action<DATASET> deferredCallback)
    { 
        string keyword = string.Empty;
        if(input.ContainsKey("keyword")) keyword = (string)input["keyword"];  

        UIManager.ShowLoading(true, false, LanguageManager.GetString(147));
        GameClientMgr.TeamSearch(keyword, _doneTeamSearch, deferredCallback);
    }
    
    /// <summary>
    /// A null response leaves teams null. On success that gives an empty "list" instead of an
    /// error.
    /// </summary>
    private static void _doneTeamSearch(ServerResult result, object obj, object parm = null)
    {
        System.Action<DATASET> callback = null;
        if( parm != null)
        {
            callback = (System.Action<DATASET>)parm;
        }
		
        DATASET searchDs = new DATASET();
        SearchTeamResponse searchTeamListResponse = (SearchTeamResponse)obj;
        List<TeamInfo> teams = (searchTeamListResponse != null) ? searchTeamListResponse.TeamList : null;
		
        if( result == ServerResult.Success )
        {
            searchDs.Add("comparebool", true);
            
            List<DATASET> teamList = new List<DATASET>();
            for(int i=0;teams != null && i<teams.Count; i++)
            {
                TeamInfo teamInfo = teams[i];
                DATASET teamDs = new DATASET();
                _ConvertTeamInfoToDATASET(ref teamInfo, ref teamDs);
                
                // add to list
                teamList.Add(teamDs);
            }           
            
            searchDs.Add("list", teamList);
        }
        else{
            searchDs.Add("comparebool", false);              
        }
        
        /** ADD MESSAGE **/
        searchDs.Add("message", TranslateResultCodeToString(Instance.API_TEAM_SYSTEM, result));
               
        if(callback != null)
            callback(searchDs);
            
        UIManager.ShowLoading(false, false, string.Empty);
    }
    
    /// <summary>
    /// As with GetLeaderboard, the coroutine body runs inside StartCoroutine, so the request is
    /// issued before the overlay is turned on here. _doneGetTeamLeaderboard turns it off.
    /// </summary>
    public static void GetTeamLeaderboard(DATASET input)
    {
        //result will be passed on the leaderboard manager through the distributed dataset
        Instance.StartCoroutine("_getTeamLeaderboard", input);
        UIManager.ShowLoading(true, false, string.Empty);
    }
    
    /// <summary>
    /// A missing "limit" sends -1.
    /// </summary>
    private System.Collections.IEnumerator _getTeamLeaderboard(DATASET input)
    {
        System.Action<DATASET> callback = null;
        int limit = -1;
        if( input.ContainsKey("limit") )
        {
            limit = System.Convert.ToInt32(input["limit"]);
        }
        if( input.ContainsKey("callback") )
        {
            callback = (System.Action<DATASET>)input["callback"];
        }
        
        GameClientMgr.GetTeamLeaderboard(limit, _doneGetTeamLeaderboard, callback);        
        yield break;   
    }
    
    /// <summary>
    /// Rows use the same rank display as the player boards, but "rankchange" is the raw number
    /// without a "+" prefix. The message uses the leaderboard context, and the callback runs only
    /// when its Target is non-null.
    /// </summary>
    private static void _doneGetTeamLeaderboard(ServerResult result, object obj, object _callbackParam = null) 
    {   
        System.Action<DATASET> callback = null;
        
        if (_callbackParam != null)
        {
            callback = (System.Action<DATASET>)_callbackParam;
        }
        
        DATASET dataset = new DATASET();
        List<TeamLeaderboardEntry> lbEntries = (List<TeamLeaderboardEntry>)obj;
        
        Debug.Log("_doneGetTeamLeaderboard"+result);
        
        if( result == ServerResult.Success )
        {  
            dataset.Add("comparebool", true);
            List<DATASET> leaderboardDsList = new List<DATASET>();
            if(lbEntries != null)
            {
                for(int i=0;i<lbEntries.Count;i++)
                {
                    DATASET tableData = new DATASET();
                    tableData.Add("index", (i+1));
                    if(lbEntries[i].Rank >= int.MaxValue)
                        tableData.Add("rank", "> 1000" );
                    else
                        tableData.Add("rank", lbEntries[i].Rank);
                    tableData.Add("teamid", lbEntries[i].ID.ToString());
                    tableData.Add("name", lbEntries[i].Name);
                    tableData.Add("win", lbEntries[i].Win);
                    tableData.Add("loss", lbEntries[i].Lose);
                    tableData.Add("netwin", lbEntries[i].NetWin);
                    
                    tableData.Add("membercount", lbEntries[i].MemberCount);
                    tableData.Add("rankchange", lbEntries[i].RankChange);
                    tableData.Add("leaderid", lbEntries[i].LeaderID);
                    tableData.Add("leadername", lbEntries[i].LeaderName);
                    tableData.Add("level", lbEntries[i].Level);
                    tableData.Add("maxmembercount", lbEntries[i].MaxMemCount);
                    tableData.Add("mode", (int)lbEntries[i].Mode);
                    
                    // add to list
                    leaderboardDsList.Add(tableData);
                }
            }
            
            dataset.Add("list", leaderboardDsList); 
        }else{
            dataset.Add("comparebool", false);            
        }
        
        /** ADD MESSAGE **/
        dataset.Add("message", TranslateResultCodeToString(APIManager.Instance.API_Get_Leaderboard, result));
               
        if(callback != null && callback.Target != null)
            callback(dataset);
            
        UIManager.ShowLoading(false, false, string.Empty);
    }
    
    /// <summary>
    /// Requests suggested teams; the handler converts each with _ConvertTeamInfoToDATASET.
    /// </summary>
    public static void GetRecommendedTeamList(System.Action<DATASET> deferredCallback)
    {
        UIManager.ShowLoading(true, false, LanguageManager.GetString(148));
        GameClientMgr.GetRecommendedTeamList(_doneGetRecommendedTeamList, deferredCallback);
    }
    
    private static void _doneGetRecommendedTeamList(ServerResult result, object obj, object _callbackParam = null) 
    {
        System.Action<DATASET> callback = null;
        if (_callbackParam != null)
        {
            callback = (System.Action<DATASET>)_callbackParam;
        }
        DATASET dataset = new DATASET();
        List<TeamInfo> teamList = (List<TeamInfo>)obj;
        
        Debug.Log("_doneGetRecommendedTeamList"+result);
        
        if( result == ServerResult.Success )
        {  
            dataset.Add("comparebool", true);
            List<DATASET> teamInfoDsList = new List<DATASET>();
            if(teamList != null)
            {
                for(int i=0;i<teamList.Count;i++)
                {
                    TeamInfo teamInfo = teamList[i];
                    DATASET teamDs = new DATASET();
                    _ConvertTeamInfoToDATASET(ref teamInfo, ref teamDs);
                    teamInfoDsList.Add(teamDs);
                }
            }
            
            dataset.Add("list", teamInfoDsList); 
        }else{
            dataset.Add("comparebool", false);            
        }
        
        /** ADD MESSAGE **/
        dataset.Add("message", TranslateResultCodeToString(Instance.API_TEAM_SYSTEM, result));
               
        if(callback != null && callback.Target != null)
            callback(dataset);
            
        UIManager.ShowLoading(false, false, string.Empty);
    }

    /// <summary>
    /// Team 0 is sent when "teamid" is absent; the reply object is read as the rank number.
    /// </summary>
    public static void GetTeamRank(DATASET input, System.Action<DATASET> deferredCallback)
    {
        int teamId = 0;
        
        if(input.ContainsKey("teamid")) 
            teamId = System.Convert.ToInt32(input["teamid"]);

        UIManager.ShowLoading(true, false, LanguageManager.GetString(148));
        GameClientMgr.GetTeamRank(teamId, _doneGetTeamRank, deferredCallback); 
    }
    
    /// <summary>
    /// On success, the reply object is converted with Convert.ToInt32 and stored as "rank".
    /// </summary>
    private static void _doneGetTeamRank(ServerResult result, object o, object parm)
    { 
        System.Action<DATASET> callback = null;
        if(parm != null)
        {
            callback = (System.Action<DATASET>)parm;
        }
        UIManager.ShowLoading(false, false, string.Empty);
        DATASET teamRankDataset = new DATASET();
        
        if(result == ServerResult.Success)
        {            
            int rank = System.Convert.ToInt32(o);
            teamRankDataset.Add("rank", rank);
            teamRankDataset.Add("comparebool", true);            
        }else{
            teamRankDataset.Add("comparebool", false);
        }  
        Debug.Log("_doneGetTeamRank: "+result);

        
        teamRankDataset.Add("message", TranslateResultCodeToString(Instance.API_TEAM_SYSTEM, result));
        
        if(callback != null)
            callback(teamRankDataset);
        
    }    
    
    /// <summary>
    /// "UID" is read without a presence check and converted to int before the approval is sent.
    /// </summary>
    public static void TeamAcceptJoinRequest(DATASET Input, System.Action<DATASET> defferedCallback)
    {        
        int uID = System.Convert.ToInt32(Input["UID"]);
        UIManager.ShowLoading(true, false, LanguageManager.GetString(148));
        GameClientMgr.TeamApprove(uID, _doneTeamAcceptJoinRequest, defferedCallback);
    }
    
    /// <summary>
    /// Reports approval success or failure under the team context. The member info is not refreshed
    /// afterwards, unlike promotion.
    /// </summary>
    private static void _doneTeamAcceptJoinRequest(ServerResult result, object obj, object _callbackParam = null)
    {
        UIManager.ShowLoading(false, false, string.Empty);
        DATASET dataset = new DATASET();
        System.Action<DATASET> callback = (System.Action<DATASET>)_callbackParam;
        Debug.Log("_doneTeamAcceptJoinRequest :" + result);
        
        if (result == ServerResult.Success)
        {
            dataset.Add("comparebool", true);
        }
        else
        {
            dataset.Add("comparebool", false);
        }
        
        dataset.Add("message", TranslateResultCodeToString(Instance.API_TEAM_SYSTEM, result));
        
        if (callback != null)
        {
            callback(dataset);
        }
    }
    
    /// <summary>
    /// "UID" is read without a presence check, the same as in approval.
    /// </summary>
    public static void TeamRejectJoinRequest(DATASET Input, System.Action<DATASET> defferedCallback)
    {
        int uID = System.Convert.ToInt32(Input["UID"]);
        UIManager.ShowLoading(true, false, LanguageManager.GetString(148));
        GameClientMgr.TeamReject(uID, _doneTeamRejectJoinRequest, defferedCallback);
    }
    
    private static void _doneTeamRejectJoinRequest(ServerResult result, object obj, object _callbackParam = null)
    {
        UIManager.ShowLoading(false, false, string.Empty);
        DATASET dataset = new DATASET();
        System.Action<DATASET> callback = (System.Action<DATASET>)_callbackParam;
        Debug.Log("_doneTeamRejectJoinRequest :" + result);
        
        if (result == ServerResult.Success)
        {
            dataset.Add("comparebool", true);
        }
        else
        {
            dataset.Add("comparebool", false);
        }
        
        dataset.Add("message", TranslateResultCodeToString(Instance.API_TEAM_SYSTEM, result));
        
        if (callback != null)
        {
            callback(dataset);
        }
    }
    
    /// <summary>
    /// On success _doneTeamPromoteLeader refreshes the player's own team info, since their role may
    /// have changed, before calling back.
    /// </summary>
    public static void TeamPromoteLeader(DATASET Input, System.Action<DATASET> defferedCallback)
    {
        int tar_uID = System.Convert.ToInt32(Input["UID"]);
        UIManager.ShowLoading(true, false, LanguageManager.GetString(148));
        GameClientMgr.TeamPromoteLeader(tar_uID, _doneTeamPromoteLeader, defferedCallback);
    }
    
    private static void _doneTeamPromoteLeader(ServerResult result, object obj, object _callbackParam = null)
    {
        UIManager.ShowLoading(false, false, string.Empty);
        DATASET dataset = new DATASET();
        System.Action<DATASET> callback = (System.Action<DATASET>)_callbackParam;
        
        dataset.Add("message", TranslateResultCodeToString(Instance.API_TEAM_SYSTEM, result));
        Debug.Log("_doneTeamPromoteLeader :" + result);
        
        if (result == ServerResult.Success)
        {
            dataset.Add("comparebool", true);
            GetMyTeamMemberInfo(dataset, callback);
        }
        else
        {
            dataset.Add("comparebool", false);
            
            if (callback != null)
            {
                callback(dataset);
            }
        }
    }
    
    /// <summary>
    /// Reports the kick result directly; no member-info refresh follows.
    /// </summary>
    public static void TeamKick(DATASET Input, System.Action<DATASET> defferedCallback)
    {
        int tar_uID = System.Convert.ToInt32(Input["UID"]);
        UIManager.ShowLoading(true, false, LanguageManager.GetString(148));
        GameClientMgr.TeamKick(tar_uID, _doneTeamKick, defferedCallback);
    }
    
    private static void _doneTeamKick(ServerResult result, object obj, object _callbackParam = null)
    {
        UIManager.ShowLoading(false, false, string.Empty);
        DATASET dataset = new DATASET();
        System.Action<DATASET> callback = (System.Action<DATASET>)_callbackParam;
        Debug.Log("_doneTeamKick :" + result);
        
        if (result == ServerResult.Success)
        {
            dataset.Add("comparebool", true);
        }
        else
        {
            dataset.Add("comparebool", false);
        }
        
        dataset.Add("message", TranslateResultCodeToString(Instance.API_TEAM_SYSTEM, result));
        
        if (callback != null)
        {
            callback(dataset);
        }
    }
        
    /// <summary>
    /// Each pushed team event funnels into _onIncomingTeamEvent with its own UI event ID and
    /// message text.
    /// </summary>
    private static void _onIncomingTeamJoinAccept(ServerResult result, object obj, object _callbackParam = null) 
    { 
        Debug.Log("_onIncomingTeamJoinAccept");
        _onIncomingTeamEvent(obj, Instance.EventID_TeamJoinAccepted, Instance.MSGID_TeamJoinAccepted);
    }
    
    private static void _onIncomingTeamJoinReject(ServerResult result, object obj, object _callbackParam = null) 
    { 
        Debug.Log("_onIncomingTeamJoinReject");
        _onIncomingTeamEvent(obj, Instance.EventID_TeamJoinRejected, Instance.MSGID_TeamJoinRejected);
    }
    
    private static void _onIncomingTeamKick(ServerResult result, object obj, object _callbackParam = null) 
    { 
        Debug.Log("_onIncomingTeamKick");
        _onIncomingTeamEvent(obj, Instance.EventID_TeamKicked, Instance.MSGID_TeamKicked);       
        // After a kick, the cached team info is cleared so that it is fetched again.
        ServerManager.Instance.MyTeamInfoCached = null;
    }
    
    private static void _onIncomingTeamDisband(ServerResult result, object obj, object _callbackParam = null) 
    { 
        Debug.Log("_onIncomingTeamDisband");
        _onIncomingTeamEvent(obj, Instance.EventID_TeamDisbanded, Instance.MSGID_TeamDisbanded);
    }
    
    private static void _onIncomingTeamPromote(ServerResult result, object obj, object _callbackParam = null) 
    { 
        Debug.Log("_onIncomingTeamPromote");
        _onIncomingTeamEvent(obj, Instance.EventID_TeamPromoted, Instance.MSGID_TeamPromoted);
    }
    
    /// <summary>
    /// Handled only while the server flag is set. The event's key is removed from ServerManager's
    /// pending team messages; the object is cast to string, so another type throws. The player's
    /// team info is then refreshed, and the popup and UI event follow when that request completes.
    /// </summary>
    private static void _onIncomingTeamEvent(object obj, int eventId, int messageId) 
    { 
		if( UISetFlag.CheckFlag(Instance.FlagID_Server) )
        {  
            ServerManager.Instance.TeamEventMessages.Remove( (string)obj );

            DATASET dataset = new DATASET();
            dataset.Add("event", eventId);
            dataset.Add("message", LanguageManager.GetString(messageId));
            
            GetMyTeamMemberInfo(dataset, _onIncomingTeamEventCallback);
    	}
    }
    
    /// <summary>
    /// Receives the dataset built in _onIncomingTeamEvent, passed through GetMyTeamMemberInfo. It
    /// opens the team popup and raises the event ID stored under "event".
    /// </summary>
    private static void _onIncomingTeamEventCallback(object parm)
    {
        if(parm != null && parm is DATASET)
        {
            DATASET data = (DATASET)parm;
            UIActionManager.ShowPopup(Instance.TeamEventPopupID, data, _onIncomingTeamEventPopupDismissed);
			UIRaiseEvent.RaiseEventByID((int)data["event"]);
        }
    }
    
    private static void _onIncomingTeamEventPopupDismissed(DATASET parm)
    {
    	// Once the team popup closes, ServerManager is asked to flush queued friend requests.
    	ServerManager.Instance.AttemptToFlushFriendReq();
    }
    #endregion
}
