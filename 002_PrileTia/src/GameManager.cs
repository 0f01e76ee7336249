using System;
using System.Collections.Generic;
using System.Linq;
using PrileTia.Endgods;
using PrileTia.Endgods.BattleLogic;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.Net;
using PrileTia.Endgods.Net.Photon.Dto;
using PrileTia.Endgods.Net.Photon.Enum;

using UnityEngine;
using Holoville.HOTween;

using EGeNum = PrileTia.Endgods.Domain.Enum;
using MyDeck = PrileTia.Endgods.Domain.Deck;
using NetResult = PrileTia.Endgods.Net.Result.ServerResult;

/// <summary>
/// Client game manager
/// This is the overlord script for the game level
/// </summary>
public class GameManager : MonoBehaviour {
	public delegate void GameEventHandler(object parm);
	public delegate void GameTimeEventHandler(float timeScale);

	#region variables
	
	#region UI element IDs
		/// <summary>
		/// Raise event ID assigned in the inspector.
		/// This event is raised at app start
		/// </summary>
		public int AppLoadedEventID = 42;
		
		/// <summary>
		/// Raise event ID assigned in the inspector.
		/// This event is raised to remove any active "wait" popups
		/// </summary>
        public int DismissWaitPopupEventID = 14;
		
		/// <summary>
		/// Raise event ID assigned in the inspector.
		/// This event is raised to update the UI show the updated number of items in the combo reserve list
		/// </summary>
        public int ComboListCountChangeEventID = 70;
		
		/// <summary>
		/// Raise event ID assigned in the inspector.
		/// This event is raised to populate the combo reserve list with a hero's possible combos
		/// </summary>
        public int HeroAddToComboEventID = 77;
		
		/// <summary>
		/// UI Flag ID assigned in the inspector.
		/// This flag is used to indicate if the player's faction has won the battle
		/// </summary>
        public int BattleResultFlagID = 2;
		
		/// <summary>
		/// UI Flag ID assigned in the inspector.
		/// This flag is used to indicate the opponent's faction (Heaven/Hell)
		/// </summary>
        public int BattleOpponentFactionFlagID = 3;
		
		/// <summary>
		/// UI Flag ID assigned in the inspector.
		/// This flag is used to indicate the opponent's position in-game (Base A/Base B)
		/// </summary>
        public int BattleOpponentIndexFlagID = 4;
		
		/// <summary>
		/// Popup ID assigned in the inspector.
		/// This is the ID of the popup shown when a match is found in PVP
		/// </summary>
        public int OpponentInfoPopupID = 21;
		
		/// <summary>
		/// Popup ID assigned in the inspector.
		/// This is the ID of the popup shown when the player pauses the battle
		/// </summary>
		public int PausePopupID = 6;
		
		/// <summary>
		/// UIPage ID assigned in the inspector.
		/// This is the ID of the UI page used when battle starts
		/// </summary>
        public int DefaultInGamePageID = 4;
		
        /// <summary>
        /// Raise event ID assigned in the inspector.
        /// This event is raised when a spectator has successfully joined a match
        /// </summary>
        public int SpectatorJoinedEventID = 105;

        /// <summary>
        /// UIPage ID assigned in the inspector.
        /// This is the ID of the UI page used when spectating a match
        /// </summary>
        public int SpectatorInGamePageID = 16;

        /// <summary>
        /// Name of the pregame scene to load in editor
        /// </summary>
        public string DefaultInGameSceneName = "InGame";

        /// <summary>
        /// The key to check Skip Hero Check in PVP Room table
        /// </summary>
        public string SkipHeroCheckKey = "skipherocheck";
    #endregion

    #region Events
	/// <summary>
	/// Event raised when the game's time scale is changed for "slow-mo" effects
	/// </summary>
	public static event GameTimeEventHandler TimeScaleChangeEvent;
	
	/// <summary>
	/// Event raised when the battle starts
	/// </summary>
    public static event GameEventHandler GameStartEvent;
	
	/// <summary>
	/// Event raised when battle is paused/unpaused
	/// </summary>
    public static event GameEventHandler GamePauseEvent;
	
	/// <summary>
	/// Event raised when the battle ends
	/// </summary>
    public static event GameEventHandler GameEndEvent;
    #endregion

    /// <summary>
    /// API call ID in meta server for find match
    /// </summary>
    public int API_Find_Match = 27;
	
	/// <summary>
	/// The current game time scale
	/// </summary>
	private float _timeScale = 1f;
    #endregion

    #region properties
    /// <summary>
    /// Singleton instance
    /// </summary>
    public static GameManager Instance {
		get { return _instance; }
	}

	/// <summary>
	/// Current game time scale
	/// Will call a time change event when set!
	/// </summary>
	public float TimeScale {
		get { return _timeScale; }
		// The change event fires on every set, even when the value is the same.
		set {
			_timeScale = value;
			if (TimeScaleChangeEvent != null) {
				TimeScaleChangeEvent(_timeScale);
			}
		}
	}

	/// <summary>
	/// Flag for in-game pausing
	/// (setting shit in class valriables so code is faster and doesnt need to call UnityEngine.Time.timeScale over and over)
	/// </summary>
	public static bool IsPaused {
		get { return _isPaused; }
		// The handlers run before the event, so listeners see the adjusted timing.
		set {
			_isPaused = value;
			if (_isPaused) {
				_handlePause();
			} else {
				_handleUnpause();
			}
			if (GamePauseEvent != null)
				GamePauseEvent(_isPaused);
		}
	}

    /// <summary>
    /// Flag indicating if player successfully started this game session
    /// </summary>
    public static bool IsStarted {
        get { return _isStarted; }
    }

	/// <summary>
	/// Current game type
	/// </summary>
	public static GAMETYPE GameType {
		get { return _gameType; }
	}

    /// <summary>
    /// Gets the selected heroes for the deck
    /// </summary>
    /// <value>List of hero IDs representing the "deck"</value>
	public static MyDeck SelectedDeck {
		get { return _deck; }
	}
	
	/// <summary>
	/// True if the game is currently finding a match online
	/// </summary>
	public static bool IsFindingMatch {
		get { return _findingMatch; }
	}
	#endregion
	
	// ===== ===== ===== ===== =====
	// Utility
	// ===== ===== ===== ===== =====
	#region unity functions

	void Awake() {
		// A second instance removes itself and keeps the first as the singleton.
		if(Instance != null) { Destroy(this); return; }
		DontDestroyOnLoad(this);
        _instance = this;
	}
	
	void OnEnable() {
		if (_instance != this) return;
		AppLoader.AppLoadedEvent += _onAppLoaded;
		
		ClientBattleManager.BattleStarted += _onBattleStarted;
		ClientBattleManager.BattlePaused += _onBattlePaused;
		ClientBattleManager.BattleEnded += _onBattleEnded;
	}
	
	void OnDisable() {
		if (_instance != this) return;
		AppLoader.AppLoadedEvent -= _onAppLoaded;
		
		ClientBattleManager.BattleStarted -= _onBattleStarted;
		ClientBattleManager.BattlePaused -= _onBattlePaused;
		ClientBattleManager.BattleEnded -= _onBattleEnded;
	}
    #endregion

    void OnApplicationQuit ()
    {
        if (ClientBattleManager.Instance != null)
        {
            ClientBattleManager.Instance.LeaveGameServer();
        }
    }

    /// <summary>
    /// Builds lookup caches from repo data after the app loads: stage IDs per faction in campaign
    /// order, and hero IDs per faction with and without upgrades.
    /// </summary>
    void _onAppLoaded() {
        UIRaiseEvent.RaiseEventByID(AppLoadedEventID);

        _campaignList.Clear();
        List<DATASET> repoDataset = RepoManager.GetRepoData(RepoManager.Instance.CampaignRepoID);
        GAMEFACTION faction;
        for (int i = 0; i < repoDataset.Count; i++) {
            // The campaign dataset's key is used directly as the faction.
            faction = (GAMEFACTION)(repoDataset[i].Key);
            if (!_campaignList.ContainsKey(faction)) {
                _campaignList.Add(faction, new List<int>());
            }

            if (repoDataset[i].ContainsKey("levelid")) {
                List<DATATABLE> tableList = repoDataset[i].GetTableList("levelid");
                if (tableList != null) {
                    for (int j = 0; j < tableList.Count; j++) {
                        _campaignList[faction].Add(Convert.ToInt32(tableList[j].GetValue("id")));
                    }
                }
            }
        }

        _heroesByFaction.Clear();
        _heroesByFactionNoUpgrades.Clear();

        repoDataset = RepoManager.GetRepoData(RepoManager.Instance.HeroRepoID);
        // isUpgrade is only read right after it is set, so a value left from an earlier row is
        // never used.
        bool isUpgrade = false;
        for (int i = 0; i < repoDataset.Count; i++) {
            if (repoDataset[i].ContainsKey("faction")) {
                faction = (GAMEFACTION)Convert.ToInt32(repoDataset[i]["faction"]);
                if (!_heroesByFaction.ContainsKey(faction)) {
                    _heroesByFaction.Add(faction, new List<int>());
                }
                if (!_heroesByFactionNoUpgrades.ContainsKey(faction)) {
                    _heroesByFactionNoUpgrades.Add(faction, new List<int>());
                }

                _heroesByFaction[faction].Add(repoDataset[i].Key);

                // Heroes without an isupgrade key go only into the full list, never into the
                // no-upgrade list.
                if (repoDataset[i].ContainsKey("isupgrade")) {
                    isUpgrade = Convert.ToBoolean(repoDataset[i]["isupgrade"]);
                    if (!isUpgrade) {
                        _heroesByFactionNoUpgrades[faction].Add(repoDataset[i].Key);
                    }
                }
            }
        }
	}
	
	// ===== ===== ===== ===== =====
	// Flags
	// ===== ===== ===== ===== =====
	#region public functions
	
	/// <summary>
	/// Flag indicating player is currently in a continuous fpvp battle against the same person
	/// </summary>
    public static void SetInFPVPSeries(bool val) {
        _inFPVPSeries = val;
        // Leaving a series also clears the receiver role, so a new series starts as the inviter.
        if (!_inFPVPSeries) {
            _isFriendPvpRequestReceiver = false;
        }
    }

    /// <summary>
    /// Set if we are in FPVP Series, for message
    /// </summary>
    public static void SetInFPVPSeriesTrue() {
        SetInFPVPSeries(true);
    }

    /// <summary>
    /// Clear if we are in FPVP Series, for message
    /// </summary>
    public static void SetInFPVPSeriesFalse() {
        SetInFPVPSeries(false);
    }

	/// <summary>
	/// Gets the current FPVP series flag
	/// </summary>
    public static bool IsInFPVPSeries() {
		// A series counts only while an opponent UID is known; ResetOpponentInfo ends it in
		// effect.
		return GetOpponentUId() != 0 && _inFPVPSeries;
	}

	/// <summary>
	/// Sets the win/lose count for current player vs. specific opponent in FPVP series
	/// </summary>
    public static void SetFPVPWinLose(long friendUID, int winCount, int loseCount) {
        // Counts are kept as [wins, losses].
        if (!_fpvpWinLoseCount.ContainsKey(friendUID)) {
            _fpvpWinLoseCount[friendUID] = new int[2];
        }
        _fpvpWinLoseCount[friendUID][0] = winCount;
        _fpvpWinLoseCount[friendUID][1] = loseCount;
    }

    /// <summary>
    /// Clear the win/lose count
    /// </summary>
    public static void ClearFPVPWinLose() {
        SetInFPVPSeriesFalse();
        _fpvpWinLoseCount.Clear();
    }

    /// <summary>
    /// Ends the FPVP series.
    /// </summary>
    static public void EndFPVPSeries() {
        if (GetOpponentUId() != 0) {
            ServerManager.Instance.ResetFriendPVPSeries(GetOpponentUId());
        }
        // The local counts are zeroed only if this opponent already has an entry; GetOpponentUId
        // is read before ResetOpponentInfo clears it.
        ResetFPVPWinLose(GetOpponentUId());
        SetInFPVPSeriesFalse();
        ResetOpponentInfo ();
        SetGameType (GAMETYPE.NONE);
        SetSelectedStage (0);
    }

	/// <summary>
	/// Resets the win/lose count between current player and specific opponent
	/// </summary>
    public static void ResetFPVPWinLose(long friendUID) {
        if (_fpvpWinLoseCount.ContainsKey(friendUID)) {
            SetFPVPWinLose(friendUID, 0, 0);
        }
    }
	
	/// <summary>
	/// Increases the win/lose count between current player and specific opponent
	/// </summary>
	public static void IncreaseFPVPWinLose(long friendUID, bool win) {
		if(!_fpvpWinLoseCount.ContainsKey(friendUID)) {
			_fpvpWinLoseCount[friendUID] = new int[2];
		}
		if(win) {
			_fpvpWinLoseCount[friendUID][0]++;
		}
		else {
			_fpvpWinLoseCount[friendUID][1]++;
		}
	}

	/// <summary>
	/// Gets the total count of matches between current player and specific opponent
	/// </summary>
	public static int GetFPVPCount(long friendUID) {
		return GetFPVPWinCount(friendUID) + GetFPVPLoseCount(friendUID);
	}

	/// <summary>
	/// Gets the win count between current player and specific opponent
	/// </summary>
    public static int GetFPVPWinCount(long friendUID)
    {
        if (_fpvpWinLoseCount.ContainsKey(friendUID))
        {
            return _fpvpWinLoseCount[friendUID][0];
        }
        return 0;
    }

    /// <summary>
    /// Gets the lose count between current player and specific opponent
    /// </summary>
    public static int GetFPVPLoseCount(long friendUID) {
		if(_fpvpWinLoseCount.ContainsKey(friendUID)) {
			return _fpvpWinLoseCount[friendUID][1];
		}
		return 0;
	}
	
	/// <summary>
	/// Set target time scale with transition
	/// </summary>
	/// <param name="targetScale">Target scale.</param>
	/// <param name="timeToReach">Time to reach.</param>
	public static void SetTimeScale(float targetScale, float timeToReach) {
		// Returns early when already at the target so a running tween is not killed for no change.
		if(Instance.TimeScale == targetScale) return;
		// Any running transition is killed first, so two tweens never fight over TimeScale.
		if(_timeScaleSeq != null) {
			_timeScaleSeq.Kill();
			_timeScaleSeq = null;
		}
		// A zero or negative duration sets the scale at once and does not start a tween.
		if(timeToReach <= 0f) {
			Instance.TimeScale = targetScale;
			return;
		}
		_timeScaleSeq = new Sequence();
		_timeScaleSeq.autoKillOnComplete = true;
		// Tweens the TimeScale property by name, so every step goes through the setter and raises
		// TimeScaleChangeEvent.
		_timeScaleSeq.Insert(0f, HOTween.To(Instance, timeToReach, new TweenParms().Prop("TimeScale", targetScale).Ease(EaseType.EaseOutCirc)));
		_timeScaleSeq.Play();
	}
	
	/// <summary>
	/// Sets the tutorial mode.
	/// </summary>
	/// <param name="val">If set to <c>true</c> value.</param>
	public static void SetTutorialMode(bool val) {
		UISetFlag.SetFlag(TutorialModeFlagID, val, "tutorial mode");
	}
    #endregion
	
	// ===== ===== ===== ===== =====
	// Pre-Battle Setup & Functions
	// ===== ===== ===== ===== =====
	#region game functions

    /// <summary>
    /// Flag ID indicating what faction the player chose
    /// </summary>
    public static int PlayerFactionFlagID = 1;
    /// <summary>
    /// Flag ID indicating if battle is in tutorial mode
    /// </summary>
    public static int TutorialModeFlagID = 5;

    public static int ActiveUnits_Max = 0;
    public static int ActiveUnits_Cumulative = 0;
    public static int ActiveUnits_Counter = 0;

    public static int ComboSpawn_Attempt = 0;
    public static int ComboSpawn_Actual = 0;

    /// <summary>
    /// Stores the results of the Endgods daily spins so that they can be updated in-game
    /// </summary>
    public static List<DATASET> SpinRewards = new List<DATASET>();

    /// <summary>
    /// Clear static variables since this sucker don't die
    /// </summary>
    public static void Clear() {
        ClearFPVPWinLose();
        SetInFPVPSeriesFalse();
        ClearLastSelectedMapIndex();
    }

	/// <summary>
	/// Start setting up and battle
	/// </summary>
	public static void StartGame() {
		if(GameType == GAMETYPE.NONE) return;
	}
	
	public static void Pause(bool pause) {
        // Only local and boss games can pause; online pause requests are ignored.
        if (IsGameTypeLocalOrBoss())
        {
            IsPaused = pause;
            ClientBattleManager.Instance.Pause(IsPaused);
        }
    }

	public static void Restart(bool doReset) {
        InGameManager.LocalPlayerNotReady();
        InitHeroSpawnInfo(0);
		ClientBattleManager.Instance.Reset(doReset);
		if (doReset) {
            UIListItem_Hero.Init();
            UIListItem_Combo.Init();
		}
	}
	
	public static void End() {
		ClientBattleManager.Instance.Quit();
	}
	#endregion
	
	// ===== ===== ===== ===== =====
	// Online Battles
	// ===== ===== ===== ===== =====
	#region online matches
	/// <summary>
	/// Gets the hero spawn info of a particular player by hero ID
	/// </summary>
    public static HeroSpawnInfo GetHeroSpawnInfo(int playerIndex, int heroId) {
        if (PlayerHeroInfo.ContainsKey(playerIndex) && PlayerHeroInfo[playerIndex].ContainsKey(heroId))
        {
			return PlayerHeroInfo[playerIndex][heroId];
		}
        return null;
	}

    /// <summary>
    /// Gets the combo spawn info of a particular player by combo ID
    /// </summary>
    public static HeroSpawnInfo GetComboSpawnInfo(int playerIndex, int comboId) {
        if (PlayerComboInfo.ContainsKey (playerIndex) && PlayerComboInfo [playerIndex].ContainsKey (comboId)) {
			return PlayerComboInfo [playerIndex] [comboId];
		}
        return null;
    }

    /// <summary>
    /// Starts a new match with another player (opponent) that requests it
    /// </summary>
    public static void AcceptLocalMatch(int mapID, string avatarPath, string avatarBundle, string avatarName = "") {
        // A local match has the player at index 0, and the opponent takes the other faction.
        InitHeroSpawnInfo(0);
        ResetOpponentInfo();
        opponentInfo.Add("nickname", avatarName);
        opponentInfo.Add("path", avatarPath);
        opponentInfo.Add("bundle", avatarBundle);
        opponentInfo.Add("faction", PlayerManager.Faction == GAMEFACTION.HEAVEN ? 1 : 0);
        UISetFlag.SetFlag(Instance.BattleOpponentFactionFlagID, (PlayerManager.Faction != GAMEFACTION.HEAVEN), "Opponent Faction");
        UISetFlag.SetFlag(Instance.BattleOpponentIndexFlagID, false, "Opponent Index"); // "Player", "un-opponent"
    }


    private static bool _isFriendPvpRequestReceiver;
    public static void SetFriendPvpRequestReceiverBool(bool val) {
        _isFriendPvpRequestReceiver = val;
    }

	/// <summary>
	/// CANCEL THIS MATCH SERIES? Y/N
	/// Returns true if you are FPVP, in series and haven't received a FPVP INVITE yet from the opponent
	/// </summary>
	public static bool NeedWaitForFriendPVPInvite() {
		// True for the higher-UID side of a series that has not yet received the opponent's
		// invite.
		return IsInFPVPSeries() && GetOpponentUId() != 0 && GetOpponentUId() > PlayerManager.UID && !_isFriendPvpRequestReceiver;
	}

	public static long GetMatchID() {
		if(_curMatchInfo != null) return _curMatchInfo.MatchId;
		return 0;
	}

	/// <summary>
	/// Cancels the current find match request
	/// </summary>
	public static void CancelFindFriendMatch() {
		_findingMatch = false;
		_opponentReplied = false;
		_opponentAcceptedMatch = false;
		_repliedToMatchReq = false;
		_acceptedMatch = false;
		_curMatchInfo = null;
        _isFriendPvpRequestReceiver = false;
    }

	/// <summary>
	/// Finds the friend match... (its actually a Friend PVP series toggled ON.)
	/// </summary>
    public static void FindFriendMatch(Action<DATASET> defferedCallback) {
        Debug.Log("FindFriendMatch: " + GetOpponentUId() + " : " + IsInFPVPSeries());
        // The player with the higher UID waits for the other side's invite, so only one side sends
        // it. The same rule is used in NeedWaitForFriendPVPInvite.
        if (IsInFPVPSeries() && GetOpponentUId() > PlayerManager.UID && !_isFriendPvpRequestReceiver) {
            Debug.Log ("Already in a series, still waiting for INVITE");
			return;
		}

		// Repeat calls while a search is running are ignored, which keeps handlers from being
		// added twice.
		if(!_findingMatch) {
			_findingMatch = true;
            // The side that received the friend request joins the match; the other side sends the
            // invite.
            if (!_isFriendPvpRequestReceiver) {
                _opponentReplied = false;
                _opponentAcceptedMatch = false;
                _repliedToMatchReq = false;
                _acceptedMatch = false;
                _curMatchInfo = null;
                _findMatchDefferedCallback = defferedCallback;

                ServerManager.Instance.OnAcceptMatchCallback += _onOpponentResponseToMatch;
                ServerManager.Instance.OnDeclineMatchCallback += _onOpponentResponseToMatch;
                ServerManager.Instance.OnFriendPvpInviteCallback += _onFindMatchResult;
                ServerManager.Instance.OnLeaveMatchMakingCallback += _onLeaveMatchMaking;

                Debug.Log ("FindFriendMatch : " + GetSelectedStageID ());
                ServerManager.Instance.FriendPvpInvite(GetOpponentUId(), GetSelectedStageID(), GetSelectedDeck());
            } else {
                _joinFriendPVPMatch (defferedCallback);
            }
		}
	}

    /// <summary>
    /// The receiving side of a friend series joins the match the inviter opened, using the same
    /// stage and deck.
    /// </summary>
    static void _joinFriendPVPMatch(Action<DATASET> defferedCallback) {
        _findMatchDefferedCallback = defferedCallback;

        Debug.Log ("I should be joining friend match here : " + GetSelectedStageID ());
        ServerManager.Instance.OnFindMatchMakingCallback += _onFindMatchResult;
        ServerManager.Instance.OnLeaveMatchMakingCallback += _onLeaveMatchMaking;
        ServerManager.Instance.OnAcceptMatchCallback += _onOpponentResponseToMatch;
        ServerManager.Instance.OnDeclineMatchCallback += _onOpponentResponseToMatch;

        ServerManager.Instance.JoinFriendPvpMatch(GetSelectedStageID(), GetSelectedDeck());
    }

	/// <summary>
	/// Finds the match with a random opponent
	/// </summary>
	public static void FindMatch(Action<DATASET> defferedCallback) {
		if(!_findingMatch) {
			_findingMatch = true;
			_opponentReplied = false;
			_opponentAcceptedMatch = false;
			_repliedToMatchReq = false;
			_acceptedMatch = false;
			_curMatchInfo = null;
			_findMatchDefferedCallback = defferedCallback;

			ServerManager.Instance.OnAcceptMatchCallback += _onOpponentResponseToMatch;
			ServerManager.Instance.OnDeclineMatchCallback += _onOpponentResponseToMatch;
			ServerManager.Instance.OnFindMatchMakingCallback += _onFindMatchResult;
			ServerManager.Instance.OnLeaveMatchMakingCallback += _onLeaveMatchMaking;
			
			ServerManager.Instance.FindMatchMaking(GetSelectedStageID(), GetSelectedDeck());
		}
	}
	
	/// <summary>
	/// Shared by random matchmaking and friend invite results. On failure it reports through the
	/// deferred callback and clears the search state. On success it builds opponentInfo and either
	/// shows the opponent popup (PVP) or accepts straight away (FPVP).
	/// </summary>
	static void _onFindMatchResult(NetResult result, object payload) {
        Debug.Log("_onFindMatchResult");
        ServerManager.Instance.OnFindMatchMakingCallback -= _onFindMatchResult;
        ServerManager.Instance.OnFriendPvpInviteCallback -= _onFindMatchResult;

        if (result != NetResult.SUCCESS) {
            Debug.Log("fail to find match");
            ResetOpponentInfo();
            ServerManager.Instance.OnAcceptMatchCallback -= _onOpponentResponseToMatch;
            ServerManager.Instance.OnDeclineMatchCallback -= _onOpponentResponseToMatch;
            ServerManager.Instance.OnLeaveMatchMakingCallback -= _onLeaveMatchMaking;

            if (_findMatchDefferedCallback != null) {
                DATASET paramList = new DATASET();
				paramList.Add("comparebool", false);
                paramList.Add("message", APIManager.TranslateResultCodeToString(Instance.API_Find_Match, result));
                _findMatchDefferedCallback(paramList);
            }
            _findingMatch = false;
            _findMatchDefferedCallback = null;
            return;
        }

        // A success whose payload is not a FindMatchEvent changes nothing, and the search stays
        // marked as in progress.
        if (payload != null && payload is FindMatchEvent) {
			_curMatchInfo = (FindMatchEvent)payload;
			Debug.Log("Found match: " + _curMatchInfo.GameServerIP + " : " + _curMatchInfo.MatchId);
			Debug.Log("opponent nickname: " + _curMatchInfo.OpponentNickname);
			Debug.Log("opponent portrait: " + _curMatchInfo.OpponentPortraitId);
			Debug.Log("opponent avatar id: " + _curMatchInfo.AvatarId);

			ResetOpponentInfo();
			opponentInfo.Add("UID", _curMatchInfo.OpponentId);
			// nickname is left out when empty, so readers must handle the key being absent.
			if (!string.IsNullOrEmpty (_curMatchInfo.OpponentNickname)) {
				opponentInfo.Add ("nickname", _curMatchInfo.OpponentNickname);
			}
			opponentInfo.Add("battletag", _curMatchInfo.OpponentBattleTag);
			opponentInfo.Add("level", _curMatchInfo.OpponentLevel);
			opponentInfo.Add("wincount", _curMatchInfo.OpponentWins);
			opponentInfo.Add("losecount", _curMatchInfo.OpponentLoses);
			opponentInfo.Add("avatarid", _curMatchInfo.AvatarId);
			opponentInfo.Add("portraitid", _curMatchInfo.OpponentPortraitId);

			//Portrait
			List<DATASET> portraitRows = DataRepo.Get(RepoManager.Instance.PortraitRepoID, _curMatchInfo.OpponentPortraitId);
			if (portraitRows.Count > 0 && portraitRows[0].ContainsKey("sprite")) {
				opponentInfo.Add("sprite", portraitRows[0]["sprite"]);
			}

			// Heaven is the default when the avatar record has no faction.
			GAMEFACTION faction = GAMEFACTION.HEAVEN;

			//Faction
			List<DATASET> avatarRows = RepoManager.GetRepoData (RepoManager.Instance.AvatarRepoID, _curMatchInfo.AvatarId);
			if (avatarRows != null && avatarRows.Count > 0 && avatarRows[0].ContainsKey("faction"))
			{
				faction = (GAMEFACTION)Convert.ToInt32(avatarRows[0]["faction"]);
			}

			UISetFlag.SetFlag(Instance.BattleOpponentFactionFlagID, faction == GAMEFACTION.HEAVEN, "Opponent Faction");
			
			if (GameType == GAMETYPE.PVP) {
				UIManager.ShowPopup(Instance.OpponentInfoPopupID, opponentInfo);
			} else if (GameType == GAMETYPE.FPVP) {
				AcceptMatch ();
			}
        }
	}
	
	/// <summary>
	/// Removes every handler the find-match paths may have added, including the friend-invite one,
	/// so a later search does not get duplicate callbacks.
	/// </summary>
	static void _onLeaveMatchMaking(NetResult result, object payload) {
		ServerManager.Instance.OnLeaveMatchMakingCallback -= _onLeaveMatchMaking;
		ServerManager.Instance.OnFindMatchMakingCallback -= _onFindMatchResult;
		ServerManager.Instance.OnAcceptMatchCallback -= _onOpponentResponseToMatch;
		ServerManager.Instance.OnDeclineMatchCallback -= _onOpponentResponseToMatch;
        ServerManager.Instance.OnFriendPvpInviteCallback -= _onFindMatchResult;

		_findingMatch = false;
        UIRaiseEvent.RaiseEventByID(Instance.DismissWaitPopupEventID);
	}
	
	/// <summary>
	/// Accepts the requested match
	/// </summary>
	public static void AcceptMatch() {
		// Both flags are set together: a local accept counts as a reply.
		_acceptedMatch = _repliedToMatchReq = true;
		// The accept is sent unless the opponent has already declined. If the opponent accepted
		// first, the reply arrived before ours.
		if(!_opponentReplied || _opponentAcceptedMatch) {
			Debug.Log("AcceptMatch");
			ServerManager.Instance.AcceptMatch(_curMatchInfo.MatchId);
		}
		// When the opponent has already replied, the match is settled here. Otherwise
		// _onOpponentResponseToMatch settles it when the reply arrives.
		if(_opponentReplied) {
			Debug.Log("check match made");
			_onMatchMade();
		}
	}

	/// <summary>
	/// Rejects the requested match
	/// </summary>
	public static void RejectMatch() {
		ServerManager.Instance.OnAcceptMatchCallback -= _onOpponentResponseToMatch;
		ServerManager.Instance.OnDeclineMatchCallback -= _onOpponentResponseToMatch;
		
		if(_curMatchInfo != null) {
			Debug.Log("RejectMatch");
			_repliedToMatchReq = true;
			_acceptedMatch = false;
			ServerManager.Instance.DeclineMatch(_curMatchInfo.GameServerIP, _curMatchInfo.OpponentId, _curMatchInfo.MatchId);
			_onMatchMade();
		}
	}

	static void _onOpponentResponseToMatch(NetResult result, object payload) {
		var response = (PhotonEvent)payload;
		Debug.Log("opponent respond: " + response.EventCode);
		
		ServerManager.Instance.OnAcceptMatchCallback -= _onOpponentResponseToMatch;
		ServerManager.Instance.OnDeclineMatchCallback -= _onOpponentResponseToMatch;
		
		_opponentReplied = true;
		// Any event other than ACCEPT_MATCH, including a decline, counts as a refusal.
		_opponentAcceptedMatch = response.EventCode == ClientEventCode.ACCEPT_MATCH;
		// The outcome is settled here only if we already accepted. A local reject is settled in
		// RejectMatch, and a pending local reply is settled in AcceptMatch.
		if(_repliedToMatchReq && _acceptedMatch) {
			Debug.Log("check match made");
			_onMatchMade();
		}
    }

    static void _onMatchMade() {
		_findingMatch = false;

		if (_findMatchDefferedCallback == null) {
			Debug.LogWarning("_findMatchDefferedCallback is NULL");
		}

		// Connects only when both sides accepted. Otherwise the deferred callback gets
		// comparebool=false and a message that depends on which side refused.
		if (_acceptedMatch && _opponentAcceptedMatch) {
			Debug.Log("both parties accepted");
			ConnectToMatch();
		} else {
			Debug.Log("one party rejected");
			
			if(_findMatchDefferedCallback != null) {
				DATASET paramList = new DATASET();
				paramList.Add("comparebool", false);

				// If we accepted, the refusal came from the opponent; otherwise we refused the
				// opponent.
				if(_acceptedMatch) {
					paramList.Add("message", LanguageManager.GetString(APIManager.Instance.MSGID_OpponentReject));
				} else {
					paramList.Add("message", LanguageManager.GetString(APIManager.Instance.MSGID_RejectedOpponent));
				}

				_findMatchDefferedCallback(paramList);
			}
			_findMatchDefferedCallback = null;
		}
    }
	
	/// <summary>
	/// Connects to the selected match's host server
	/// </summary>
	public static void ConnectToMatch() {
		if (_curMatchInfo != null) {
			Debug.Log("ConnectToMatch");

			ServerManager.Instance.OnConnectToMatchCallback += OnConnectToMatchCallback;
			ServerManager.Instance.ConnectToMatch(_curMatchInfo.GameServerIP, _curMatchInfo.MatchId);
		}
	}

	public static void ConnectToMatchAsSpectator (string serverIp, long matchId) {
		Debug.Log("ConnectToMatchAsSpectator");
		ServerManager.Instance.OnConnectToMatchCallback += OnConnectToMatchAsSpectatorCallback;
		ServerManager.Instance.ConnectToMatch (serverIp, matchId);
	}

	static void OnConnectToMatchAsSpectatorCallback(NetResult result, object payload) {
		ServerManager.Instance.OnConnectToMatchCallback -= OnConnectToMatchAsSpectatorCallback;
		if (result != NetResult.SUCCESS || !(payload is ClientGameRegisterResponse)) {
			return;
		}

		ClientBattleManager.IsSpectatingMatch = true;

		var resp = (ClientGameRegisterResponse)payload;
		
		// This is a new, empty match info, so the opponent fields copied below hold their
		// defaults, apart from avatarid, which comes from player info slot 1.
		_curMatchInfo = new FindMatchEvent ();
		// Spectators see player 1's deck as the opponent and player 0's deck as the player.
		_curMatchInfo.OpponentDeck = resp.PlayerDecks [1];
		SetSelectedDeck (resp.PlayerDecks [0]);
		
		ResetOpponentInfo ();
		opponentInfo.Add ("UID", _curMatchInfo.OpponentId);
		if (!string.IsNullOrEmpty (_curMatchInfo.OpponentNickname)) {
			opponentInfo.Add ("nickname", _curMatchInfo.OpponentNickname);
		}
		opponentInfo.Add ("battletag", _curMatchInfo.OpponentBattleTag);
		opponentInfo.Add ("level", _curMatchInfo.OpponentLevel);
		opponentInfo.Add ("wincount", _curMatchInfo.OpponentWins);
		opponentInfo.Add ("losecount", _curMatchInfo.OpponentLoses);
		opponentInfo.Add ("avatarid", GetPlayerInfo (1) ["avatarid"]);
		opponentInfo.Add ("portraitid", _curMatchInfo.OpponentPortraitId);
		
		//Portrait
		List<DATASET> portraitRows = DataRepo.Get(RepoManager.Instance.PortraitRepoID, _curMatchInfo.OpponentPortraitId);
		if (portraitRows.Count > 0 && portraitRows[0].ContainsKey("sprite")) {
			opponentInfo.Add ("sprite", portraitRows[0]["sprite"]);
		}

		GAMEFACTION faction = GAMEFACTION.HEAVEN;

		//Faction
		List<DATASET> avatarRows = RepoManager.GetRepoData (RepoManager.Instance.AvatarRepoID, Convert.ToInt32(opponentInfo["avatarid"]));
		if (avatarRows != null && avatarRows.Count > 0 && avatarRows[0].ContainsKey("faction")) {
			faction = (GAMEFACTION)Convert.ToInt32(avatarRows[0]["faction"]);
		}

		UISetFlag.SetFlag(Instance.BattleOpponentFactionFlagID, faction == GAMEFACTION.HEAVEN, "Opponent Faction");

		// Reuses the normal connect path, so it also removes its own handler and raises the
		// spectator-joined event.
		OnConnectToMatchCallback (result, payload); //Note: reusing IsConnectedToMatch callback here.
	}
	#endregion
	
    /// <summary>
    /// Shared by normal and spectator connections. The payload must be a
    /// ClientGameRegisterResponse; the opponent's index is the other of 0 and 1.
    /// </summary>
    static void OnConnectToMatchCallback(NetResult result, object payload) {
		if (result != NetResult.SUCCESS || !(payload is ClientGameRegisterResponse)) {
			ServerManager.Instance.OnConnectToMatchCallback -= OnConnectToMatchCallback;
			if (_findMatchDefferedCallback != null) {
				DATASET failList = new DATASET();
				failList.Add("comparebool", false);
				failList.Add("message", APIManager.TranslateResultCodeToString(Instance.API_Find_Match, result));
				_findMatchDefferedCallback(failList);
			}
			_findMatchDefferedCallback = null;
			return;
		}
		var resp = (ClientGameRegisterResponse)payload;
		int opponentIndex = 1 - resp.PlayerIndex;
		// The flag is true when the opponent is player index 0, which means the local player is
		// index 1.
		UISetFlag.SetFlag(Instance.BattleOpponentIndexFlagID, opponentIndex <= 0, "Opponent Index"); // "Opponent", "not-Opponent"
		ServerManager.Instance.OnConnectToMatchCallback -= OnConnectToMatchCallback;
		// The opponent deck must be set before InitHeroSpawnInfo, which reads it.
		SetOpponentDeck(_curMatchInfo.OpponentDeck);

        InitHeroSpawnInfo(resp.PlayerIndex);

        // A friend match that connects starts or continues the series.
        if (GameType == GAMETYPE.FPVP) {
            SetInFPVPSeries(true);
		}
		
		if (_findMatchDefferedCallback != null) {
			DATASET paramList = new DATASET();
			paramList.Add("comparebool", true);
            _findMatchDefferedCallback(paramList);
        }
        if (ClientBattleManager.IsSpectatingMatch) {
            UIRaiseEvent.RaiseEventByID(Instance.SpectatorJoinedEventID);
        }
	}

	/// <summary>
	/// Sets the hero spawn info of a particular player by id and faction
	/// </summary>
	public static void InitHeroSpawnInfo(int playerIndex) {
        Debug.LogWarning("InitHeroSpawnInfo " + playerIndex);
        // Indexes are 0 and 1, so the opponent is always the other one.
        int opponentIndex = 1 - playerIndex;
		PlayerHeroInfo.Clear();
		PlayerComboInfo.Clear();

		// have to add 2 entries for both players even if playing local (both on 1 device) game
		PlayerHeroInfo.Add(playerIndex, new Dictionary<int, HeroSpawnInfo>());
		PlayerHeroInfo.Add(opponentIndex, new Dictionary<int, HeroSpawnInfo>());
		PlayerComboInfo.Add(playerIndex, new Dictionary<int, HeroSpawnInfo>());
		PlayerComboInfo.Add(opponentIndex, new Dictionary<int, HeroSpawnInfo>());

		int tempId, tempRepoId;
        List<DATASET> result = null;
        bool skin = false;

		for (int i=0; i<_deck.SelectedHeroes.Count; i++) {
			skin = _deck.SelectedSkins[i] > 0;
			tempRepoId = skin ? RepoManager.Instance.SkinRepoID : RepoManager.Instance.HeroRepoID;
			tempId = skin ? _deck.SelectedSkins[i] : _deck.SelectedHeroes[i];
            result = RepoManager.GetRepoData(tempRepoId, tempId);

			HeroSpawnInfo hInfo = new HeroSpawnInfo();
			hInfo.id = _deck.SelectedHeroes[i];
			// Assumes every hero, skin and combo has a repo row with path and bundle; an empty
			// result throws here.
			hInfo.path = (string) result[0]["path"];
			hInfo.bundle = (string) result[0]["bundle"];
			// A duplicate hero ID in one deck would throw on Add.
			PlayerHeroInfo[playerIndex].Add(_deck.SelectedHeroes[i], hInfo);
        }
		for (int i=0; i<_opponentDeck.SelectedHeroes.Count; i++) {
			skin = _opponentDeck.SelectedSkins[i] > 0;
			tempRepoId = skin ? RepoManager.Instance.SkinRepoID : RepoManager.Instance.HeroRepoID;
			tempId = skin ? _opponentDeck.SelectedSkins[i] : _opponentDeck.SelectedHeroes[i];
            result = RepoManager.GetRepoData(tempRepoId, tempId);

			HeroSpawnInfo hInfo = new HeroSpawnInfo();
			hInfo.id = _opponentDeck.SelectedHeroes[i];
			hInfo.path = (string) result[0]["path"];
			hInfo.bundle = (string) result[0]["bundle"];
			PlayerHeroInfo[opponentIndex].Add(_opponentDeck.SelectedHeroes[i], hInfo);
        }

		for (int i=0; i<_deck.SelectedCombos.Count; i++) {
            result = RepoManager.GetRepoData(RepoManager.Instance.ComboRepoID, _deck.SelectedCombos[i]);
			
			HeroSpawnInfo pInfo = new HeroSpawnInfo();
			pInfo.id = _deck.SelectedCombos[i];
			pInfo.path = (string) result[0]["path"];
			pInfo.bundle = (string) result[0]["bundle"];
			PlayerComboInfo[playerIndex].Add(_deck.SelectedCombos[i], pInfo);
		}
		for (int i=0; i<_opponentDeck.SelectedCombos.Count; i++) {
            result = RepoManager.GetRepoData(RepoManager.Instance.ComboRepoID, _opponentDeck.SelectedCombos[i]);
			
			HeroSpawnInfo pInfo = new HeroSpawnInfo();
			pInfo.id = _opponentDeck.SelectedCombos[i];
			pInfo.path = (string) result[0]["path"];
			pInfo.bundle = (string) result[0]["bundle"];
			PlayerComboInfo[opponentIndex].Add(_opponentDeck.SelectedCombos[i], pInfo);
		}
	}
	
	#region Local Battles
	
	/// <summary>
	/// Sets the current game type
	/// </summary>
	public static void SetGameType(GAMETYPE type) {
		_gameType = type;
	}

    /// <summary>
    /// Helper on determining game type is local or boss
    /// </summary>
    /// <returns></returns>
    public static bool IsGameTypeLocalOrBoss ()
    {
        return (GameType == GAMETYPE.LOCAL || GameType == GAMETYPE.BOSS);
    }

	/// <summary>
	/// Saves the current deck selection
	/// </summary>
    public static void SetSelectedDeck(MyDeck deck) {
		int prevComboCount = (_deck != null) ? _deck.SelectedCombos.Count : 0;
		List<int> prevCombo = new List<int>();
		List<int> currCombo = new List<int>();
		List<int> newCombo = new List<int>();

		if (_deck != null) {
			prevCombo.AddRange(_deck.SelectedCombos.ToArray());
		}

		_deck = deck;
		if (_deck == null) return;
        // Combos supplied with the deck are overwritten with the ones derived from its heroes.
        _deck.SelectedCombos = GameDataRepo.FindCombos(_deck.SelectedHeroes);

		// Only a count change triggers UI updates. A swap that keeps the count the same raises no
		// events.
		if (prevComboCount != _deck.SelectedCombos.Count) {
			currCombo.AddRange(_deck.SelectedCombos.ToArray());
            newCombo.AddRange(currCombo.Except(prevCombo));

            List<DATASET> data = null;
            List<DATATABLE> heroList = null;
            for (int i = 0; i < newCombo.Count; i++) {
                data = RepoManager.GetRepoData(RepoManager.Instance.ComboRepoID, newCombo[i]);
                if (data != null && data.Count > 0)
                {
                    heroList = data[0].GetTableList("hero");
                    for (int j = 0; j < heroList.Count; j++)
                    {
                        UIRaiseEventByUID.RaiseEventByUID(Instance.HeroAddToComboEventID, Convert.ToInt64(heroList[j].Key));
                    }
                }
            }

            UIRaiseEvent.RaiseEventByID(Instance.ComboListCountChangeEventID);
        }

        GAMEFACTION detectedFaction = GAMEFACTION.NONE;
        if (_deck.SelectedHeroes.Count > 0) {
            List<DATASET> hero = RepoManager.GetRepoData(RepoManager.Instance.HeroRepoID, _deck.SelectedHeroes[0]);
            if (hero != null && hero.Count > 0 && hero[0].ContainsKey("faction")) {
                detectedFaction = (GAMEFACTION)Convert.ToInt32(hero[0]["faction"]);
                // Any faction other than HEAVEN or HELL leaves the deck faction unchanged.
                switch (detectedFaction) {
                    case GAMEFACTION.HEAVEN:
                        _deck.Faction = PrileTia.Endgods.UserType.Faction.HEAVEN;
                        break;
                    case GAMEFACTION.HELL:
                        _deck.Faction = PrileTia.Endgods.UserType.Faction.HELL;
                        break;
                }
            }
        }
    }

	public static void SetOpponentDeck(MyDeck deck) {
		_opponentDeck = deck;
    }

    public static MyDeck GetSelectedDeck() {
        return _deck;
    }

    public static MyDeck GetOpponentDeck() {
		return _opponentDeck;
	}

	/// <summary>
	/// Gets a random hero ID that can damage throne
	/// </summary>
	public static int GetAnyHeroCanDamageThrone() {
		if(_deck != null && _deck.SelectedHeroes.Count > 0) {
			for (int i = 0; i < _deck.SelectedHeroes.Count; i++) {
				List<DATASET> heros = RepoManager.GetRepoData (RepoManager.Instance.HeroRepoID, _deck.SelectedHeroes[i]);
				if (heros != null && heros.Count > 0) {
					if(!heros[0].ContainsKey("nothronedamage")) {
						return _deck.SelectedHeroes[i];
					}
				}
			}
		}
		return -1;
	}
	
	public static List<int> GetHeroListByFaction(GAMEFACTION faction, bool includeUpgrade = true) {
		if (!includeUpgrade) {
			if (_heroesByFactionNoUpgrades.ContainsKey(faction)) {
				return _heroesByFactionNoUpgrades[faction];
			}
			return null;
		}
		if (_heroesByFaction.ContainsKey(faction)) {
			return _heroesByFaction[faction];
		}
		return null;
	}

	public static int GetHeroCountByFaction(GAMEFACTION faction, bool includeUpgrade = true) {
		List<int> list = GetHeroListByFaction(faction, includeUpgrade);
		return list != null ? list.Count : 0;
	}

	public static int GetHeavenHeroCount() { return GetHeroCountByFaction(GAMEFACTION.HEAVEN); }
	public static int GetHellHeroCount() { return GetHeroCountByFaction(GAMEFACTION.HELL); }
	public static int GetHeavenHeroCountNoUpgrade() { return GetHeroCountByFaction(GAMEFACTION.HEAVEN, false); }
	public static int GetHellHeroCountNoUpgrade() { return GetHeroCountByFaction(GAMEFACTION.HELL, false); }

    /// <summary>
    /// Saves the selected map index from the mapSelect list per faction
    /// </summary>
    public static void SetLastSelectedMapIndex(int mapIndex) {
        _lastSelectedMapIndex[PlayerManager.Faction] = mapIndex;
    }

    /// <summary>
    /// Get the last saved selected map index from the mapSelect list
    /// </summary>
    public static int GetLastSelectedMapIndex() {
        // This is very important to let mapSelect page show according to current player's faction
        if (_lastSelectedMapIndex.ContainsKey(PlayerManager.Faction)) {
            return _lastSelectedMapIndex[PlayerManager.Faction];
        }
        return -1;
    }

    public static void ClearLastSelectedMapIndex() {
        _lastSelectedMapIndex.Clear();
    }

	/// <summary>
	/// Saves the selected stage ID
	/// </summary>
	public static void SetSelectedStage(int stageID) {
		_selectedStageID = stageID;
	}

	/// <summary>
	/// Gets the selected stage ID
	/// </summary>
	public static int GetSelectedStageID() {
		return _selectedStageID;
	}
	
	/// <summary>
	/// Gets the stage index in the faction specific campaign list
	/// </summary>
	public static int GetStageIndexByID(int id, GAMEFACTION faction) {
		if(_campaignList.ContainsKey(faction)) {
			return _campaignList[faction].IndexOf(id);
		}
		return -1;
	}
	
	public static int GetLastStageIDByFaction(GAMEFACTION faction) {
		if(_campaignList.ContainsKey(faction)) {
			// Throws on a faction present with an empty list.
			return _campaignList[faction][_campaignList[faction].Count - 1];
		}
		return -1;
	}
	
	/// <summary>
	/// Gets the stage ID at an index in the faction specific campaign list
	/// </summary>
	public static int GetStageIDByIndex(int index, GAMEFACTION faction) {
		if(_campaignList.ContainsKey(faction) && index >= 0 && index < _campaignList[faction].Count) {
			return _campaignList[faction][index];
		}
		return -1;
	}
	
	/// <summary>
	/// Gets the next or previous stage including faction boundaries
	/// </summary>
	public static int GetStageIDWithOffset(int stageID, int offset, GAMEFACTION faction = GAMEFACTION.NONE) {
		int index = -1;
		if(faction == GAMEFACTION.NONE) {
			foreach(var kvp in _campaignList) {
				index = _findStageIDIndex(stageID, kvp.Value);
				if(index >= 0) {
					faction = kvp.Key;
					break;
				}
			}
		}
		else {
			index = _findStageIDIndex(stageID, _campaignList[faction]);
		}
		
		// If the search by NONE found nothing, the faction stays NONE; index is -1, so the indexer
		// after && is not reached.
		if(index >= 0 && index + offset >= 0 && index + offset < _campaignList[faction].Count) {
			return _campaignList[faction][index + offset];
		}
		
		return -1;
	}
	
	private static int _findStageIDIndex(int id, List<int> idlist) {
		return idlist.IndexOf(id);
	}
	
	/// <summary>
	/// Determines whether hero count check should be skipped during start battle
	/// This is set per PVP room in the repo data
	/// </summary>
	public static bool SkipHeroCheck() {
		if(GameType == GAMETYPE.PVP) {
			int stageId = GetSelectedStageID();
			List<DATASET> data = RepoManager.GetRepoData(RepoManager.Instance.PVPRoomRepoID, stageId);

			if(data != null && data.Count > 0 && data[0].ContainsKey(Instance.SkipHeroCheckKey) && Convert.ToBoolean(data[0][Instance.SkipHeroCheckKey])) {
				return true;
			}
		}
		return false;
	}

	#endregion
	
	#region player utilities
	/// <summary>
	/// Creates an empty entry on first access, so this never returns null.
	/// </summary>
	public static DATASET GetPlayerInfo (int index) {
		if (!_playerInfoDict.ContainsKey (index)) {
			_playerInfoDict[index] = new DATASET ();
		}
		return _playerInfoDict [index];
	}

	public static void SetPlayerInfo (int index, DATASET info) {
		_playerInfoDict [index] = info;
	}

	/// <summary>
	/// Gets the other player's UID (if you are opponent, it gets the player UID)
	/// </summary>
	public static long GetOpponentUId () {
		if (opponentInfo.ContainsKey("UID")) {
			// UID may be stored as any numeric type, so it is parsed from text.
			return long.Parse(opponentInfo["UID"].ToString()); 
		}
		return 0;
	}
	
	/// <summary>
	/// Gets the other player's profile
	/// </summary>
	public static DATASET GetOpponentInfo () {
		return opponentInfo;
	}

    /// <summary>
    /// Sets the other player's profile
    /// </summary>
    public static void SetOpponentInfo(DATASET info) {
        opponentInfo = info;
    }

	/// <summary>
	/// Clears the other player's profile (when disconnect from match)
	/// </summary>
	public static void ResetOpponentInfo () {
		opponentInfo.Clear ();
	}

    /// <summary>
    /// Gets the results of the battle
    /// </summary>
    public static DATASET GetResultInfo() {
        return resultInfo;
    }

    /// <summary>
    /// Resets the info of results after the battle
    /// </summary>
    public static void ResetResultInfo() {
        resultInfo.Clear();
    }

    #endregion

    #region Boss
    public static DATASET GetSelectedBoss() {
        return selectedBossInfo;
    }

    public static void SetSelectedBoss(DATASET info) {
        selectedBossInfo = info;
    }

    public static void StartBossFight(Action<DATASET> deferredCallback) {
        // Without an id, no request is sent and the callback is never stored.
        if (selectedBossInfo.ContainsKey("id")) {
            ServerManager.Instance.OnStartBossFightCallback += OnStartBossFightCallback;
            ServerManager.Instance.StartBossFight(Convert.ToInt32(selectedBossInfo["id"]));
            _bossFightDeferredCallback = deferredCallback;
        }
    }

    /// <summary>
    /// On a BossFightResponse it stores the boss health and match duration, then sets up the local
    /// match. Any other payload shows a popup naming the boss. The server duration overrides the
    /// repo duration when it is above 0.
    /// </summary>
    private static void OnStartBossFightCallback(NetResult result, object payload) {
        ServerManager.Instance.OnStartBossFightCallback -= OnStartBossFightCallback;

        List<DATASET> bossRows = RepoManager.GetRepoData(RepoManager.Instance.BossRepoID, (int)selectedBossInfo["id"]);

        if (payload is BossFightResponse) {
            var bossFightResponse = (BossFightResponse)payload;
            selectedBossInfo["health"] = bossFightResponse.SelectedBoss.Health;
            selectedBossInfo["curHealth"] = bossFightResponse.SelectedBoss.CurHealth;
            if (bossRows.Count > 0 && bossRows[0].ContainsKey("matchduration")) {
                selectedBossInfo["matchDuration"] = Convert.ToInt32(bossRows[0]["matchduration"]);
            }
            if (bossFightResponse.SelectedBoss.MatchDuration > 0) {
                selectedBossInfo["matchDuration"] = bossFightResponse.SelectedBoss.MatchDuration;
            }

            UIActionManager.SetupForLocalMatch(GetSelectedDeck (), RepoManager.Instance.BossRepoID, _bossFightDeferredCallback);
        } else {
            string bossNameStr = null;
            if (bossRows.Count > 0 && bossRows[0].ContainsKey("bossname")) {
                bossNameStr = LanguageManager.ExtractFromLanguage(bossRows[0].GetTableList("bossname"));
            }

            List<string> msgParam = new List<string>();
            msgParam.Add(bossNameStr);
            DATASET dataToShowInPopup = new DATASET();
            dataToShowInPopup.Add("message", LanguageManager.GetString(441, new object[] { '#', msgParam }));
            UIActionManager.ShowPopup(APIManager.Instance.BossResponsePopupID, dataToShowInPopup);
        }
        _bossFightDeferredCallback = null;
    }


    /// <summary>
    /// Fills resultInfo for a boss fight with server exp, no gold or crystal, plus the damage and
    /// time saved in _onEnd.
    /// </summary>
    private static void OnEndBossFightCallback(NetResult result, object payload) {
        ServerManager.Instance.OnEndBossFightCallback -= OnEndBossFightCallback;

        if (payload is BossFightResponse) {
            var bossFightResponse = (BossFightResponse)payload;
            var exp = bossFightResponse.EndMatchExp;

            ResetResultInfo();
            resultInfo.Add("exp", exp);
            resultInfo.Add("gold", 0);
            resultInfo.Add("crystal", 0);
            resultInfo.Add("damage", (int)selectedBossInfo["damage"]);
            int timeTaken = (int)selectedBossInfo["timetaken"];
            // Formats seconds as MM:SS, e.g. 125 gives "02:05".
            string timeTakenTxt = (timeTaken / 60).ToString("D2") + ":" + (timeTaken % 60).ToString("D2");
            resultInfo.Add("timetaken", timeTakenTxt);
            UpdateNewExpToResulInfo(exp);

        }
    }
    #endregion
	// ===== ===== ===== ===== =====
	// In-Game
	// ===== ===== ===== ===== =====
	#region battle event functions

	static void _handlePause() {
		_pauseStartTime = Time.time;
        // The time-scale tween is paused along with the battle and resumed in _handleUnpause.
        Helper.HandleSequenceOnPause(_timeScaleSeq, true);
    }
	
	/// <summary>
	/// Shifts the start time forward by the paused span, so time measured from _gameStartTime
	/// leaves out pauses. Example: paused from 30s to 45s adds 15 to _gameStartTime.
	/// </summary>
	static void _handleUnpause() {
		float duration = Time.time - _pauseStartTime;
		_gameStartTime += duration;
        Helper.HandleSequenceOnPause(_timeScaleSeq, false);
    }

    static void _onBattleStarted(object sender, BattleStartedEventArgs args) {
        _isStarted = true;
        _onStart();

        // Stage 0 means none selected, so the battle start is not reported.
        if (GetSelectedStageID() != 0) {
            AnalyticsManager.Instance.BattleStart(_gameType, PlayerManager.Faction, GetSelectedDeck(), GetSelectedStageID());
        }

        if (_gameType == GAMETYPE.PVP) {
            List<DATASET> pvpRoomRows = UIActionManager.GetRepoData(RepoManager.Instance.PVPRoomRepoID, GetSelectedStageID());
            if (pvpRoomRows.Count > 0) {
                int cost_gold = 0;
                int cost_gems = 0;
                if (pvpRoomRows[0].ContainsKey("cost_gold")) {
                    cost_gold = Convert.ToInt32(pvpRoomRows[0]["cost_gold"]);
                }
                if (pvpRoomRows[0].ContainsKey("cost_gems")) {
                    cost_gems = Convert.ToInt32(pvpRoomRows[0]["cost_gems"]);
                }

                if (cost_gold > 0) {
                    AnalyticsManager.Instance.SpendRes(AnalyticsManager.AM_CURRENCY.GOLD, cost_gold, AnalyticsManager.AM_ITEMTYPE.PVP, GetSelectedStageID().ToString());
                }
                if (cost_gems > 0) {
                    AnalyticsManager.Instance.SpendRes(AnalyticsManager.AM_CURRENCY.GEM, cost_gems, AnalyticsManager.AM_ITEMTYPE.PVP, GetSelectedStageID().ToString());
                }
            }
        }
    }

    static void _onBattlePaused(object sender, BattlePausedEventArgs e) {
		// Acts only on a real change of state, so IsPaused does not re-run the pause handlers or
		// raise events again.
		if(e.IsPaused != IsPaused) {
			// While the pause popup is still shown in a local or boss game, a battle-side unpause
			// is overridden by pausing again, so the game cannot resume under the popup.
			if(!e.IsPaused && IsGameTypeLocalOrBoss() && UIPopup.PopupIsVisible(Instance.PausePopupID)) {
				ClientBattleManager.Instance.Pause(true);
				return;
			}
			IsPaused = e.IsPaused;
		}
	}

    static void _onBattleEnded(object sender, BattleEndedEventArgs e) {
        _isStarted = false;
        _onEnd(e);
    }

    static void _onStart() {
		UISetFlag.RemoveFlag(Instance.BattleResultFlagID);
		_gameStartTime = Time.time;
		if (GameStartEvent != null)
			GameStartEvent(null);
	}
	
    static void _onEnd(BattleEndedEventArgs e) {
		IsPaused = false;
        Debug.Log("battle ended: " + e.Result);

		bool b = e.Result == BattleResult.VICTORY;
		UISetFlag.SetFlag(Instance.BattleResultFlagID, b, "Battle Result");
		UISetFlag.SetFlagCount(Instance.BattleResultFlagID, (int)e.Result);

        ResetResultInfo();

        long experience = 0;
		// LOCAL game: rewards come from the level repo, and a loss gives zero of each.
		if (_gameType == GAMETYPE.LOCAL) {
            List<DATASET> levels = UIActionManager.GetRepoData(RepoManager.Instance.LevelRepoID, GetSelectedStageID());
            if (levels.Count > 0) {
				if (b) {
                    bool firstTime = false;
                    // The flag is true when the stage is already in the completed history, and
                    // that picks the replay reward values.
                    if (GameClientMgr.GetMyHistoryRecord().CompletedHeavenStage.ContainsKey(GetSelectedStageID().ToString()) ||
                        GameClientMgr.GetMyHistoryRecord().CompletedHellStage.ContainsKey(GetSelectedStageID().ToString())) {
                        firstTime = true;
                    }

                    if (firstTime) {
                        if (levels [0].ContainsKey ("replayexp")) {
                            resultInfo.Add ("exp", levels [0] ["replayexp"]);
                        }

                        if (levels [0].ContainsKey ("replaygold")) {
                            resultInfo.Add ("gold", levels [0] ["replaygold"]);
                        }

                        if (levels [0].ContainsKey ("replaycrystal")) {
                            resultInfo.Add ("crystal", levels [0] ["replaycrystal"]);
                        }

                    } else {
                        if (levels [0].ContainsKey ("exp")) {
                            resultInfo.Add ("exp", levels [0] ["exp"]);
                        }
                        
                        if (levels [0].ContainsKey ("gold")) {
                            resultInfo.Add ("gold", levels [0] ["gold"]);
                        }
                        
                        if (levels [0].ContainsKey ("crystal")) {
                            resultInfo.Add ("crystal", levels [0] ["crystal"]);
                        }
                    }
                    if (resultInfo.ContainsKey("exp") && b) {
                        experience = long.Parse(resultInfo["exp"].ToString());
                    }
                } else {
                    resultInfo.Add("exp", 0);
                    resultInfo.Add("gold", 0);
                    resultInfo.Add("crystal", 0);
				}
                // Stage number shown is the 1-based position in the faction campaign. A stage
                // missing from the list gives 0.
                resultInfo.Add("stage", GetStageIndexByID(GetSelectedStageID(), PlayerManager.Faction) + 1);
                if (levels[0].ContainsKey("name")) {
                    resultInfo.Add("name", levels[0]["name"]);
                }

                // Assumes gold and crystal were set above; a level row lacking them on a win
                // throws here.
                int rGold = Convert.ToInt32(resultInfo["gold"]);
                int rCrystal = Convert.ToInt32(resultInfo["crystal"]);
                if (!ClientBattleManager.IsReplayingMatch) {
                    if (rGold > 0) { AnalyticsManager.Instance.GainRes(AnalyticsManager.AM_CURRENCY.GOLD, rGold, AnalyticsManager.AM_ITEMTYPE.PVE, GetSelectedStageID().ToString()); }
			        if (rCrystal > 0) { AnalyticsManager.Instance.GainRes(AnalyticsManager.AM_CURRENCY.GEM, rCrystal, AnalyticsManager.AM_ITEMTYPE.PVE, GetSelectedStageID().ToString()); }
			        AnalyticsManager.Instance.BattleEnd(b, _gameType, PlayerManager.Faction, e.Duration, GetSelectedStageID());
		        }
		    }
			
		} else if (GameType == GAMETYPE.BOSS) {
			if (!ClientBattleManager.IsReplayingMatch) {
				int myHealthBeforeLost = (int)selectedBossInfo["curHealth"];
				int myHealthAfterLost = ClientBattleManager.Instance.CurrentOpponentHealth;
				int bossHealthLost = myHealthBeforeLost - myHealthAfterLost;
				int timeTaken = (int)ClientBattleManager.Instance.CurMatch.GetTimeSinceBattleStart();
                // The boss faction here is named HEAVEN when the player faction is HEAVEN, otherwise
                // HELL.
                PrileTia.Endgods.UserType.Faction bossFaction = PlayerManager.Faction == GAMEFACTION.HEAVEN ? PrileTia.Endgods.UserType.Faction.HEAVEN : PrileTia.Endgods.UserType.Faction.HELL;
                ServerManager.Instance.OnEndBossFightCallback += OnEndBossFightCallback;
				ServerManager.Instance.EndBossFight((int)selectedBossInfo["id"], bossHealthLost, timeTaken, bossFaction);

                // Stored for OnEndBossFightCallback, which reads damage and timetaken when the
                // server replies.
                selectedBossInfo["damage"] = bossHealthLost;
                selectedBossInfo["timetaken"] = timeTaken;
            }
		} else {
            // Online matches clear the match handshake state so the next search starts fresh.
            _opponentReplied = false;
            _opponentAcceptedMatch = false;
            _repliedToMatchReq = false;
            _acceptedMatch = false;
            _curMatchInfo = null;
            _isFriendPvpRequestReceiver = false;

            resultInfo.Add("exp", e.Exp);
            experience = e.Exp;
            
            BattleRewardType reward = e.RewardType;
            switch (reward) {
			    case BattleRewardType.GOLD:
					resultInfo.Add("gold", e.RewardAmount);
					resultInfo.Add("crystal", 0);
                    break;
				
			    case BattleRewardType.CRYSTAL:
                    resultInfo.Add("gold", 0);
					resultInfo.Add("crystal", e.RewardAmount);
                    break;
				
				case BattleRewardType.NO_REWARD:
			    case BattleRewardType.EXP_ONLY:
			    case BattleRewardType.EXP_WITH_SPIN:
                    resultInfo.Add("gold", 0);
					resultInfo.Add("crystal", 0);
                    break;
            }

            if (_gameType == GAMETYPE.FPVP) {
				long opponentUid = 0;
                if (opponentInfo != null && opponentInfo.ContainsKey("UID")) {
                    opponentUid = Convert.ToInt64(opponentInfo["UID"]);
                }
                // Series counts update only when the opponent UID is known. A QUIT counts as a
                // loss; other results change nothing.
                if (opponentUid > 0) {
                    switch (e.Result) {
                        case BattleResult.VICTORY:
                            IncreaseFPVPWinLose(opponentUid, true);
                            break;

                        case BattleResult.DEFEAT:
                        case BattleResult.QUIT:
                            IncreaseFPVPWinLose(opponentUid, false);
                            break;
                    }
                }

                resultInfo.Add("fpvpseries_win", GetFPVPWinCount(opponentUid));
                resultInfo.Add("fpvpseries_lose", GetFPVPLoseCount(opponentUid));
            }

            if (!ClientBattleManager.IsReplayingMatch) {
                if (e.RewardAmount > 0) { AnalyticsManager.Instance.GainRes(e.RewardType == BattleRewardType.CRYSTAL ? AnalyticsManager.AM_CURRENCY.GEM : AnalyticsManager.AM_CURRENCY.GOLD, e.RewardAmount, AnalyticsManager.AM_ITEMTYPE.PVP, GetSelectedStageID().ToString()); }
		        AnalyticsManager.Instance.BattleEnd(b, _gameType, PlayerManager.Faction, e.Duration, GetSelectedStageID());
            }
		}

        if (!ClientBattleManager.IsReplayingMatch) {
            AnalyticsManager.Instance.SendEvent("BATTLE:ACTIVEUNITS:MAX", ActiveUnits_Max);
            // The average is skipped when no samples were counted, to avoid dividing by zero.
            if (ActiveUnits_Counter > 0) {
                AnalyticsManager.Instance.SendEvent("BATTLE:ACTIVEUNITS:AVERAGE", (float)ActiveUnits_Cumulative / (float)ActiveUnits_Counter);
            }
            AnalyticsManager.Instance.SendEvent("BATTLE:COMBO:ATTEMPT", ComboSpawn_Attempt);
            AnalyticsManager.Instance.SendEvent("BATTLE:COMBO:ACTUAL", ComboSpawn_Actual);
        }

		//Tutorial exp now included
        UpdateNewExpToResulInfo(experience);

        // PVE completion is reported after the exp summary has been built from the pre-battle
        // history record.
        if (_gameType == GAMETYPE.LOCAL && !ClientBattleManager.IsReplayingMatch) {
            Debug.Log("CompletePVELevel: " + GetSelectedStageID());
			if (PlayerManager.Faction == GAMEFACTION.HEAVEN) {
				GameClientMgr.CompletePVELevel(PrileTia.Endgods.UserType.Faction.HEAVEN, GetSelectedStageID(), b ? 1 : 0, null, null);
			} else if (PlayerManager.Faction == GAMEFACTION.HELL) {
				GameClientMgr.CompletePVELevel(PrileTia.Endgods.UserType.Faction.HELL, GetSelectedStageID(), b ? 1 : 0, null, null);
            }
        }

		// disconnect from game server
		// do spin if its PVP SWEEP
		bool immediatelyLeaveServer = true;
		// A PVP win in a room with spinreward keeps the server connection for the spin instead of
		// leaving at once.
		if(b && !IsGameTypeLocalOrBoss() && !ClientBattleManager.IsReplayingMatch) {
			List<DATASET> pvpRoomRows = RepoManager.GetRepoData (RepoManager.Instance.PVPRoomRepoID, GetSelectedStageID ());
			if (pvpRoomRows != null && pvpRoomRows.Count > 0 && pvpRoomRows[0].ContainsKey("spinreward")) {
				bool doSpinReward = Convert.ToBoolean(pvpRoomRows[0]["spinreward"]);
				if(doSpinReward) {
					APIManager.SpinForReward(_doneSpinReward);
					immediatelyLeaveServer = false;
				}
			}
		}
		if(immediatelyLeaveServer) {
			Debug.Log ("battle ended: leave server");
			ClientBattleManager.Instance.LeaveGameServer();
		}

		if (GameEndEvent != null) GameEndEvent(b);
	}
	
	static void _doneSpinReward(DATASET parm) {
		Debug.Log("Store Spin Reward");
		SpinRewards.Add(parm);
	}
	
	public static DATASET GetSpinRewardResult() {
		if(SpinRewards.Count > 0) {
			Debug.Log("returned spin reward");
			return SpinRewards[0];
		}
		return null;
	}
	
	/// <summary>
	/// Drops the shown reward and reports whether more are queued.
	/// </summary>
	public static bool DoneSpinRewardResult() {
		if(SpinRewards.Count > 0) {
			SpinRewards.RemoveAt(0);
		}
		Debug.Log("done spin result: remaining count: " + SpinRewards.Count);
		return SpinRewards.Count > 0;
	}
	
	public static bool HaveSpinReward() {
		return SpinRewards.Count > 0;
	}
	#endregion

	#region PROGRESSION
	/// <summary>
	/// Gets the total EXP of all levels from 0 up to and including the given level
	/// </summary>
    public static int cumulativeExp(int nextLevel) {
		// Sums levelformula for 0..nextLevel inclusive. Level 0 adds nothing, so cumulativeExp(0)
		// and cumulativeExp(-1) are both 0. Example: cumulativeExp(2) = 0 + 40 + 90 = 130.
		int exp = 0;
		for(int i = 0;i <= nextLevel;i++) {
			exp += levelformula(i);
		}
		return exp;
	}

    /// <summary>
    /// Experience needed to go from nextLevel to nextLevel+1. Base is 4n²+36n; from level 20 up it
    /// is scaled by 5% per full ten levels, then rounded up to a multiple of 10. Example: n=1 gives
    /// 40; n=20 gives 2320*1.10=2552, rounded to 2560. Zero and negative levels give 0.
    /// </summary>
    public static int levelformula(int nextLevel) {
		int exp = 0;
		if(nextLevel >= 1)
		{
            exp = 4 * (nextLevel * nextLevel) + 36 * nextLevel;
            if (nextLevel >= 20)
            {
                // nextLevel / 10 is integer division, so levels 20-29 share the 1.10 factor, 30-39
                // share 1.15, and so on.
                exp = (int)((1 + (double)(nextLevel / 10) * 0.05) * exp);
            }
            // Rounds up to the next multiple of 10, e.g. 2552 becomes 2560; an exact multiple
            // stays unchanged.
            exp = (int) (System.Math.Ceiling (exp / 10.0) * 10);
		}
		return exp;
	}

	/// <summary>
	/// Fills resultInfo with level progress for the result page. The record stores total exp, so
	/// exp already spent on earlier levels is subtracted to get progress within the current level.
	/// Without a history record everything stays 0.
	/// </summary>
	private static void UpdateNewExpToResulInfo(long newExp) {
		
		long expBefore = 0;
		long expAfter = 0;
		int level = 0;
		long expToNext = 0;

		HistoryRecord record = GameClientMgr.GetMyHistoryRecord();
		if(record != null) {
			// The HEAVEN faction matches the HEAVEN branch used elsewhere for boss and PVE
			// completion.
			if(PlayerManager.Faction == GAMEFACTION.HEAVEN) {
				level = record.HeavenLevel;
				// Example: level 2 with HeavenExp 100 gives 100 - cumulativeExp(1) = 100 - 40 = 60
				// into level 2, which needs levelformula(2) = 90.
				expBefore = record.HeavenExp - cumulativeExp (level - 1);
				expToNext = levelformula(level);
			} else if(PlayerManager.Faction == GAMEFACTION.HELL) {
				level = record.HellLevel; 
                expBefore = record.HellExp - cumulativeExp(level - 1);
				expToNext = levelformula(level);
            }

			expAfter = expBefore + newExp;
		}

		resultInfo.Add ("level", level);
		resultInfo.Add ("expbefore", expBefore);
		resultInfo.Add ("exptonextlevel", expToNext);
		// Guarded because expToNext stays 0 when the faction is neither branch, and dividing by it
		// would give NaN.
		resultInfo.Add ("startval", expToNext == 0 ? 0 : ((float)expBefore / (float)expToNext));

		if (expAfter < expToNext) {
			resultInfo.Add ("expafter", expAfter);
			resultInfo.Add ("finalval", expToNext == 0 ? 0 : ((float)expAfter / (float)expToNext));
		} else {
			int levelAfter = level;
			int finalLoop = 0;
			long exp2 = expAfter;
			// Carries overflow across as many level-ups as the gain covers. Example: at level 1
			// with 30 of 40 exp, gaining 110 gives 140; minus 40 leaves 100 at level 2 (needs 90),
			// minus 90 leaves 10 at level 3, so loop=2. If expToNext is 0 here the loop would
			// never end, because subtracting 0 never drops exp2.
			while (exp2 >= expToNext) {
				exp2 = exp2 - expToNext;
				levelAfter++;
				expToNext = levelformula(levelAfter);
				finalLoop++;
			}
			// "loop" is added only when at least one level-up happened, so readers must handle it
			// being absent.
			if (finalLoop > 0) {
				resultInfo.Add ("loop", finalLoop);
			}
			resultInfo.Add ("expafter", exp2);
			// Bar fill for the level reached after looping; expToNext already equals
			// levelformula(levelAfter) at this point.
			resultInfo.Add ("finalval", ((float)exp2 / (float)levelformula(levelAfter)));
		}
	}
	#endregion
    #region variables
            
	/// <summary>
	/// Keeps track on the elapsed time after battle starts
	/// </summary>
    private static float _gameStartTime;
	
	/// <summary>
	/// Keeps track on when you pause the game, so we can compensate back the time elapsed during game start time when unpause
	/// </summary>
    private static float _pauseStartTime;
	
	/// <summary>
	/// The target time scale sequence for transition
	/// </summary>
    private static Sequence _timeScaleSeq;

    private static GameManager _instance;
    #endregion

    #region states
    /// <summary>
    /// Flag indicating player is currently in a continuous fpvp battle against the same person
    /// </summary>
    private static bool _inFPVPSeries = false;

    /// <summary>
    /// Gets the current battle type
    /// </summary>
    private static GAMETYPE _gameType = GAMETYPE.NONE;
	
	/// <summary>
	/// The info of the current online match
	/// </summary>
	private static FindMatchEvent _curMatchInfo;
	
	/// <summary>
	/// Number of wins and losses between current player and specific opponent
	/// </summary>
	private static Dictionary<long, int[]> _fpvpWinLoseCount = new Dictionary<long, int[]>();

	/// <summary>
	/// The list of campaigns per faction as defined in repo
	/// </summary>
	private static Dictionary<GAMEFACTION, List<int>> _campaignList = new Dictionary<GAMEFACTION, List<int>>();
	
	/// <summary>
	/// Gets or sets the last selected map.
	/// </summary>
	private static Dictionary<GAMEFACTION, int> _lastSelectedMapIndex = new Dictionary<GAMEFACTION, int>();

	/// <summary>
	/// The hero ID list of each faction as defined in repo (note that this also includes Spawn Points, Structures, etc.)
	/// </summary>
	private static Dictionary<GAMEFACTION, List<int>> _heroesByFaction = new Dictionary<GAMEFACTION, List<int>>();
	private static Dictionary<GAMEFACTION, List<int>> _heroesByFactionNoUpgrades = new Dictionary<GAMEFACTION, List<int>>();

    /// <summary>
    /// Flag indicating if the battle is currently paused
    /// </summary>
    private static bool _isPaused = false;

    /// <summary>
    /// Flag indicating if player already started successfully within the session
    /// </summary>
    private static bool _isStarted = false;

    /// <summary>
    /// The current user deck selection
    /// </summary>
    private static MyDeck _deck = null;
		
	/// <summary>
	/// The opponent's deck selection
	/// </summary>
	private static MyDeck _opponentDeck = null;
	
	/// <summary>
	/// The currently selected Stage ID (this lets GameManager know if we are about to start a PVE, PVP or PVB battle)
	/// </summary>
	private static int _selectedStageID = 0;
	
	/// <summary>
	/// True if we're in the process of finding a match via server
	/// </summary>
	private static bool _findingMatch = false;

	/// <summary>
	/// True if our user has replied to match request
	/// </summary>
	private static bool _repliedToMatchReq = false;

	/// <summary>
	/// True if our user has accepted the match request
	/// </summary>
	private static bool _acceptedMatch = false;

	/// <summary>
	/// True if the opponent has replied to match request
	/// </summary>
	private static bool _opponentReplied = false;

	/// <summary>
	/// True if opponent accepted the match request
	/// </summary>
	private static bool _opponentAcceptedMatch = false;

	/// <summary>
	/// Info of other player
	/// </summary>
	private static DATASET opponentInfo = new DATASET ();
	
	/// <summary>
	/// Info of hero to be spawned
	/// </summary>
	private static Dictionary<int, Dictionary<int, HeroSpawnInfo>> PlayerHeroInfo = new Dictionary<int, Dictionary<int, HeroSpawnInfo>>();
	private static Dictionary<int, Dictionary<int, HeroSpawnInfo>> PlayerComboInfo = new Dictionary<int, Dictionary<int, HeroSpawnInfo>>();

	/// <summary>
	/// Stores a bunch of datasets with relevant info for the result page
	/// </summary>
	private static DATASET resultInfo = new DATASET ();
	
	/// <summary>
	/// Callback to invoke upon completing FindMatchMakingOperation
	/// </summary>
	private static System.Action<DATASET> _findMatchDefferedCallback;

	/// <summary>
	/// Callback to invoke upon completing StartBossFight
	/// </summary>
	private static System.Action<DATASET> _bossFightDeferredCallback;
	
	/// <summary>
	/// The info of player
	/// </summary>
	private static Dictionary<int, DATASET> _playerInfoDict = new Dictionary<int, DATASET>();

    /// <summary>
    /// Data containing boss info
    /// </summary>
    private static DATASET selectedBossInfo = new DATASET();
    #endregion
}
