/*
 * Drives the in-battle HUD and turns lane taps into spawn requests. A tap reaches the static
 * SetSelectedLaneIndex, which raises SpawnHeroEvent or SpawnComboEvent. The instance handlers look
 * up the selected id and call ClientBattleManager.Spawn. Its success, failure and update events
 * come back here to unlock slots, play cutscenes and tap effects, and refresh health, mana, timer
 * and cooldowns. Selection state is static and shared by every instance, while the singleton
 * Instance owns the rest. Init, or a side switch, fills the id lookups that spawning depends on,
 * and SwitchSide/RestoreSide swap decks, max values and the AI seat.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Domain.Battle;
using PrileTia.Endgods.BattleLogic;
using PrileTia.Endgods.DataModels;

public class InGameManager : MonoBehaviour {
	/// <summary>
	/// True while the local player controls the opposite seat; spawns and event filters then use 1
	/// - MyIndex instead of MyIndex.
	/// </summary>
	private bool _switchedSide = false;
	public bool SwitchedSide { get { return _switchedSide; } }

	/// <summary>
	/// Latches after the first tutorial health drop to TutorialHealthThreshold so the switch-side
	/// event is raised once; Init clears it.
	/// </summary>
	private bool _satisfiedSwitchSideCondition = false;
	
	public UISlider P1Health;
	public UISlider P2Health;
	public UISlider P1Mana;
	public UISlider P2Mana;
	
	public UILabel P1HealthValue;
	public UILabel P1ManaValue;
	public UILabel P2HealthValue;
	public UILabel P2ManaValue;
	
	public UILabel TimePassed;

	/// <summary>
	/// Overlay sprites that show the previous fill level and then fade out after a drop; see
	/// _fadePlayerHealth.
	/// </summary>
	public UISprite P1HealthFade;
	public UISprite P1ManaFade;
	public UISprite P2HealthFade;

	public GameObject LaneTapFX;

	/// <summary>
	/// Slider ratio in 0..1 at or below which, in tutorial mode, the switch-side event is raised.
	/// </summary>
	public float TutorialHealthThreshold = 0.5f;
	
	/// <summary>
	/// Event and popup ids passed to UIRaiseEvent and UIActionManager; as public fields they can be
	/// set per scene in the Inspector.
	/// </summary>
	public int GameStartEventID = 26;
	public int GamePreEndEventID = 27;
	public int GameEndEventID = 14;
	public int HeroSpawnEventID = 30;
	public int ComboSpawnEventID = 31;
	public int LaneSelectedEventID = 32;
	public int PlayerHealthChangeEventID = 34;
	public int OpponentHealthChangeEventID = 35;
	public int TutorialSwitchSideConditionEventID = 50;
	public int PausePopupID = 6;
	public int TutorialModeFlagID = 5;
	public int MatchPeriodicalUpdateEventID = 106;
	public int PlayerHpManaDroppedEventID = 107;
	public int SpectatorHeroSpawnedEventID = 108;
	public int BattleReadyEventID = 109;
	public int SpectatorComboSpawnedEventID = 110;

	/// <summary>
	/// Keys read from the first repo row of a combo to find its cutscene asset path and bundle.
	/// </summary>
	public string ComboCutSceneKey = "cutscenePath";
	public string ComboCutSceneBundleKey = "bundle";

	public float BotSpawnInterval = 2f;
	/// <summary>
	/// Rebuilt every unpaused frame in Update from _heroIDList.
	/// </summary>
	private List<int> _heroNotInCooldown = new List<int>();
	
	public static InGameManager Instance {get; private set;}
	
	public float HealthManaFadeDuration = 1f;

	/// <summary>
	/// Selection state is static, so it outlives any one instance and is cleared by _reset.
	/// </summary>
	private static int _selectedHeroId = 0;		//hero id
	public static int SelectedHeroId { get { return _selectedHeroId; } }
	
	private static int _selectedComboId = 0;	//combo id
	public static int SelectedComboId { get { return _selectedComboId; } }
	
	private static int _selectedLaneIndex = 0;
	public static int SelectedLaneIndex { get { return _selectedLaneIndex; } }
	
	/// <summary>
	/// Chooses which id SetSelectedLaneIndex acts on: true for the combo id, false for the hero id;
	/// the last Set call wins.
	/// </summary>
	private static bool _selectedCombo = false;

	// all the existing HeroItems (in game object)
	public List<UIBase> HeroItems = new List<UIBase>();

	private static Deck _selectedDeck;
	/// <summary>
	/// Hero ids in slot order, paired by position with the cooldown values in _onBattleUpdated.
	/// </summary>
	private List<int> _heroIDList = new List<int>();
	/// <summary>
	/// Hero id to slot index, used to lock the slot before a spawn and to unlock it afterwards.
	/// </summary>
	private Dictionary<int, int> _heroIndexById = new Dictionary<int, int>();
	/// <summary>
	/// Combo id to its position in the deck's SelectedCombos, which is the index passed to Spawn.
	/// </summary>
	private Dictionary<int, int> _comboIndexById = new Dictionary<int, int>();
	/// <summary>
	/// Holds only combos found in GameDataRepo.Repo_ComboInfo; others have no hero list here.
	/// </summary>
	private Dictionary<int, ComboInfo> _comboInfoDict = new Dictionary<int, ComboInfo>();

	private float _lastBotSpawn;
	private float _pauseTime;
	private bool _gameStarted = false;
	private static bool _localPlayerReady = false;
	/// <summary>
	/// While true, _onBattleUpdated ignores every update.
	/// </summary>
	private bool _stopBattleUpdate = false;
	private bool _force = false;
	
	/// <summary>
	/// Reusable tweens built once in Awake and restarted on each drop.
	/// </summary>
	private Sequence _p1HealthFadeSeq;
	private Sequence _p1ManaFadeSeq;
	private Sequence _p2HealthFadeSeq;

	/// <summary>
	/// Raised by SetSelectedLaneIndex with the tap position; this instance handles them in
	/// _spawnHero and _spawnCombo.
	/// </summary>
	public static event InGameEventHandler SpawnHeroEvent;
	public static event InGameEventHandler SpawnComboEvent;
	public static event InGameValueEventHandler PlayerManaChangeEvent;

	/// <summary>
	/// Raised with a hero or combo id and whether the player's own tap caused the spawn.
	/// </summary>
	public static event InGameHeroEventHandler HeroSpawnedEvent;
	public static event InGameHeroEventHandler ComboSpawnedEvent;
	/// <summary>
	/// HeroCooldownEvent carries each hero id with its cooldown value from a battle update.
	/// </summary>
	public static event InGameTimerEventHandler HeroCooldownEvent;
	public static event InGameTimerEventHandler ComboCooldownEvent;

	public void OnApplicationPause(bool pause)
	{
		if (pause)
		{
			// Only game types 1 and 4 show the pause popup when the app goes to the background.
			if (UIActionManager.GetGameType() == 1 || UIActionManager.GetGameType() == 4)
				UIActionManager.ShowPopup(PausePopupID, new DATASET(), null);
		}
	}
			
	private void Awake()
	{
		// Keeps one live manager: the older instance's GameObject is destroyed, and since its
		// OnDestroy calls _reset, the shared static selection is cleared too.
		if(Instance != null)
		{
			Destroy (Instance.gameObject);
		}
		
		Instance = this;

		_p1HealthFadeSeq = new Sequence();
		// With autoKillOnComplete false the sequence survives completion so Restart can replay it;
		// _reset kills it.
		_p1HealthFadeSeq.autoKillOnComplete = false;
		
		_p2HealthFadeSeq = new Sequence();
		_p2HealthFadeSeq.autoKillOnComplete = false;
		
		_p1ManaFadeSeq = new Sequence();
		_p1ManaFadeSeq.autoKillOnComplete = false;
		
		if (P1HealthFade != null) {
			// Starts invisible; the tween drives alpha from whatever the fade call set back to 0
			// with a cubic ease-in.
			P1HealthFade.color = Color.clear;
			_p1HealthFadeSeq.Insert(0, HOTween.To(P1HealthFade, HealthManaFadeDuration, new TweenParms().Prop("alpha", 0).Ease(EaseType.EaseInCubic)));
		}
		if (P2HealthFade != null) {
			P2HealthFade.color = Color.clear;
			_p2HealthFadeSeq.Insert(0, HOTween.To(P2HealthFade, HealthManaFadeDuration, new TweenParms().Prop("alpha", 0).Ease(EaseType.EaseInCubic)));
		}
		if (P1ManaFade != null) {
			P1ManaFade.color = Color.clear;
			_p1ManaFadeSeq.Insert(0, HOTween.To(P1ManaFade, HealthManaFadeDuration, new TweenParms().Prop("alpha", 0).Ease(EaseType.EaseInCubic)));
		}
	}
	
	/// <summary>
	/// Static events hold a reference to this instance, so every += here has a matching -= in
	/// OnDisable to stop calls into a disabled or destroyed manager.
	/// </summary>
	private void OnEnable()
	{
		GameManager.GameStartEvent += _onGameStart;
		GameManager.GameEndEvent += _onGameEnd;
		GameManager.GamePauseEvent += _onGamePause;
		
		SpawnHeroEvent += _spawnHero;
		SpawnComboEvent += _spawnCombo;
		
		ClientBattleManager.BattleHeroSpawnSucceed += _onHeroSpawnSucess;
		ClientBattleManager.BattleHeroSpawnFailed += _onHeroSpawnFail;
		ClientBattleManager.BattleUpdated += _onBattleUpdated;
	}
	
	private void OnDisable()
	{
		GameManager.GameStartEvent -= _onGameStart;
		GameManager.GameEndEvent -= _onGameEnd;
		GameManager.GamePauseEvent -= _onGamePause;
	 
		SpawnHeroEvent -= _spawnHero;
		SpawnComboEvent -= _spawnCombo;
		
		ClientBattleManager.BattleHeroSpawnSucceed -= _onHeroSpawnSucess;
		ClientBattleManager.BattleHeroSpawnFailed -= _onHeroSpawnFail;
		ClientBattleManager.BattleUpdated -= _onBattleUpdated;
	}
	
	private void OnApplicationQuit()
	{
		ResourceManager.UnloadBundle();
	}
	
	private void Update () {
		// Escape opens the pause popup only during a started game, outside tutorial mode and when
		// no popup is showing; this check runs even while paused.
		if(_gameStarted && Input.GetKeyUp (KeyCode.Escape) && !UISetFlag.CheckFlag(TutorialModeFlagID) && !UIPopup.PopupVisible)
		{
			UIActionManager.ShowPopup (PausePopupID, null, null);
		}


		// Everything below is frozen while paused.
		if(GameManager.IsPaused) return;

		if (_gameStarted) {
			// Recomputed from scratch each frame, so a hero is listed exactly when UIListItem_Hero
			// reports its cooldown as over.
			_heroNotInCooldown.Clear();
			for (int i = 0; i < _heroIDList.Count; ++i) {
				if (!UIListItem_Hero.IsCoolingDown (_heroIDList[i])) {
					_heroNotInCooldown.Add (_heroIDList[i]);
				}
			}
		}
	}
	
	private void OnDestroy()
	{
		// Releases loaded bundles before clearing the shared selection and killing the tweens.
		ResourceManager.UnloadBundle();
		_reset();
	}
	
	/// <summary>
	/// Initialize in game manager with specific conditions setup in the ClientBattle
	/// </summary>
	public void Init()
	{   
		// Re-enables battle updates that an earlier match may have stopped.
		DisableBattleUpdate(false);
		UIListItem_Hero.Init();
		
		_satisfiedSwitchSideCondition = false;
		_switchedSide = false;

		// The AI plays seat 1 until a side switch moves it.
		AIManager.SetAIPlayerIndex(1);
		
		var IsSinglePlayer = GameManager.IsGameTypeLocalOrBoss();
		ClientBattleManager.Instance.Init(GameManager.GetSelectedStageID(), IsSinglePlayer);

		// Lookups are rebuilt from scratch; Dictionary.Add below throws on a duplicate key, so
		// deck combo ids and hero item keys must each be unique.
		_heroIDList.Clear();
		_heroIndexById.Clear();
		_comboIndexById.Clear();
		_comboInfoDict.Clear();

		GameManager.ActiveUnits_Counter = 0;
		GameManager.ActiveUnits_Max = 0;
		GameManager.ActiveUnits_Cumulative = 0;
		GameManager.ComboSpawn_Attempt = 0;
		GameManager.ComboSpawn_Actual = 0;
		
		_selectedDeck = GameManager.GetSelectedDeck();

		// A combo's index is its deck position, e.g. combos [12, 7] map 12 to 0 and 7 to 1, and
		// Spawn receives that position.
		for(int i=0;i<_selectedDeck.SelectedCombos.Count;i++)
		{
			_comboIndexById.Add(_selectedDeck.SelectedCombos[i], i);
			if(GameDataRepo.Repo_ComboInfo.ContainsKey(_selectedDeck.SelectedCombos[i]))
			{
				_comboInfoDict.Add(_selectedDeck.SelectedCombos[i], GameDataRepo.Repo_ComboInfo[_selectedDeck.SelectedCombos[i]]);
			}
		}
		
		DATASET data = null;
		// Hero slots come from the UI items, not the deck: _heroIndexById stores the HeroItems
		// position, while items with no DATASET input are skipped and add nothing to _heroIDList.
		for(int i=0;i<HeroItems.Count;i++)
		{
			data = null;
			if(HeroItems[i].InputParameter != null && HeroItems[i].InputParameter is DATASET)
			{
				data = (DATASET)HeroItems[i].InputParameter;
			}
			
			if(data != null)
			{
				_heroIDList.Add(data.Key);
				_heroIndexById.Add(data.Key, i);
			}
		}
		
		//Set Max Health
		if(P1Health != null)
		{
			// Bars start full at the match's max values.
			P1HealthValue.text = ClientBattleManager.Instance.PlayerMaxHealth.ToString();
			P1Health.value = 1.0f;
		}
		
		if(P1Mana != null)
		{
			P1ManaValue.text = ClientBattleManager.Instance.PlayerMaxMana.ToString();
			P1Mana.value = 1.0f;
		}
		
		if(P2Health != null)
		{
			// In boss mode the opponent may start damaged, e.g. 300 of 1000 health puts the bar at
			// 0.3.
			if (GameManager.GameType == GAMETYPE.BOSS)
			{
				P2HealthValue.text = ClientBattleManager.Instance.CurrentOpponentHealth.ToString();
				P2Health.value = (float) ClientBattleManager.Instance.CurrentOpponentHealth / (float) ClientBattleManager.Instance.OpponentMaxHealth;
			}
			else
			{
				P2HealthValue.text = ClientBattleManager.Instance.OpponentMaxHealth.ToString();
				P2Health.value = 1.0f;
			}
		}
		
		if(P2Mana != null) {
			P2Mana.value = 1.0f;
			if(P2ManaValue != null)
			{
				P2ManaValue.text = ClientBattleManager.Instance.OpponentMaxMana.ToString();
			}
		}
	}

	public bool ComboHeroCoolingDown(int comboID)
	{
		// Returns true as soon as any hero in the combo is cooling down; a combo id not in
		// _comboInfoDict returns false.
		if (_comboInfoDict.ContainsKey(comboID))
		{
			for (int i=0; i<_comboInfoDict[comboID].HeroIds.Count; i++)
			{
				if (UIListItem_Hero.IsCoolingDown(_comboInfoDict[comboID].HeroIds[i]))
					return true;
			}
		}
		return false;
	}

	public void SwitchSide()
	{
		_playerSwitchSide(true);
	}
	
	public void RestoreSide()
	{
		_playerSwitchSide(false);
	}

	public void DisableBattleUpdate(bool value)
	{
		_stopBattleUpdate = value;
	}
	
	private void _fadePlayerHealth(int playerIndex, float Value) {
		// Called with the slider's old value before the slider moves, so the white sprite shows
		// the old level behind the new one and the restarted tween fades it out; index 0 is the
		// own bar, 1 the opponent's, any other value does nothing.
		switch (playerIndex) {
		case 0:
			if (P1HealthFade != null) {
				P1HealthFade.fillAmount = Value;
				P1HealthFade.color = Color.white;
				_p1HealthFadeSeq.Restart();
			}
			break;
		case 1:
			if (P2HealthFade != null) {
				P2HealthFade.fillAmount = Value;
				P2HealthFade.color = Color.white;
				_p2HealthFadeSeq.Restart();
			}
			break;
		}
	}
	
	private void _fadePlayerMana(float Value) {
		// Same fade as health, for the own mana bar only.
		if (P1ManaFade != null) {
			P1ManaFade.fillAmount = Value;
			P1ManaFade.color = Color.white;
			_p1ManaFadeSeq.Restart();
		}
	}
	
	private void _playerSwitchSide(bool doSwitch)
	{
		// Side switching applies only to local and boss games; otherwise the call does nothing.
		if(GameManager.IsGameTypeLocalOrBoss())
		{
			_heroIDList.Clear();
			_heroIndexById.Clear();
			_comboIndexById.Clear();
			_comboInfoDict.Clear();
			
			// The swap runs on every call whatever doSwitch is, so two calls in a row exchange the
			// max values back.
			int maxHealth = ClientBattleManager.Instance.PlayerMaxHealth;
			int maxMana = ClientBattleManager.Instance.PlayerMaxMana;
			
			ClientBattleManager.Instance.PlayerMaxHealth = ClientBattleManager.Instance.OpponentMaxHealth;
			ClientBattleManager.Instance.PlayerMaxMana = ClientBattleManager.Instance.OpponentMaxMana;

			ClientBattleManager.Instance.OpponentMaxHealth = maxHealth;
			ClientBattleManager.Instance.OpponentMaxMana = maxMana;

			// Releases any slot still locked by a pending spawn, since slot meanings change with
			// the deck.
			for(int i=0;i<HeroItems.Count;i++)
			{
				HeroItems[i].UnLock();
			}
			
			// Unlike Init, hero indexes here are positions in the deck's SelectedHeroes, not taken
			// from HeroItems.
			Deck deck = doSwitch? GameManager.GetOpponentDeck():GameManager.SelectedDeck;
			for(int i=0; i<deck.SelectedHeroes.Count; i++)
			{
				_heroIDList.Add(deck.SelectedHeroes[i]);
				_heroIndexById.Add(deck.SelectedHeroes[i], i);
			}
			for(int i=0;i<deck.SelectedCombos.Count;i++)
			{
				_comboIndexById.Add(deck.SelectedCombos[i], i);
				if(GameDataRepo.Repo_ComboInfo.ContainsKey(deck.SelectedCombos[i]))
				{
					_comboInfoDict.Add(deck.SelectedCombos[i], GameDataRepo.Repo_ComboInfo[deck.SelectedCombos[i]]);
				}
			}
			
			// When switched, the AI takes the seat the local player left, MyIndex; restoring gives
			// it the other seat again.
			int otherPlayerIndex = doSwitch ? ClientBattleManager.Instance.MyIndex : 1-ClientBattleManager.Instance.MyIndex;
			AIManager.SetAIPlayerIndex(otherPlayerIndex);
			
			// Re-initialises slot timers for the new hero list.
			UIListItem_Hero.Init();
			UIListItem_Hero.RefreshTimer();
			
			_switchedSide = doSwitch;
		}
	}
	
	#region public static functions
	public static DATASET GetPlayerThrone(int playerIndex)
	{
		// Wraps the seat's throne marker transform under the key "marker".
		DATASET data = new DATASET();
		data.Add("marker", ThroneMarker.GetTransform(playerIndex));
		return data;
	}
	
	public static void LocalPlayerReady()
	{
		_localPlayerReady = true;
	}
	
	public static void LocalPlayerNotReady()
	{
		_localPlayerReady = false;
	}
	
	public static void SetSelectedHeroId(int id)
	{
		_selectedHeroId = id;
		_selectedCombo = false;
	}
	
	public static void SetSelectedComboId(int id)
	{
		_selectedComboId = id;
		_selectedCombo = true;
		// Every call counts as a combo spawn attempt, including the SetSelectedComboId(0) in
		// _reset.
		GameManager.ComboSpawn_Attempt++;
	}
	
	public static void SetSelectedLaneIndex(int index, Vector3 pos)
	{
		// Taps before LocalPlayerReady are dropped entirely, without even storing the lane.
		if(!_localPlayerReady) return;
		
		_selectedLaneIndex = index;
		// The lane is kept, but nothing spawns until an id for the current mode is selected; id 0
		// means none.
		if(!_selectedCombo && _selectedHeroId == 0) return;
		if(_selectedCombo && _selectedComboId == 0) return;
		
		// Uses Instance, so a manager must exist when a valid tap arrives.
		UIRaiseEvent.RaiseEventByID(Instance.LaneSelectedEventID, null);

		if(_selectedCombo) {
			if(SpawnComboEvent != null)
			{
				SpawnComboEvent(pos);
			}
		}
		else {
			if(SpawnHeroEvent != null) {
				SpawnHeroEvent(pos);
			}
		}
	}
	
	public static int GetSelectedLaneIndex()
	{
		return _selectedLaneIndex;
	}
	#endregion
	
	#region private functions
	private void _spawnHero(Vector3 worldPos)
	{
		// Ignores ids not in the current hero lookup and slots that are already locked.
		if(SelectedHeroId > 0 && _heroIndexById.ContainsKey(SelectedHeroId)) {
			int heroIndex = _heroIndexById[SelectedHeroId];
			if(heroIndex >= 0 && heroIndex < HeroItems.Count && !HeroItems[heroIndex].Locked) {
				// Locked before the request so a second tap cannot spawn the same slot; the
				// success or failure handler unlocks it.
				HeroItems[heroIndex].Lock();
				
				// After a switch, local input spawns for the other seat.
				int playerIndex = _switchedSide ? 1-ClientBattleManager.Instance.MyIndex : ClientBattleManager.Instance.MyIndex;
				ClientBattleManager.Instance.Spawn(playerIndex, heroIndex, SelectedLaneIndex, false, _force, worldPos);
			}
		}
	}
	
	private void _spawnCombo(Vector3 worldPos)
	{
		// Combos take no slot lock; the index sent is the deck position from _comboIndexById.
		if(SelectedComboId > 0 && _comboIndexById.ContainsKey(SelectedComboId)) {
			int comboIndex = _comboIndexById[SelectedComboId];

			int playerIndex = _switchedSide ? 1-ClientBattleManager.Instance.MyIndex : ClientBattleManager.Instance.MyIndex;
			ClientBattleManager.Instance.Spawn(playerIndex, comboIndex, SelectedLaneIndex, true, _force, worldPos);
		}
	}
	
	private void _onHeroSpawnSucess(object sender, BattleHeroSpawnSucceedEventArgs args)
	{
		// The seat flip matches _spawnHero, so events for the controlled seat count as own.
		int myIndex = ClientBattleManager.Instance.MyIndex;
		if (GameManager.IsGameTypeLocalOrBoss() && _switchedSide)
			myIndex = 1 - ClientBattleManager.Instance.MyIndex;

		// Spawns from the other seat only play the combo cutscene: no unlock, no events, no
		// effect.
		if(args.PlayerIndex != myIndex) {
			_onSpawnedCombo(args.ComboId, true, true, args.SpawnedByPlayer);
		}	
		else {
			bool play_fx = false;
			
			if(args.IsCombo) {
				play_fx = _onSpawnedCombo(args.ComboId, true, false, args.SpawnedByPlayer);
				GameManager.ComboSpawn_Actual ++;
			}
			else {
				play_fx = _onSpawnedHero(args.HeroId, true, args.SpawnedByPlayer);
			}

			// The tap effect shows only for own spawns of a known hero or combo caused by the
			// player's tap, placed at the reported spawn position.
			if(play_fx && Instance.LaneTapFX != null && args.SpawnedByPlayer)
			{
				GameObject obj = Instantiate(Instance.LaneTapFX) as GameObject;
				if(obj != null)
				{
					obj.transform.position = VectorUtil.FromVector3D(args.Position);
				}
			}			
		}
	}
	
	private void _onHeroSpawnFail(object sender, BattleHeroSpawnFailedEventArgs args)
	{
		int myIndex = ClientBattleManager.Instance.MyIndex;
		if (GameManager.IsGameTypeLocalOrBoss() && _switchedSide)
			myIndex = 1 - ClientBattleManager.Instance.MyIndex;
		
		// Only own failures matter; a failed hero frees its slot with success false, so no spawn
		// events fire, and failed combos have no lock to release.
		if(args.PlayerIndex != myIndex) return;
		
		if(!args.IsCombo)
		{
			_onSpawnedHeroIndex(args.SlotIndex, false, true);
		}
		
	}
	
	private void _onBattleUpdated(object sender, BattleMatchUpdateEventArgs args)
	{
		if(_stopBattleUpdate) return;
		
		int myIndex = ClientBattleManager.Instance.MyIndex;
		if (GameManager.IsGameTypeLocalOrBoss() && _switchedSide)
			myIndex = 1 - ClientBattleManager.Instance.MyIndex;
		
		if(TimePassed != null)
		{
			// Seconds since battle start shown as mm:ss, e.g. 125 s gives 2 minutes and 5 seconds,
			// printed as 02:05; minutes above 99 print all their digits.
			int time = (int)ClientBattleManager.Instance.CurMatch.GetTimeSinceBattleStart();
			int minutes = time / 60;
			int seconds = time - (minutes * 60);
			TimePassed.text = (minutes < 10 ? "0" : string.Empty) + minutes + ":" + (seconds < 10 ? "0" : string.Empty) + seconds;
		}
		
		//heroes
		if(args.PlayerIndex == myIndex) {
			UpdateHealthUI(P1Health, P1HealthValue, args.Health, ClientBattleManager.Instance.PlayerMaxHealth, 0, PlayerHealthChangeEventID);
			
			//update player mana
			if(P1Mana != null)
			{
				// Exact float comparison of the old ratio with the new one; only a change fades,
				// relabels, moves the bar and raises PlayerManaChangeEvent.
				bool changeCheck = !(P1Mana.value == ((float)args.Mana / ClientBattleManager.Instance.PlayerMaxMana));
				if(changeCheck) {
					_fadePlayerMana(P1Mana.value);
					P1ManaValue.text = args.Mana.ToString();
					P1Mana.value = (float)args.Mana / ClientBattleManager.Instance.PlayerMaxMana;
					if(PlayerManaChangeEvent != null)
					{
						PlayerManaChangeEvent(args.Mana);
					}
				}
			}
			
			// CooldownValues[i] is paired by position with _heroIDList[i], so both lists must
			// share order and an update must not carry more values than there are heroes.
			for(int i = 0; i < args.CooldownValues.Count; i++)
			{
				if(HeroCooldownEvent != null) {
					HeroCooldownEvent(_heroIDList[i], args.CooldownValues[i]);
				}
			}
		}
		//opponent
		else {
			UpdateHealthUI(P2Health, P2HealthValue, args.Health, ClientBattleManager.Instance.OpponentMaxHealth, 1, OpponentHealthChangeEventID);
			
			//player 2 mana
			if(P2Mana != null) {
				float p2ManaRatio = (float)args.Mana / ClientBattleManager.Instance.OpponentMaxMana;
				// The opponent's mana has no fade overlay; only the label and bar change.
				bool changeCheck = !(P2Mana.value == p2ManaRatio);
				if(changeCheck) {
					if(P2ManaValue != null)
					{
						P2ManaValue.text = args.Mana.ToString();
					}

					P2Mana.value = p2ManaRatio;
				}
				
			}
		}
	}
	
	private bool _onSpawnedHero(int heroId, bool success, bool spawnedByPlayer)
	{
		// Returns false for ids outside the current hero lookup, which also suppresses the tap
		// effect.
		if(_heroIndexById.ContainsKey(heroId))
		{
			_onSpawnedHeroIndex(_heroIndexById[heroId], success, spawnedByPlayer);
			return true;
		}
		
		return false;
	}
	
	private void _onSpawnedHeroIndex(int heroIndex, bool success, bool spawnedByPlayer)
	{
		if(heroIndex >= 0 && heroIndex < HeroItems.Count)
		{
			// Unlocks on both success and failure; events fire only on success and when the index
			// also fits _heroIDList.
			HeroItems[heroIndex].UnLock();
			if(success)
			{
				if(heroIndex >= 0 && heroIndex < _heroIDList.Count)
				{
					UIRaiseEvent.RaiseEventByID(HeroSpawnEventID, null);
					UIRaiseEventByUID.RaiseEventByUID(HeroSpawnEventID, _heroIDList[heroIndex], null);
				}
				
				if(HeroSpawnedEvent != null && heroIndex < _heroIDList.Count)
				{
					HeroSpawnedEvent(_heroIDList[heroIndex], spawnedByPlayer);
				}
			}
		}
	}
	
	private bool _onSpawnedCombo(int comboId, bool success, bool playCutsceneOnly, bool spawnedByPlayer)
	{
		if(success)
		{
			// The cutscene path and bundle come from the combo's first repo row; missing keys
			// leave empty strings for ResourceManager.Load.
			List<DATASET> data = RepoManager.GetRepoData(RepoManager.Instance.ComboRepoID, comboId);
			if(data != null && data.Count > 0)
			{
				string path = string.Empty;
				string bundle = string.Empty;
				if(data[0].ContainsKey(ComboCutSceneKey))
				{
					path = (string)data[0][ComboCutSceneKey];
				}
				if(data[0].ContainsKey(ComboCutSceneBundleKey))
				{
					bundle = (string)data[0][ComboCutSceneBundleKey];
				}
				
				// The cutscene object is created in _postComboCutsceneLoad once loading calls
				// back.
				ResourceManager.Load(path, bundle, false, _postComboCutsceneLoad, null, false);
			}
			
			// Opponent spawns stop here, after the cutscene request, and report success.
			if(playCutsceneOnly)
				return true;
			
			// Combos with no ComboInfo entry, such as those missing from GameDataRepo, raise no
			// per-hero events.
			if(_comboInfoDict.ContainsKey(comboId))
			for(int i=0;i<_comboInfoDict[comboId].HeroIds.Count;i++)
			{
				if(HeroSpawnedEvent != null)
				{
					HeroSpawnedEvent(_comboInfoDict[comboId].HeroIds[i], spawnedByPlayer);
				}
			}
			// The combo event fires even when the combo has no ComboInfo entry.
			if(ComboSpawnedEvent != null)
			{
				ComboSpawnedEvent(comboId, spawnedByPlayer);
			}
			
			return true;
		}
		
		return false;
	}
	
	private void _postComboCutsceneLoad(List<AssetBundleItemInfo> data, object userData)
	{
		// Only the first loaded asset is instantiated; a null or empty result does nothing.
		if(data != null && data.Count > 0)
		{
			if(data[0].Obj != null)
			{
				Instantiate(data[0].Obj);
			}
		}
	}

	private void _onGameStart(object parm)
	{
		// Enables the Escape-to-pause check and the cooldown scan in Update.
		_gameStarted = true;
		UIRaiseEvent.RaiseEventByID(GameStartEventID, null);
	}
	
	private void _onGameEnd(object parm)
	{
		// State is cleared before the pre-end event is raised, so listeners see no selection and a
		// not-ready player.
		_gameStarted = false;
		_localPlayerReady = false;

		_reset();
		UIRaiseEvent.RaiseEventByID(GamePreEndEventID, null);
	}
	
	private void _onGamePause(object parm)
	{
		// The parameter goes through Convert.ToBoolean, so a bool or any other convertible value
		// works.
		var isPaused = System.Convert.ToBoolean(parm);
		if(isPaused)
		{
			_pauseTime = Time.time;
			// Boss games refresh both health bars from current values when pausing.
			if (GameManager.GameType == GAMETYPE.BOSS)
			{
				UpdateHealthUI(P1Health, P1HealthValue, ClientBattleManager.Instance.CurrentPlayerHealth, ClientBattleManager.Instance.PlayerMaxHealth, 0, PlayerHealthChangeEventID);
				UpdateHealthUI(P2Health, P2HealthValue, ClientBattleManager.Instance.CurrentOpponentHealth, ClientBattleManager.Instance.OpponentMaxHealth, 1, OpponentHealthChangeEventID);
			}
		}
		else
		{
			// Shifts the bot timer by the paused span, e.g. paused at 10 s and resumed at 14 s
			// adds 4 s.
			_lastBotSpawn += Time.time - _pauseTime;
		}
	}
	
	private void _reset()
	{
		SetSelectedHeroId(0);
		// Leaves _selectedCombo true with id 0, so the lane call that follows cannot spawn
		// anything.
		SetSelectedComboId(0);
		// Stores lane 0 only if the local player is still ready; it returns before any spawn.
		SetSelectedLaneIndex(0, Vector3.zero);
		
		_localPlayerReady = false;
		// Kills the fade tweens, which are built only in Awake.
		if(_p1HealthFadeSeq != null)
		{
			_p1HealthFadeSeq.Kill ();
		}
		if(_p2HealthFadeSeq != null)
		{
			_p2HealthFadeSeq.Kill ();
		}
		if(_p1ManaFadeSeq != null)
		{
			_p1ManaFadeSeq.Kill ();
		}
	}
	
	private void UpdateHealthUI(UISlider healthSlider, UILabel healthLabel, int currentHealth, int maxHealth, int playerIndex, int healthChangeEventId)
	{
		if(healthSlider != null)
		{
			// Division is done in float, e.g. 450 of 1000 gives 0.45; a max of 0 yields Infinity
			// or NaN rather than an exception.
			float sliderValue = (float)currentHealth / maxHealth;
			bool changeCheck = !(healthSlider.value == sliderValue);
			if(changeCheck) {
				// The fade receives the old value before the slider moves.
				_fadePlayerHealth(playerIndex, healthSlider.value);
				healthLabel.text = currentHealth.ToString();
				healthSlider.value = sliderValue;
				UIRaiseEvent.RaiseEventByID(healthChangeEventId, null);
			}
			// Checked on every call, even without a change, and latched so the tutorial event
			// fires once per Init; e.g. 0.45 passes the default 0.5 threshold.
			if(UISetFlag.CheckFlag(TutorialModeFlagID) && !_satisfiedSwitchSideCondition && healthSlider.value <= TutorialHealthThreshold )
			{
				_satisfiedSwitchSideCondition = true;
				UIRaiseEvent.RaiseEventByID(TutorialSwitchSideConditionEventID, null);
			}
		}
	}
	
	#endregion
	
	#region delegates and events
	public delegate void InGameEventHandler(Vector3 worldPos);
	/// <summary>
	/// value carries a hero or combo id.
	/// </summary>
	public delegate void InGameHeroEventHandler(int value, bool spawnedByPlayer);
	public delegate void InGameTimerEventHandler(int id, float value);
	public delegate void InGameValueEventHandler(int value);
	#endregion
}
