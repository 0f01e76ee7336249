/*
 * Connects a battle-logic match object to Unity scene objects. Init picks a map record and loads
 * the map asset asynchronously. _onMapLoaded then builds a local, remote, replay or spectator
 * match, adds players and AI for local play, subscribes the handlers and calls Ready. The match
 * raises events that the handlers turn into heroes, projectiles and traps, instantiated from
 * cached or freshly loaded prefabs, tracked in three active lists and re-raised as static events.
 * Update drives the simulation and, about once per second, mana regen and a periodic update;
 * _cleanUp unsubscribes and tears everything down at battle end or reset.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using PrileTia.Endgods.BattleLogic;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Net;
using PrileTia.Endgods;
using UserType = PrileTia.Endgods.UserType;
using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.Domain.Battle;
using PrileTia.Endgods.Domain.HeroInfo;
using Newtonsoft.Json;

using Assets.Scripts.ClientBattleTest;
/// <summary>
/// Scene singleton: Awake destroys the GameObject of any earlier instance and takes its place, so
/// static listeners always talk to the latest manager.
/// </summary>
public class ClientBattleManager : MonoBehaviour
{
	/// <summary>
	/// Default mana regen passed to AddPlayer for both sides in local play; a "manaregen" field in
	/// the first map record replaces it for both players.
	/// </summary>
	public int PlayerManaRegenRate = 2;
	/// <summary>
	/// Init sets both sides to 1000 health and 100 mana; only the opponent values are later
	/// overridden, by the map record or the selected boss data.
	/// </summary>
	public int PlayerMaxHealth { get; set; }
	public int PlayerMaxMana { get; set; }
	public int OpponentMaxHealth { get; set; }
	public int OpponentMaxMana { get; set; }
	
	/// <summary>
	/// Static views onto the shared GameDataRepo tables; lookups below use the indexer, so an id
	/// that is not present throws KeyNotFoundException.
	/// </summary>
	public static Dictionary<int, HeroStats> HeroesDict
	{
		get
		{
			return GameDataRepo.Repo_HeroStats;
		}
	}
	
	public static Dictionary<int, ComboInfo> ComboDict
	{
		get
		{
			return GameDataRepo.Repo_ComboInfo;
		}
	}
	
	public static Dictionary<int, ProjectileStats> ProjectilesDict
	{
		get
		{
			return GameDataRepo.Repo_ProjectileStats;
		}
	}
	
	public static Dictionary<int, TrapInfo> TrapsDict
	{
		get
		{
			return GameDataRepo.Repo_TrapInfo;
		}
	}
	
	public static ClientBattleManager Instance { get; private set; } 

	public List<ClientHero> ActiveHeroes { get { return _activeHeroes; } }

	/// <summary>
	/// Scene objects currently alive, matched to match events by unique id. An object joins its
	/// list only after its prefab is instantiated, so a lookup can miss an object whose prefab is
	/// still loading.
	/// </summary>
	List<ClientHero> _activeHeroes = new List<ClientHero>();
	List<ClientProjectile> _activeProjectiles = new List<ClientProjectile>();
	List<ClientTrap> _activeTraps = new List<ClientTrap>();
	
	IMatch _match;
	
	/// <summary>
	/// Seconds accumulated while not paused; Update resets it once it reaches 1 and triggers regen
	/// and a periodic update.
	/// </summary>
	float _timeSinceLastUpdate;
	/// <summary>
	/// Prefix joined with the stripped "path" value of the first map record in Init.
	/// </summary>
	public string MapDir = "Bundle/Src/Map/";
	
	/// <summary>
	/// These mirror the last BattleMatchUpdate values; OnBattleMatchUpdateReceived compares new
	/// values against them to detect health or mana drops.
	/// </summary>
	public int CurrentPlayerHealth { get { return _curHealth; } }
	public int CurrentOpponentHealth { get { return _opponentHealth; } }
	public int CurrentPlayerMana { get { return _curMana; } }
	public int CurrentOpponentMana { get { return _opponentMana; } }
	
	public PathInfo[] Paths
	{
		get;
		private set;
	}
	
	/// <summary>
	/// Filled on the first GetThornesMarker call by searching the scene.
	/// </summary>
	public ThroneMarker[] _thrones
	{
		get;
		private set;
	}
	
	int _mapId = 0;

	int _curHealth, _curMana;
	int _opponentHealth, _opponentMana;
	
	Replay _replay;
	
	/// <summary>
	/// Recording needs both the static IsRecordingReplay and the instance EnableRecording flag set;
	/// each recording step checks the pair.
	/// </summary>
	public static bool IsRecordingReplay;
	public bool EnableRecording = false;
	
	/// <summary>
	/// These static flags are set before Init and choose the match kind in _onMapLoaded: spectating
	/// is checked first, then replaying, then single player, else online.
	/// </summary>
	public static bool IsReplayingMatch;
	public static Replay ReplayData;
	/// <summary>
	/// Folder under Unity's persistent data path; LeaveGameServer creates it when missing before
	/// writing a replay.
	/// </summary>
	public static string ReplayFolder = Application.persistentDataPath + Path.DirectorySeparatorChar + "Replay" ;
	public static string ReplayFileName;
	
	public static bool IsSpectatingMatch;

	/// <summary>
	/// Spawn events whose hero id is listed here are dropped entirely: no instance and no re-raised
	/// event.
	/// </summary>
	public int[] IgnoreSpawnHeroId;

	/// <summary>
	/// Removal events that arrived before their object was instantiated. InstantiateHero looks for
	/// a matching hero entry here right after spawning and applies it then.
	/// </summary>
	List<BattleObjectRemovedEventArgs> _pendingRemove = new List<BattleObjectRemovedEventArgs>();
	
	/// <summary>
	/// Inactive hit-effect instances per effect name. RetrieveHitFxObj pops the last entry, and
	/// each newly made instance gets its list through OnHitFx.Pool.
	/// </summary>
	Dictionary<string, List<GameObject>> _hitFxPool = new Dictionary<string, List<GameObject>>();
	
	/// <summary>
	/// Loaded prefabs: heroes, projectiles and traps keyed by bundle name plus prefab name, hit
	/// effects keyed by effect name alone.
	/// </summary>
	Dictionary<string,GameObject> _prefabCache = new Dictionary<string, GameObject>();
	
	/// <summary>
	/// Gates Update; OnBattleReady sets it, Quit and _cleanUp clear it.
	/// </summary>
	bool _isBattleReady = false;
	bool _isPaused = false;
	
	public static int RemotePlayerIndex { get; set; }
	public static bool IsSinglePlayer { get; set; }

	/// <summary>
	/// 0 in single player, the first recorded player's index in replays and RemotePlayerIndex
	/// online; spectating leaves it at whatever it already held.
	/// </summary>
	int _myIndex;
	public int MyIndex { get { return _myIndex; } }

	public bool IsPaused { get { return _isPaused; } }

	int _chosenHeroId;
	
	/// <summary>
	/// Static events re-raised by the handlers below with this manager as sender, after the local
	/// scene work is done or started.
	/// </summary>
	public static event EventHandler<BattleHeroSpawnSucceedEventArgs>	BattleHeroSpawnSucceed;
	public static event EventHandler<BattleHeroSpawnFailedEventArgs> BattleHeroSpawnFailed;
	public static event EventHandler<BattleHeroUpdateEventArgs> 		BattleHeroUpdated;
	public static event EventHandler<BattleReadyEventArgs> 				BattleReady;
	public static event EventHandler<BattleStartedEventArgs> 			BattleStarted;
	public static event EventHandler<BattlePausedEventArgs> 			BattlePaused;
	public static event EventHandler<BattleEndedEventArgs> 				BattleEnded;
	public static event EventHandler<BattleMatchUpdateEventArgs> 		BattleUpdated;
	public static event EventHandler<BattleObjectRemovedEventArgs>		BattleObjectRemoved;

	public static event EventHandler<BattleProjectileSpawnedEventArgs> 	BattleProjectileSpawned;
	public static event EventHandler<BattleProjectileUpdateEventArgs>	BattleProjectileUpdated;
	public static event EventHandler<BattleProjectileHitEventArgs> 		BattleProjectileHit;
	
	public static event EventHandler<BattleEffectAppliedEventArgs> 		BattleEffectApplied;
	public static event EventHandler<BattleEffectRemovedEventArgs> 		BattleEffectRemoved;
	
	public static event EventHandler<BattleHeroStateChangeEventArgs> 	BattleHeroStateChanged;
	
	public static event EventHandler<BattleTrapSpawnedEventArgs> 		BattleTrapSpawned;
	public static event EventHandler<BattleTrapUpdateEventArgs> 		BattleTrapUpdated;
	
	public static event EventHandler<BattleArtifactHitEventArgs> 		BattleArtifactHit;
	public static event EventHandler<BattleHeroHitEventArgs>			BattleHeroHit;
	
	public static event EventHandler<BattleHeroPlayerIndexChangedArgs> BattleHeroPlayerIndexChanged;

	void Awake()
	{
		if (Instance != null) Destroy(Instance.gameObject);
		
		Instance = this;
	}
	
	/// <summary>
	/// Used only in replays: when the number of finished hero and combo precache loads equals the
	/// expected count, player 1 is marked ready.
	/// </summary>
	int _precacheCount = 0;
	int _precacheDoneCount = 0;
	
	/// <summary>
	/// Resets both sides to full default health and mana and records whether the match is local.
	/// Local LOCAL games read the level repo, other local games the boss repo, online games the PvP
	/// room repo. The map asset loads asynchronously and the map records travel to _onMapLoaded as
	/// its state object.
	/// </summary>
	public void Init(int mapId, bool isLocal)
	{
		Debug.Log("Init mapid: " + mapId);
		
		_mapId = mapId;
		
		_opponentHealth = _curHealth = PlayerMaxHealth = OpponentMaxHealth = 1000;
		_opponentMana = _curMana = PlayerMaxMana = OpponentMaxMana = 100;
		IsSinglePlayer = isLocal;
		
		string path = string.Empty;
		int id = isLocal ? (GameManager.GameType == GAMETYPE.LOCAL ? RepoManager.Instance.LevelRepoID : RepoManager.Instance.BossRepoID) : RepoManager.Instance.PVPRoomRepoID;
		
		List<DATASET> mapData = RepoManager.GetRepoData(id, mapId);
		// With no record or no "path" field the path stays empty and only MapDir is passed to the
		// loader.
		if (mapData.Count > 0 && mapData[0].ContainsKey("path"))
			path = Helper.StripPath(mapData[0]["path"] as string);
		
		Debug.Log("Loading map " + path);
		
		ResourceManager.Load(MapDir + path, "Map",false, _onMapLoaded, mapData, false);
	}
	
	/// <summary>
	/// Deserializes the first loaded TextAsset as MapInfo JSON, builds and configures the match,
	/// then calls Ready. When nothing loads, it falls through to the failure path at the end.
	/// </summary>
	void _onMapLoaded(List<AssetBundleItemInfo> arg1, object arg2)
	{
		if (arg1 != null && arg1.Count > 0)
		{
			if (arg1[0].Obj != null)
			{
				List<DATASET> mapDataList = arg2 as List<DATASET>;
				TextAsset txt = arg1[0].Obj as TextAsset;
				MapInfo map = JsonConvert.DeserializeObject<MapInfo>(txt.text);
				
				if (IsSpectatingMatch)
				{
					Debug.Log("Creating a Spectator match");
					_match = new SpectatorMatch(GameClientMgr.serverMgr);
				}
				else if (IsReplayingMatch)
				{
					Debug.Log("REPLAYING MATCH ");
					
					_match = new ReplayMatch(ReplayData);
					// A replay is viewed from the perspective of its first recorded player.
					_myIndex = ReplayData.ReplayPlayers[0].PlayerIndex;
				}
				else if (IsSinglePlayer)
				{
					Debug.Log("Local game, index: " + _myIndex);

					_myIndex = 0;
					_match = new Match( HeroesDict, ComboDict, ProjectilesDict, TrapsDict);
				}
				else
				{
					Debug.Log("Online game, index: " + RemotePlayerIndex);

					_myIndex = RemotePlayerIndex;
					_match = new RemoteMatch(GameClientMgr.serverMgr);
				}

				// The map id is stamped before Init so that the match receives it along with the
				// map.
				map.Id = _mapId;
				_match.Init(IsSinglePlayer, map);

				// Only a locally simulated, non-replay match gets its players and AI configured
				// here; the other match kinds get no AddPlayer calls from this method.
				if ( IsSinglePlayer && !IsReplayingMatch )
				{
					int aiType = 0;
					int mana = PlayerManaRegenRate;
					
					// Optional fields of the first map record: "ai" picks the AI type, "manaregen"
					// sets regen for both players, and "health" and "mana" set only the opponent's
					// maximums.
					if ( mapDataList.Count > 0 )
					{
						if ( mapDataList[0].ContainsKey("ai") )
						{
							aiType = Convert.ToInt32(mapDataList[0]["ai"]);
						}

						if ( mapDataList[0].ContainsKey("manaregen") )
						{
							mana = Convert.ToInt32(mapDataList[0]["manaregen"]);
						}

						if ( mapDataList[0].ContainsKey("health") )
						{
							OpponentMaxHealth = Convert.ToInt32(mapDataList[0]["health"]);
						}

						if ( mapDataList[0].ContainsKey("mana") )
						{
							OpponentMaxMana = Convert.ToInt32(mapDataList[0]["mana"]);
						}
					}

					// _myDeck must have been set through SetPveDeck before the map finishes
					// loading; every deck id must exist in the repo tables.
					List<HeroStats> myHeroes = _myDeck.SelectedHeroes.ConvertAll(h=>GameDataRepo.Repo_HeroStats[h]);
					List<ComboInfo> myCombos = _myDeck.SelectedCombos.ConvertAll(h=>GameDataRepo.Repo_ComboInfo[h]);

					_match.AddPlayer(0, PlayerMaxHealth, PlayerMaxMana, myHeroes, myCombos, 0, mana);
					Deck opponentDeck = GameManager.GetOpponentDeck();
					List<HeroStats> oppHeroes = opponentDeck.SelectedHeroes.ConvertAll(h=>GameDataRepo.Repo_HeroStats[h]);
					List<ComboInfo> oppCombos = opponentDeck.SelectedCombos.ConvertAll(h=>GameDataRepo.Repo_ComboInfo[h]);
					
					// The player is index 0 and the opponent index 1, each with the same regen
					// rate; the returned id is used to fetch the opponent for boss overrides.
					int oppId = _match.AddPlayer(1, OpponentMaxHealth, OpponentMaxMana, oppHeroes, oppCombos, 0, mana);
					
					// Boss fields are unboxed with a direct (int) cast, so they must be stored as
					// boxed ints. "curHealth" lets the boss start already damaged, and
					// "matchDuration" sets the local match's time limit; the cast to Match holds
					// because this branch only runs for a locally simulated match.
					if (GameManager.GameType == GAMETYPE.BOSS)
					{
						Player opp = _match.GetPlayer(oppId);
						
						DATASET bossData = GameManager.GetSelectedBoss();
						if ( bossData != null )
						{
							if (bossData.ContainsKey("health"))
							{
								opp.InitialHealth = (int)bossData["health"];	
								OpponentMaxHealth = opp.InitialHealth;
							}

							if (bossData.ContainsKey("curHealth"))							
							{
								opp.CurrentHealth = (int)bossData["curHealth"];
								_opponentHealth = opp.CurrentHealth;
							}

							if ( bossData.ContainsKey("matchDuration") ) 
							{
								int matchDuration = (int)bossData["matchDuration"];
								Match match = (Match)_match;
								match.TimeLimit = matchDuration;
							}

						}
					}
					
					AIManager.Instance.Init(aiType, (Match)_match, mapDataList[0]);
				}

				// The replay captures the match at this point; players are added later in
				// OnBattleReady, once the match reports ready.
				if (EnableRecording && IsRecordingReplay)
				{
					_replay = new Replay();
					_replay.Init(_match);
					
					_replay.MapId = _mapId;
					_replay.MyIndex = _myIndex;
				}
				
				Paths = map.Paths;
				
				// Subscribing before Ready ensures that events raised while the match becomes
				// ready reach the handlers.
				_subscribeToMatch(_match, true);
				
				_statisticsTracker = new MatchStatisticsTracker(_match);
				
				Ready();
				return;
			}
		}
		
		// On a failed map load a match is still created and subscribed, so Quit, which reads
		// _match.Status, has a target and any resulting events reach the handlers.
		Debug.Log("Fail to load map data");
		
		if (IsSinglePlayer)
			_match = new Match(HeroesDict, ComboDict, ProjectilesDict, TrapsDict);
		else
			_match = new RemoteMatch(GameClientMgr.serverMgr);
		
		_subscribeToMatch(_match, true);
		
		Quit();
	}
	
	public IMatch CurMatch { get { return _match; } }
	/// <summary>
	/// Adds or removes the same set of handlers. It is a no-op for null. _onMapLoaded and Reset
	/// subscribe, and _cleanUp unsubscribes; Reset calls _cleanUp first, so its resubscribe does
	/// not attach each handler twice.
	/// </summary>
	void _subscribeToMatch(IMatch match, bool subscribe)
	{
		if (match == null)
			return;

		if (subscribe)
		{
			match.BattleTrapSpawned 		+= OnBattleTrapSpawned;			// intantiate battle object on the map
			match.BattleHeroSpawnSucceed 	+= OnBattleHeroSpawned;			// instantiate hero on the map
			match.BattleHeroSpawnFailed 	+= OnBattleHeroSpawnFailed;
			match.BattleHeroUpdated 		+= OnHeroUpdated;				// update existing hero
			match.BattleProjectileSpawned 	+= OnBattleProjectileSpawned;	// instantiate projectiles on the map
			match.BattleProjectileUpdated 	+= OnBattleProjectileUpdateReceived; //update existing projectiles
			match.BattleProjectileHit 		+= OnBattleProjectileHit;		// projectile triggered on hit visual effects
			match.BattleObjectRemoved 		+= OnBattleObjectRemoved;		// remove battle object from the server battle list
			match.BattleEnded 				+= OnBattleEnd;					// leave battle and reset battle but dont destray	
			match.BattlePaused 				+= OnBattlePaused;				// pause local simulation
			match.BattleReady 				+= OnBattleReady;				// match is instantiated and local battle can begin
			match.BattleUpdated				+= OnBattleMatchUpdateReceived;	// set player gem and health
			match.BattleEffectApplied 		+= OnBattleEffectApplied;		// triggers buffs, debuffs on heroes
			match.BattleEffectRemoved 		+= OnBattleEffectRemoved;		// destroy/deactivates buff , debuff objects on heroes
			match.BattleHeroStateChanged 	+= OnBattleHeroStateChanged;	// set hero state
			match.BattleStarted				+= OnBattleStarted;				// battle sim start
			match.BattleTrapUpdated			+= OnBattleTrapUpdated;			// update traps
			match.BattleArtifactHit 		+= OnBattleArtifactHit;			// hits stage objs
			match.BattleHeroHit				+= OnBattleHeroHit;				// battle overlay to display damage recieved or heal recieved
			match.BattleHeroPlayerIndexChanged 	+= OnBattleHeroPlayerIndexChanged;
		}
		else
		{
			match.BattleTrapSpawned 		-= OnBattleTrapSpawned;
			match.BattleHeroSpawnSucceed 	-= OnBattleHeroSpawned;
			match.BattleHeroSpawnFailed 	-= OnBattleHeroSpawnFailed;
			match.BattleHeroUpdated 		-= OnHeroUpdated;
			match.BattleProjectileSpawned 	-= OnBattleProjectileSpawned;
			match.BattleProjectileUpdated 	-= OnBattleProjectileUpdateReceived;
			match.BattleProjectileHit 		-= OnBattleProjectileHit;
			match.BattleObjectRemoved 		-= OnBattleObjectRemoved;
			match.BattleEnded 				-= OnBattleEnd;
			match.BattlePaused 				-= OnBattlePaused;
			match.BattleReady 				-= OnBattleReady;
			match.BattleUpdated				-= OnBattleMatchUpdateReceived;
			match.BattleEffectApplied 		-= OnBattleEffectApplied;
			match.BattleEffectRemoved 		-= OnBattleEffectRemoved;
			match.BattleHeroStateChanged 	-= OnBattleHeroStateChanged;
			match.BattleStarted				-= OnBattleStarted;
			match.BattleTrapUpdated			-= OnBattleTrapUpdated;
			match.BattleArtifactHit 		-= OnBattleArtifactHit;
			match.BattleHeroHit				-= OnBattleHeroHit;
			match.BattleHeroPlayerIndexChanged 	-= OnBattleHeroPlayerIndexChanged;
		}
	}
	
	private void OnBattleHeroPlayerIndexChanged(object sender, BattleHeroPlayerIndexChangedArgs args)
	{
		ClientHero hero = ActiveHeroes.Find(h=>h.UniqueID == args.UniqueId);
		if (hero != null)
		{
			hero.PlayerIndexChanged(args);
		}
	}
	
	/// <summary>
	/// Finds the hit hero, lets it react, and shows floating text: positive Damage is green,
	/// negative is white, zero shows no number. An "Immunity" label is added when flagged.
	/// </summary>
	private void OnBattleHeroHit(object sender, BattleHeroHitEventArgs args)
	{
		Vector3 hitPosition = Vector3.zero;
		bool foundHero = false;
		
		ClientHero target = null;
		for (int i = 0; i < _activeHeroes.Count; i++)
		{
			if (_activeHeroes[i].UniqueID == args.UniqueId)
			{
				target = _activeHeroes[i];
				
				_activeHeroes[i].OnHit(args);
				hitPosition = _activeHeroes[i].gameObject.transform.position;

				if (args.Damage != 0)
				{
					var color = Color.white;
					if (args.Damage > 0)
						color = Color.green;
					
					FloatingText.SetText(args.Damage, hitPosition, color, 1f);
				}
				
				if (args.IsImmunity)
				{
					Color immunityColor = Color.green;
					FloatingText.SetText("Immunity", hitPosition, immunityColor, 1f);
				}
				
				foundHero = true;
			
				break;
			}
		}
		
		// The attacker's hit effect comes from its skill at AttackIndex and sits at the target's
		// position, lifted by HeroHeight when the effect asks for it. RetrieveHitFxObj can return
		// null while the effect prefab is still loading.
		if (args.AttackerHeroId != 0 && foundHero)
		{
			var hitfx = GameDataRepo.Repo_HeroStats[args.AttackerHeroId].Skills[args.AttackIndex].OnHitFx;
			GameObject hitfxObj = RetrieveHitFxObj(hitfx);
			
			if (hitfxObj != null)
			{
				bool useHeroHeight = hitfxObj.GetComponent<OnHitFx>().UseHeroHeight;
				if (useHeroHeight)
				{
					Vector3 pos = hitPosition;
					pos.y += target.HeroHeight;
					hitfxObj.transform.position = pos;
				}
				else
				{
					hitfxObj.transform.position  = hitPosition;
				}
			}
		}
		
		if (BattleHeroHit != null)
			BattleHeroHit (this, args);
	}
	
	/// <summary>
	/// Forwards the update to the matching trap, if one is alive, and always re-raises it.
	/// </summary>
	private void OnBattleTrapUpdated (object sender, BattleTrapUpdateEventArgs args)
	{
		for (int i = 0; i < _activeTraps.Count; i++)
		{
			if (_activeTraps[i].UniqueId == args.UniqueId)
			{
				_activeTraps[i].ServerUpdate(args);	
				break;
			}
		}
		
		if (BattleTrapUpdated != null) 
			BattleTrapUpdated (this, args);
	}
	
	private void OnBattleStarted (object sender, BattleStartedEventArgs args)
	{
		Debug.Log("Battle start");
		if (BattleStarted != null) 
			BattleStarted (this, args);
	}
	
	private void OnBattleHeroStateChanged(object sender, BattleHeroStateChangeEventArgs args)
	{
		ClientHero hero = _activeHeroes.Find(h=>h.UniqueID == args.UniqueId);
		if (hero != null)
		{
			hero.ChangeState(args);
		}
		
		if (BattleHeroStateChanged != null)
			BattleHeroStateChanged(this, args);
	}
	
	/// <summary>
	/// Unlike most handlers, this one re-raises only when the target hero is alive.
	/// </summary>
	private void OnBattleEffectRemoved (object sender, BattleEffectRemovedEventArgs args)
	{
		ClientHero target = _activeHeroes.Find(h=>h.UniqueID == args.TargetId);
		if (target != null)
		{
			target.RemoveSkillEffect(args);

			if (BattleEffectRemoved != null)
				BattleEffectRemoved(this, args);
		}
	}
	
	/// <summary>
	/// Applies the effect to the target, then attaches the originating skill effect's on-hit prefab
	/// as a child of the target. If the attack or effect index is out of range, it returns before
	/// attaching and before re-raising.
	/// </summary>
	private void OnBattleEffectApplied (object sender, BattleEffectAppliedEventArgs args)
	{
		ClientHero target = _activeHeroes.Find(h=>h.UniqueID == args.TargetId);
		if (target != null)
		{
			target.ApplySkillEffect(args);

			HeroStats h = HeroesDict[args.OriginHeroId];

			if ( args.OriginAttackIndex >= h.Skills.Count ||
				args.OriginEffectIndex >= h.Skills[args.OriginAttackIndex].Effects.Count )
				return;

			SkillEffectStats ss = h.Skills[args.OriginAttackIndex].Effects[args.OriginEffectIndex];

			if ( !String.IsNullOrEmpty(ss.OnHitPrefab) )
			{
				string hitfx = ss.OnHitPrefab;
				GameObject hitfxObj = RetrieveHitFxObj(hitfx);
				
				if (hitfxObj != null)
				{
					bool useHeroHeight = hitfxObj.GetComponent<OnHitFx>().UseHeroHeight;
					bool lookAtTarget = hitfxObj.GetComponent<OnHitFx>().LookAtTarget;
					if (lookAtTarget)
					{
						hitfxObj.transform.rotation = target.CachedTransform.rotation;
					}
					
					// Parenting makes the effect follow the hero. It is registered under the
					// effect type so the hero can manage it when the effect is removed.
					hitfxObj.transform.parent = target.CachedTransform;
					if (useHeroHeight)
					{
						hitfxObj.transform.localPosition = new Vector3(0, target.HeroHeight, 0);
					}
					else
					{
						hitfxObj.transform.localPosition = Vector3.zero;
					}
					
					target.RegisterSkillEffectFxObj(ss.Type, hitfxObj);
				}
			}
			
			if (BattleEffectApplied != null)
				BattleEffectApplied(this, args);
		}
	}
	
	/// <summary>
	/// Updates are forwarded to the matching hero only; they are not re-raised.
	/// </summary>
	private void OnHeroUpdated(object sender, BattleHeroUpdateEventArgs args)
	{
		for (int i = 0; i < _activeHeroes.Count; i++)
		{
			if ( _activeHeroes[i].UniqueID == args.UniqueId )
			{
				_activeHeroes[i].ServerUpdate(args);
				break;
			}
		}
	}
		
	/// <summary>
	/// Marks the battle ready so Update starts simulating. When recording, it stores both match
	/// players and builds replay metadata for each side before notifying the UI and static
	/// listeners.
	/// </summary>
	void OnBattleReady(object sender, BattleReadyEventArgs arg)
	{
		Debug.Log("OnBattleReady");
		
		_isBattleReady = true;
		
		if ( EnableRecording && IsRecordingReplay )
		{
			_replay.AddPlayer(_match.GetPlayer(0));
			_replay.AddPlayer(_match.GetPlayer(1));

			string playerSprite = String.Empty;
			// The player's avatar sprite comes from the portrait repo record for the profile's
			// portrait id; without that record it stays empty.
			List<DATASET> pd = DataRepo.Get(RepoManager.Instance.PortraitRepoID , GameClientMgr.GetMyProfileInfo().Portrait);
			if ( pd.Count > 0  && pd[0].ContainsKey("sprite"))
			{
				playerSprite = pd[0]["sprite"] as string;
			}

			ProfileInfo info = PrileTia.Endgods.Net.ServerManager.Instance.ProfileInfo;
			var player1 = new Replay.ReplayPlayer
			{
				Deck = GameManager.GetSelectedDeck(),
				NickName = info.Nickname,
				AvatarId = info.AvatarId,
				BattleTag = info.BattleTag,
				UID = info.UId,
				PlayerIndex = MyIndex,
				AvatarSprite = playerSprite
			};

			DATASET opponent = GameManager.GetOpponentInfo();
			
			// The opponent always takes the other index: 1 - MyIndex, so MyIndex 1 gives the
			// opponent index 0.
			var player2 = new Replay.ReplayPlayer
			{
				Deck = GameManager.GetOpponentDeck(),
				PlayerIndex = 1 - MyIndex
			};
			
			if ( opponent.ContainsKey("nickname") )
			{
				player2.NickName = opponent["nickname"] as String;
			}

			if ( opponent.ContainsKey("battletag") )
			{
				player2.BattleTag = opponent["battletag"] as String;
			}

			if ( opponent.ContainsKey("sprite") )
			{
				player2.AvatarSprite = opponent["sprite"] as String;
			}
			
			if ( opponent.ContainsKey("avatarid") )
			{
				player2.AvatarId = Convert.ToInt32(GameManager.GetOpponentInfo()["avatarid"]);
			}

			if ( opponent.ContainsKey("UID") )
			{
				player2.UID = GameManager.GetOpponentUId();
			}

			// For local opponents, their "path" and "bundle" fields are kept in Extra so a replay
			// can rebuild the opponent's look.
			if (IsSinglePlayer)
			{
				player2.Extra = new Dictionary<string, object>();

				if ( opponent.ContainsKey("path") )
				{
					((Dictionary<string, object>)player2.Extra)["path"] = opponent["path"];
				}
				
				if ( opponent.ContainsKey("bundle") )
				{
					((Dictionary<string, object>)player2.Extra)["bundle"] = opponent["bundle"];
				}
			}

			// Replay players are added in player-index order, so list position matches
			// PlayerIndex. With MyIndex 1, the opponent goes first.
			if (MyIndex == 0)
			{
				_replay.AddReplayPlayer(player1);
				_replay.AddReplayPlayer(player2);
			}
			else
			{
				_replay.AddReplayPlayer(player2);
				_replay.AddReplayPlayer(player1);
			}
		}
		
		UIRaiseEvent.RaiseEventByID(InGameManager.Instance.BattleReadyEventID,null);
		
		if (BattleReady != null) 
			BattleReady(this, arg);
	}
	
	/// <summary>
	/// On a cache hit the projectile is instantiated at once; on a miss, PostProjectilePrefabLoad
	/// instantiates it later. The event is re-raised immediately either way, so listeners can run
	/// before the object exists.
	/// </summary>
	void OnBattleProjectileSpawned(object sender, BattleProjectileSpawnedEventArgs e)
	{
		ProjectileStats ps = ProjectilesDict[e.ProjectileTypeId];
		
		string key = ps.Bundle + ps.Prefab;
		if (_prefabCache.ContainsKey(key))
		{
			InstantiateProjectile(_prefabCache[key], e);
		}
		else
		{
			ResourceManager.Load(ps.Prefab, ps.Bundle, false, PostProjectilePrefabLoad, e, true);
		}
		
		if (BattleProjectileSpawned != null) 
			BattleProjectileSpawned(this, e);
	}

	/// <summary>
	/// Three cases. A non-empty pool pops its last instance. An empty pool instantiates a new
	/// instance from the cached prefab. With no pool yet, it starts loading the prefab from the
	/// "FX" bundle, or creates the pool when the prefab is already cached, then recurses only if a
	/// pool now exists. If the load completes later, this first request returns null and shows
	/// nothing.
	/// </summary>
	GameObject RetrieveHitFxObj(string hitfxName)
	{
		if (!String.IsNullOrEmpty(hitfxName))
		{
			GameObject fx = null;
			if (_hitFxPool.ContainsKey(hitfxName))
			{
				List<GameObject> pool = _hitFxPool[hitfxName];
				if (pool.Count > 0)
				{
					fx = pool[pool.Count - 1];
					pool.RemoveAt(pool.Count - 1);
				}
				else
				{
					// A pool is only created after its prefab is cached, by the load callback or
					// the cached branch below, so this lookup finds the prefab.
					var hitfxPrefabObj = _prefabCache[hitfxName];
					fx = Instantiate(hitfxPrefabObj) as GameObject;
					
					var hitfxScriptObj = fx.GetComponent<OnHitFx>();
					hitfxScriptObj.Pool = pool;
				}
			}
			else
			{
				if (!_prefabCache.ContainsKey(hitfxName))
				{
					ResourceManager.Load(hitfxName, "FX", false, 
						(List<AssetBundleItemInfo> arg1, object o) =>
						{
							if (arg1 != null && arg1.Count > 0)
							{
								if (arg1[0].Obj != null)
								{
									_prefabCache[hitfxName] = arg1[0].Obj as GameObject;
									CreateHitFxPool(hitfxName);
								}
								else
								{
									Debug.LogError("Failed to load hitfx " + arg1[0].BundleName + "/" + arg1[0].Name);
								}
							}
						},	
						null, true);
				}
				else
				{
					CreateHitFxPool(hitfxName);
				}
				
				if (_hitFxPool.ContainsKey(hitfxName))
				{
					return RetrieveHitFxObj(hitfxName);
				}
				
				return null;
			}
			
			fx.SetActive(true);

			return fx;
		}
		
		return null;
	}
	
	void CreateHitFxPool(string hitfxName)
	{
		List<GameObject> pool = new List<GameObject>();
		_hitFxPool[hitfxName] = pool;
	}
	
	/// <summary>
	/// The projectile's OnHit and the pooled hit effect at its position happen only when the
	/// projectile type has an OnHitFx and the projectile is alive. The event is re-raised
	/// regardless.
	/// </summary>
	void OnBattleProjectileHit(object sender, BattleProjectileHitEventArgs e)
	{
		ProjectileStats ps = GameDataRepo.Repo_ProjectileStats[e.TypeId];
		if (!String.IsNullOrEmpty(ps.OnHitFx))
		{
			ClientProjectile proj = _activeProjectiles.Find(p=>p.UniqueId == e.UniqueId);
			if (proj != null)
			{
				proj.OnHit(e);
				
				GameObject hitfxObj = RetrieveHitFxObj(ps.OnHitFx);
				if (hitfxObj != null)
				{
					hitfxObj.transform.position  = proj.CachedTransform.position;
				}
			}
		}
		
		if (BattleProjectileHit != null) 
			BattleProjectileHit(this, e);
	}

	void OnBattleArtifactHit(object sender, BattleArtifactHitEventArgs e)
	{
		if (BattleArtifactHit != null)
			BattleArtifactHit(this, e);
	}
	
	/// <summary>
	/// A live object is taken off its list before ServerRemove; an unknown id is parked in
	/// _pendingRemove. When InstantiateHero replays a parked hero entry, the hero now exists and is
	/// removed right away.
	/// </summary>
	void OnBattleObjectRemoved(object sender, BattleObjectRemovedEventArgs e)
	{
		switch(e.Type)
		{
		case BattleObjectType.Hero:
			ClientHero hero = _activeHeroes.Find(h => h.UniqueID == e.UniqueId);
			if (hero != null)
			{
				_activeHeroes.Remove(hero);
				hero.ServerRemove();
			}
			else
				_pendingRemove.Add(e);
			
			break;
		case BattleObjectType.Projectile:
			ClientProjectile projectile = _activeProjectiles.Find(p => p.UniqueId == e.UniqueId);
			if (projectile != null)
			{
				_activeProjectiles.Remove(projectile);
				projectile.ServerRemove();
			}
			else
				_pendingRemove.Add(e);
			
			break;
		case BattleObjectType.Trap:
			ClientTrap trap = _activeTraps.Find(p => p.UniqueId == e.UniqueId);
			if (trap != null)
			{
				_activeTraps.Remove(trap);
				trap.ServerRemove();
			}
			else
				_pendingRemove.Add(e);
			
			break;
		}
		
		if (BattleObjectRemoved != null) 
			BattleObjectRemoved(this, e);
	}
	
	/// <summary>
	/// Every projectile with the matching id is updated; the loop does not stop at the first match.
	/// </summary>
	void OnBattleProjectileUpdateReceived(object sender, BattleProjectileUpdateEventArgs e)
	{
		foreach(ClientProjectile p in _activeProjectiles)
		{
			if (p.UniqueId == e.UniqueId)
				p.ServerUpdate(e);
		}
	}
	
	/// <summary>
	/// Updates the side named by PlayerIndex and flags drops only on decreases. For example, my
	/// health 1000 followed by an update of 950 sets hpdropped. A rise raises no drop event, but
	/// the periodic UI event with the full player dataset is always sent.
	/// </summary>
	void OnBattleMatchUpdateReceived(object sender, BattleMatchUpdateEventArgs e)
	{
		DATASET d = new DATASET { { "playerindex", e.PlayerIndex },  {"hpdropped",false}, {"manadropped",false} };
		bool hpDropped = false;
		bool manaDropped = false;
		if ( e.PlayerIndex == _myIndex )
		{
			if (_curHealth > e.Health) hpDropped = true;
			if (_curMana > e.Mana) manaDropped = true;
			
			_curHealth = e.Health;
			_curMana = e.Mana;
		}
		else
		{
			if (_opponentHealth > e.Health) hpDropped = true;
			if (_opponentMana > e.Mana) manaDropped = true;
			
			_opponentHealth = e.Health;
			_opponentMana = e.Mana;
		}
		
		if ( manaDropped ||  hpDropped )
		{
			d["hpdropped"] = hpDropped;
			d["manadropped"] = manaDropped;
			UIRaiseEvent.RaiseEventByIDParm(InGameManager.Instance.PlayerHpManaDroppedEventID,d,(GameObject)null);
		}
		
		if (BattleUpdated != null) BattleUpdated(this, e);
		
		UIRaiseEventByUID.RaiseEventByUID(InGameManager.Instance.MatchPeriodicalUpdateEventID,e.PlayerIndex,GetPlayerDataset(e.PlayerIndex),null);
	}
	
	void OnBattlePaused(object sender, BattlePausedEventArgs e)
	{
		_isPaused = e.IsPaused;
		if (BattlePaused != null) 
			BattlePaused(this, e);
	}
	
	/// <summary>
	/// Set from each end result: -1 means a draw, and any other result leaves the previous value.
	/// </summary>
	int _winnerPlayerIndex = 0;
	/// <summary>
	/// In replays and spectating the end event may be for either player. When it names the other
	/// player, it is rewritten to _myIndex and Victory and Defeat are swapped. For example, with
	/// _myIndex 0, PlayerIndex 1 VictoryLow becomes PlayerIndex 0 DefeatLow, and flag 3 is set from
	/// the winner's first hero faction.
	/// </summary>
	void OnBattleEnd(object sender, BattleEndedEventArgs e)
	{
		if (IsReplayingMatch || IsSpectatingMatch)
		{
			if (e.PlayerIndex != _myIndex)
			{
				e.PlayerIndex = (byte)_myIndex;
				
				switch(e.Result)
				{
				case BattleResult.VictoryLow:
					e.Result = BattleResult.DefeatLow;
					
					UISetFlag.SetFlag(3, _match.GetPlayer(1 - _myIndex).ChosenHeroes[0].Faction == UserType.Faction.FACTION_TAIYANG, string.Empty);
					break;
				case BattleResult.DefeatLow:
					e.Result = BattleResult.VictoryLow;
					
					UISetFlag.SetFlag(1, _match.GetPlayer(_myIndex).ChosenHeroes[0].Faction == UserType.Faction.FACTION_TAIYANG, string.Empty);
					break;
				}
			}
			else
			{
				switch(e.Result)
				{
				case BattleResult.VictoryLow:
					UISetFlag.SetFlag(1, _match.GetPlayer(_myIndex).ChosenHeroes[0].Faction == UserType.Faction.FACTION_TAIYANG, string.Empty);
					break;
				case BattleResult.DefeatLow:
					UISetFlag.SetFlag(3, _match.GetPlayer(1 - _myIndex).ChosenHeroes[0].Faction == UserType.Faction.FACTION_TAIYANG, string.Empty);
					break;
				}
			}
		}
		
		// In boss games the outcome depends only on the boss, index 1: it is a victory exactly
		// when its health is 0, whatever result the event carried.
		if (GameManager.GameType == GAMETYPE.BOSS)
		{
			int oppHealth = _match.GetPlayer(1).CurrentHealth;
			e.Result = oppHealth == 0 ? BattleResult.VictoryLow : BattleResult.DefeatLow; 
		}
		
		switch(e.Result)
		{
		case BattleResult.VictoryLow:
			_winnerPlayerIndex = e.PlayerIndex;
			break;
		case BattleResult.DefeatLow:
			_winnerPlayerIndex = 1 - e.PlayerIndex;
			break;
		case BattleResult.Draw:
			_winnerPlayerIndex = -1;
			break;
		}
		
		// Only the end event for this client's index triggers cleanup and re-raising, except in
		// replays and spectating, where any end event does; IsReplayingMatch is cleared
		// afterwards.
		if (e.PlayerIndex == _myIndex || IsReplayingMatch || IsSpectatingMatch)
		{
			Debug.Log("OnBattleEnd. " + e.Result + " Reward: " + e.RewardType + ", " + e.RewardAmount + ", exp: " + e.Exp);
			
			_cleanUp();
			if (BattleEnded != null) BattleEnded(this, e);
			
			IsReplayingMatch = false;
		}
	}
	
	/// <summary>
	/// Formats the elapsed time as zero-padded minutes and seconds; for example, 125 seconds gives
	/// minutes 2, remaining 5, so "02:05". Then builds one stats record per tracked player with
	/// nickname, sprite, totals and lineups. Spawn counts are written into lineup entries by slot
	/// position.
	/// </summary>
	public DATASET GetMatchResultData()
	{
		int seconds = (int)CurMatch.GetTimeSinceBattleStart();
		int minutes = seconds / 60;
		int remainingSeconds = seconds - (minutes * 60);
		
		string durationString = (minutes < 10 ? "0" : string.Empty) 
			+ minutes 
				+ ":" 
					+ (remainingSeconds < 10 ? "0" : string.Empty) 
						+ remainingSeconds;

		DATASET result = new DATASET { { "winner", "dolan" }, { "matchduration", durationString}, { "winnerindex", _winnerPlayerIndex} } ;
		
		List<DATASET> playersList = new List<DATASET>();
		
		for (int i = 0; i < _statisticsTracker.GetData().Count; i++)
		{
			var playerInfo = GameManager.GetPlayerInfo(i);
			var playerStats = _statisticsTracker.GetData()[i];
			
			// fill in hero lineup
			var herolineup = GetHeroLineup(i);
			for(int j = 0; j < playerStats.SpawnCount.Count; j++)
				herolineup[j]["spawncount"] = playerStats.SpawnCount[j];
			
			// fill in combo lineup
			var combolineup = GetComboLineup(i);
			for(int j = 0; j < playerStats.ComboSpawnCount.Count; j++)
				combolineup[j]["spawncount"] = playerStats.ComboSpawnCount[j];

			DATASET player = new DATASET 
							{
							{"nickname",playerInfo["nickname"]},
							{"combospawned",playerStats.ComboSpawned}, 
							{"heroeslost",playerStats.HeroesLost}, 
							{"heroesspawned",playerStats.HeroesSpawned},
							{"dmggiven", playerStats.TotalDamageGiven},
							{"dmgtaken", playerStats.TotalDamageTaken},
							{"herodmgtaken", playerStats.TotalHeroDamageTaken},
							{"herodmggiven", playerStats.TotalHeroDamageGiven},
							{"winnerindex", _winnerPlayerIndex},
							{"sprite", GameManager.GetPlayerInfo(i)["sprite"]},
							{"herolineup", herolineup},
							{"combolineup", combolineup}
							};
			
			playersList.Add(player);
		}
		
		result["playerstats"] = playersList;
		
		return result;
	}
	
	void OnBattleHeroSpawnFailed(object sender, BattleHeroSpawnFailedEventArgs e)
	{
		Debug.LogWarning("OnBattleHeroSpawnFailed: " + e.PlayerIndex + " : " + e.SlotIndex);
		
		if ( BattleHeroSpawnFailed != null)
			BattleHeroSpawnFailed(this, e);
	}
	
	/// <summary>
	/// Drops ignored hero ids and unique ids that are already alive. Raises spectator UI slot
	/// events: a combo raises its combo slot plus one event per member hero, and FindIndex gives -1
	/// for ids not in the deck. The prefab comes from GameManager spawn info when present,
	/// otherwise from the hero's stats.
	/// </summary>
	void OnBattleHeroSpawned(object sender, BattleHeroSpawnSucceedEventArgs e)
	{
		if (IgnoreSpawnHeroId != null && IgnoreSpawnHeroId.Contains(e.HeroId))
			return;
		
		if (_activeHeroes.FindIndex(h=>h.UniqueID == e.UniqueId) != -1)
			return;

		Player player = GetPlayer(e.PlayerIndex);

		HeroSpawnInfo spawnInfo = null;
		
		if (e.IsCombo)
		{
			if (player != null)
			{
				DATASET d = new DATASET{{"slotindex",player.ChosenCombos.FindIndex(c=>c.ComboId == e.ComboId)}};
				UIRaiseEventByUID.RaiseEventByUID(InGameManager.Instance.SpectatorComboSpawnedEventID,e.PlayerIndex,d,null);
				
				ComboInfo combo = ComboDict[e.ComboId];
				foreach (int hero in combo.HeroIds)
				{
					d = new DATASET{{"slotindex",player.ChosenHeroes.FindIndex(h=>h.HeroId == hero)}};
					UIRaiseEventByUID.RaiseEventByUID(InGameManager.Instance.SpectatorHeroSpawnedEventID,e.PlayerIndex,d,null);
				}
			}
			
			spawnInfo = GameManager.GetComboSpawnInfo(e.PlayerIndex,e.ComboId);
		}
		else
		{
			if (player != null)
			{
				DATASET d = new DATASET{{"slotindex",player.ChosenHeroes.FindIndex(h=>h.HeroId == e.HeroId)}};
				UIRaiseEventByUID.RaiseEventByUID(InGameManager.Instance.SpectatorHeroSpawnedEventID,e.PlayerIndex,d,null);
			}
			
			spawnInfo = GameManager.GetHeroSpawnInfo(e.PlayerIndex, e.HeroId);
		}
		
		if (spawnInfo != null)
		{
			string key = spawnInfo.bundle + spawnInfo.path;
			if (_prefabCache.ContainsKey(key))
			{
				InstantiateHero(_prefabCache[key], e);
			}
			else
			{
				ResourceManager.Load(spawnInfo.path, spawnInfo.bundle, false, PostHeroPrefabLoad, e, true);
			}
		}
		else
		{		
			HeroStats heroStats = HeroesDict[e.HeroId];
			
			string key = heroStats.Bundle + heroStats.Prefab;
			if (_prefabCache.ContainsKey(key))
			{
				InstantiateHero(_prefabCache[key], e);
			}
			else
			{
				ResourceManager.Load(heroStats.Prefab, heroStats.Bundle, false, PostHeroPrefabLoad, e, true);
			}
		}
		
		if ( BattleHeroSpawnSucceed != null)
			BattleHeroSpawnSucceed(this, e);
	}
	
	/// <summary>
	/// Same cache-or-load pattern as projectiles; the event is re-raised before a deferred
	/// instantiation completes.
	/// </summary>
	void OnBattleTrapSpawned(object sender, BattleTrapSpawnedEventArgs e)
	{
		TrapInfo tp = TrapsDict[e.TrapId];
		
		string key = tp.Bundle + tp.Prefab;
		if (_prefabCache.ContainsKey(key))
		{
			InstantiateTrap(_prefabCache[key], e);
		}
		else
		{		
			ResourceManager.Load(tp.Prefab, tp.Bundle, false, PostTrapPrefabLoad, e, true);
		}
		
		if (BattleTrapSpawned != null) 
			BattleTrapSpawned(this, e);
	}
	
	/// <summary>
	/// Caches the prefab under the loader's reported bundle and name, which the spawn handlers look
	/// up as bundle plus path or prefab. A non-null state means a pending spawn to instantiate. A
	/// null state means a precache load, which counts toward replay readiness.
	/// </summary>
	private void PostHeroPrefabLoad(List<AssetBundleItemInfo> arg1, object arg2)
	{
		if (arg1 != null && arg1.Count > 0)
		{
			string key = arg1[0].BundleName + arg1[0].Name;
			
			if (arg1[0].Obj != null)
			{
				GameObject prefab = arg1[0].Obj as GameObject;
				
				_prefabCache[key] = prefab;
				
				if (arg2 != null)
				{
					InstantiateHero(arg1[0].Obj as GameObject, arg2 as BattleHeroSpawnSucceedEventArgs);
				}
				else
				{
					_precacheDoneCount ++;
					// For example, two decks of 4 heroes and 2 combos give an expected count of
					// 12, so player 1 is readied when the twelfth hero or combo load completes.
					if (IsReplayingMatch && _precacheDoneCount == _precacheCount)
					{
						_match.Ready(1);
					}
				}
			}
			else
			{
				Debug.LogError("Failed to spawn hero " + arg1[0].BundleName + "/" + arg1[0].Name);
			}
		}
	}
	
	/// <summary>
	/// Places the hero at the start of the path matching its player and lane, facing the point 10%
	/// along that path. If no path matches, it uses the origin and a default rotation.
	/// </summary>
	void InstantiateHero(GameObject prefab, BattleHeroSpawnSucceedEventArgs args)
	{
		Vector3 spawnPos = new Vector3();
		Quaternion spawnRot = new Quaternion();
		
		foreach(PathInfo path in Paths)
		{
			if ( path.PlayerIndex == args.PlayerIndex && path.LaneIndex == args.LaneIndex )
			{
				spawnPos = VectorUtil.FromVector3D(path.GetPositionByPercentage(0));
				spawnRot = Quaternion.LookRotation(VectorUtil.FromVector3D(path.GetPositionByPercentage(0.1f)) - spawnPos);
				break;
			}
		}
		
		GameObject heroObj = Instantiate( prefab, spawnPos, spawnRot ) as GameObject;	
		
		ClientHero hero = heroObj.GetComponent<ClientHero>();
		
		if ( hero == null )
		{
			Debug.LogWarning("Null hero component: " + gameObject.name);
			return;
		}
		
		_activeHeroes.Add( hero );
		
		hero.Spawn(args);
		
		// Applies a removal that arrived while this hero's prefab was still loading, so the hero
		// is removed right after spawning.
		BattleObjectRemovedEventArgs removeObj = _pendingRemove
			.Find(r=>r.Type == BattleObjectType.Hero && r.UniqueId == args.UniqueId);
		if (removeObj != null)
		{
			OnBattleObjectRemoved(this, removeObj);
			_pendingRemove.Remove(removeObj);
		}
	}
		
	private void PostProjectilePrefabLoad(List<AssetBundleItemInfo> arg1, object arg2)
	{
		if (arg1 != null && arg1.Count > 0)
		{
			string key = arg1[0].BundleName + arg1[0].Name;
			
			if (arg1[0].Obj != null)
			{
				GameObject prefab = arg1[0].Obj as GameObject;
				_prefabCache[key] = prefab;
				
				if (arg2 != null)
				{
					InstantiateProjectile(prefab, arg2 as BattleProjectileSpawnedEventArgs);
				}
			}
			else
			{
				Debug.LogError("Failed to spawn projectile " + arg1[0].BundleName + "/" + arg1[0].Name);
			}
		}
	}
	
	/// <summary>
	/// The projectile starts at its owner's position and rotation while the owner is alive,
	/// otherwise at the prefab's own transform. Spawn receives the live hero list itself.
	/// </summary>
	void InstantiateProjectile(UnityEngine.GameObject prefab, BattleProjectileSpawnedEventArgs args)
	{
		ClientHero owner = _activeHeroes.Find(h=>h.UniqueID == args.OwnerId);
		GameObject projObj;
		if (owner != null)
		{
			projObj = Instantiate( prefab, owner.CachedTransform.position, owner.CachedTransform.rotation ) as GameObject;	
		}
		else
		{
			projObj = Instantiate( prefab ) as GameObject;	
		}
		
		ClientProjectile proj = projObj.GetComponent<ClientProjectile>();
			
		if ( proj == null )
		{
			throw new Exception("Null projectile component");
		}
		
		_activeProjectiles.Add( proj );
		
		proj.Spawn(args, _activeHeroes);
	}
	
	/// <summary>
	/// The state object must be a boxed UnityEngine.Vector3, the position of the new instance.
	/// </summary>
	private void PostArtifactPrefabLoad(List<AssetBundleItemInfo> arg1, object arg2)
	{
		if (arg1 != null && arg1.Count > 0)
		{
			GameObject artifactObj = Instantiate(arg1[0].Obj) as GameObject;
			artifactObj.transform.position = (UnityEngine.Vector3)arg2;
		}
	}
	
	private void PostTrapPrefabLoad(List<AssetBundleItemInfo> arg1, object arg2)
	{
		if (arg1 != null && arg1.Count > 0)
		{
			string key = arg1[0].BundleName + arg1[0].Name;
			
			if (arg1[0].Obj != null)
			{
				GameObject prefab = arg1[0].Obj as GameObject;
				_prefabCache[key] = prefab;
				
				if (arg2 != null)
				{
					InstantiateTrap(prefab, arg2 as BattleTrapSpawnedEventArgs);
				}
			}
			else
			{
				Debug.LogError("Failed to spawn trap " + arg1[0].BundleName + "/" + arg1[0].Name);
			}
		}
	}
	
	void InstantiateTrap(UnityEngine.GameObject prefab, BattleTrapSpawnedEventArgs args)
	{
		GameObject trapObj = Instantiate( prefab ) as GameObject;	
		ClientTrap trap = trapObj.GetComponent<ClientTrap>();
		
		if ( trap == null )
		{
			throw new Exception("Null trap component : ");
		}
		
		_activeTraps.Add( trap );
		
		trap.Spawn(args, _activeHeroes);
	}
	
	/// <summary>
	/// Simulation runs only while the match status is STARTED, and the regen timer advances only
	/// while unpaused. With a deltaTime of 0.4 the timer reaches 1.2 on the third frame, resets to
	/// 0 and drops the excess. Exceptions are logged and rethrown.
	/// </summary>
	void Update()
	{
		if (!_isBattleReady)
			return;
		
		if ( _match == null )
			return;
		
		try
		{
			if ( _match.Status == MatchStatus.STARTED )
			{
				_match.Simulate( Time.deltaTime ); 
			}
			
			if ( !_isPaused )
				_timeSinceLastUpdate += Time.deltaTime;
			
			if ( _timeSinceLastUpdate >= 1 )
			{
				_timeSinceLastUpdate = 0;
				_match.PlayerRegen();
				
				// Get Peridoic Update
				_match.GetPeriodicalUpdate();

			}
		}
		catch (Exception ex)
		{
			Debug.Log(ex.Message);
			throw ex;
		}
	}
	
	/// <summary>
	/// Converts the Unity position to Vector3D for the match; the combo and hero calls take force
	/// and position in opposite orders.
	/// </summary>
	public void Spawn(int playerIndex, int selectedButtonIndex, int index, bool isCombo = false, bool force = false, Vector3 worldPosition = default(Vector3)) {		
		try
		{
			if (isCombo)
				_match.SpawnCombo( playerIndex, selectedButtonIndex, index, VectorUtil.ToVector3D(worldPosition), force);
			else
				_match.Spawn(playerIndex, selectedButtonIndex, index, force, VectorUtil.ToVector3D(worldPosition));
		}
		catch (Exception ex)
		{
			Debug.LogError(ex.Message);
			throw ex;
		}
	}
	
	public void SpawnBoss(int playerIndex, int heroId, int laneIndex, Vector3D worldPos)
	{
		_match.SpawnBoss( playerIndex, heroId, laneIndex, worldPos);
	}
	
	/// <summary>
	/// Static deck used for the local player in single-player setup; it must be set before the map
	/// finishes loading.
	/// </summary>
	static Deck _myDeck;
	public static void SetPveDeck(Deck deck)
	{
		_myDeck = deck;
	}
	
	/// <summary>
	/// Stops Update first, then tells the match that this index quits, unless the match is already
	/// closed.
	/// </summary>
	public void Quit()
	{
		_isBattleReady = false;
		
		if ( _match.Status != MatchStatus.CLOSED )
			_match.Quit((byte)_myIndex);
	}
	public void Pause(bool isPaused)
	{
		_match.Pause(isPaused);
	}
	
	/// <summary>
	/// Resets the match, pulls an update to refresh skills, and tears down the scene objects, which
	/// also unsubscribes. Without signalReady the manager stays unsubscribed and inactive.
	/// </summary>
	public void Reset(bool signalReady)
	{
		_match.Reset();

		// Getting match data to update skills
		_match.GetPeriodicalUpdate(); 
	
		_cleanUp();

		if (signalReady)
		{
			_subscribeToMatch(_match, true);
			Ready();
		}
	}
	
	/// <summary>
	/// Expects one precache completion per hero and combo in both decks. It precaches the
	/// opponent's deck first, then marks this index ready; local matches also mark player 1 ready
	/// at once, while replays wait for precaching to finish.
	/// </summary>
	public void Ready()
	{
		Deck myDeck = GameManager.GetSelectedDeck();
		Deck oppDeck = GameManager.GetOpponentDeck();
		
		_precacheDoneCount = 0;
		_precacheCount = oppDeck.SelectedHeroes.Count 
			+ oppDeck.SelectedCombos.Count 
				+ myDeck.SelectedHeroes.Count 
					+ myDeck.SelectedCombos.Count;
		
		PrecacheHeroes(1 - MyIndex, oppDeck.SelectedHeroes, false);
		PrecacheHeroes(1 - MyIndex, oppDeck.SelectedCombos, true);
		PrecacheHeroes(MyIndex, myDeck.SelectedHeroes, false);
		PrecacheHeroes(MyIndex, myDeck.SelectedCombos, true);
		
		_match.Ready(_myIndex);
		
		if (IsSinglePlayer)
			_match.Ready(1);
	}
	
	/// <summary>
	/// Starts a prefab load for each hero or combo, from spawn info when present, otherwise from
	/// hero stats. A combo without spawn info counts as done immediately. Each hero's skill
	/// projectiles and traps with a non-zero SpawnId are also preloaded; artifacts are skipped.
	/// These loads pass no state, so they only fill the cache.
	/// </summary>
	void PrecacheHeroes(int playerIndex, List<int> heroes, bool isCombo)
	{
		foreach (int h in heroes)
		{
			HeroSpawnInfo oppDeckHeroInfo = null;
			if (isCombo)
			{
				oppDeckHeroInfo = GameManager.GetComboSpawnInfo(playerIndex, h);
			}
			else
			{
				oppDeckHeroInfo = GameManager.GetHeroSpawnInfo(playerIndex, h);
			}
			
			if (oppDeckHeroInfo != null)
			{
				ResourceManager.Load(oppDeckHeroInfo.path, oppDeckHeroInfo.bundle, false, PostHeroPrefabLoad, null, true);
			}
			else if (!isCombo)
			{
				HeroStats fallbackStats = HeroesDict[h];
				ResourceManager.Load(fallbackStats.Prefab, fallbackStats.Bundle, false, PostHeroPrefabLoad, null, true);
			}
			else
			{
				// No combo prefab to load; its heroes load from hero stats when spawned.
				_precacheDoneCount ++;
				if (IsReplayingMatch && _precacheDoneCount == _precacheCount)
				{
					_match.Ready(1);
				}
			}
			
			if (!isCombo)
			{
				List<HeroSkillStats> heroSkills = HeroesDict[h].Skills;
				foreach(HeroSkillStats hs in heroSkills)
				{
					if (hs.SpawnId != 0)
					{
						switch(hs.SpawnType)
						{
						case BattleSpawnType.ARTIFACT:
							break; 		
						case BattleSpawnType.PROJECTILE:
							ProjectileStats ps = ProjectilesDict[hs.SpawnId];
							ResourceManager.Load(ps.Prefab, ps.Bundle, false, PostProjectilePrefabLoad, null, true);
							break;
						case BattleSpawnType.TRAP:
							TrapInfo tp = TrapsDict[hs.SpawnId];
							ResourceManager.Load(tp.Prefab, tp.Bundle, false, PostTrapPrefabLoad, null, true);
							break;
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Heroes go through ServerRemove, while projectiles and traps are destroyed directly; the
	/// lists are cleared after their loops. The prefab cache, hit-effect pools and _pendingRemove
	/// are kept.
	/// </summary>
	void _cleanUp()
	{
		_isBattleReady = false;
		_isPaused = false;
		IsSpectatingMatch = false;
		
		_subscribeToMatch(_match, false);
		
		for (int i = 0; i < _activeHeroes.Count; i++)
		{
			_activeHeroes[i].ServerRemove();
		}
		
		_activeHeroes.Clear();
		
		for (int i = 0; i < _activeProjectiles.Count; i++)
		{
			Destroy(_activeProjectiles[i].gameObject);
		}
		
		_activeProjectiles.Clear();
		
		for (int i = 0; i < _activeTraps.Count; i++)
		{
			Destroy(_activeTraps[i].gameObject);
		}
		
		_activeTraps.Clear();
	}
	
	public void CallSpinBattleReward()
	{
		if ( !IsSinglePlayer )
			ServerManager.Instance.SpinBattleReward();
	}
	
	/// <summary>
	/// Online games leave the server. When recording, the replay is written under ReplayFolder as
	/// replay_ followed by both nicknames and a local timestamp; local games also store the game
	/// type.
	/// </summary>
	public void LeaveGameServer()
	{
		if (!IsSinglePlayer) ServerManager.Instance.LeaveGameServer();
		
		if (EnableRecording && IsRecordingReplay)
		{
			if (IsSinglePlayer)
			{
				_replay.IsSinglePlayer = true;
				_replay.SinglePlayerGameType = (int)GameManager.GameType;
			}
			
			if (!Directory.Exists(ReplayFolder))
			{
				Directory.CreateDirectory(ReplayFolder);
			}
			
			string txtFilePath = ReplayFolder 
								+ Path.DirectorySeparatorChar + "replay_" 
									+ GameClientMgr.GetMyProfileInfo().Nickname 
									+ "_" + GameManager.GetOpponentInfo()["nickname"] 
									+ "_" + DateTime.Now.ToString("yy-MM-dd-hh-mm-ss");
			      
			Debug.Log("Saving replay file to " + txtFilePath);
			_replay.SaveToTextFiles(txtFilePath);
		}
	}
	
	/// <summary>
	/// The scene is searched only while the field is null; an empty result array is still cached.
	/// </summary>
	public ThroneMarker[] GetThornesMarker()
	{
		if (_thrones == null)
		{
			_thrones = FindObjectsOfType<ThroneMarker>();
		}
		
		return _thrones;
	}
	
	MatchStatisticsTracker _statisticsTracker;

	public Player GetPlayer(int index)
	{
		return _match.GetPlayer(index);
	}
	
	/// <summary>
	/// Cooldown entries are index-aligned with the chosen heroes and combos. For example, a
	/// cooldown of 3.6 with a recharge of 12 gives value 4 and percentage 0.3. Mana and health
	/// percentages divide current by initial values. An unknown player gives an empty dataset.
	/// </summary>
	public DATASET GetPlayerDataset(int index)
	{
		Player player = _match.GetPlayer(index);
		
		if ( player == null )
			return new DATASET();
		
		List<DATASET> cooldownList = new List<DATASET>();
		for (int i = 0; i < player.Cooldown.Count; i++)
		{
			float cooldown = player.Cooldown[i];
			cooldownList.Add(new DATASET{ {"value", Mathf.RoundToInt(cooldown)}, {"percentage", cooldown/ player.ChosenHeroes[i].Recharge} });
		}
		
		List<DATASET> comboCooldownList = new List<DATASET>();
		for (int i = 0; i < player.ComboCooldown.Count; i++)
		{
			float cooldown = player.ComboCooldown[i];
			comboCooldownList.Add(new DATASET{ {"value", Mathf.RoundToInt(cooldown)}, {"percentage", cooldown/ player.ChosenCombos[i].Cooldown} });
		}
		
		DATASET result = new DATASET {
			{"curmana", 					player.CurrentMana},
			{"curmanapercentage", 			(float)player.CurrentMana / (float)player.InitialMana},
			{"curhp", 						player.CurrentHealth},
			{"curhppercentage", 			(float)player.CurrentHealth/ (float)player.InitialHealth},
			{"cooldownlist", 				cooldownList},
			{"combocooldownlist",			comboCooldownList}
			};
		
		return result;
	}
	
	/// <summary>
	/// Lists the chosen heroes, each with the sprite from its hero repo record, and pads the list
	/// to 8 entries. For example, 5 chosen heroes add placeholders at indexes 5, 6 and 7 with
	/// sprite "empty" and hero id 0.
	/// </summary>
	public List<DATASET> GetHeroLineup(int index)
	{
		List<DATASET> result = new List<DATASET>();
		
		Player player = _match.GetPlayer(index);
		
		if ( player == null )			
			return result;

		Debug.LogWarning("GetHeroLineup " + player.ChosenHeroes.Count);
		
		for (int i = 0; i < player.ChosenHeroes.Count; i++)
		{
			HeroStats chosenHero = player.ChosenHeroes[i];
			result.Add(new DATASET 
				{ 
					{"sprite", RepoManager.GetRepoData(RepoManager.Instance.HeroRepoID, chosenHero.HeroId)[0]["sprite"]  }, 
					{"recharge", chosenHero.Recharge},
					{"heroid", chosenHero.HeroId},
					{"index", i}
				});
		}
		
		if (player.ChosenHeroes.Count < 8)
		{
			for (int i = player.ChosenHeroes.Count; i < 8; i++)
			{
				result.Add(new DATASET 
					{ 
						{"sprite", "empty" }, 
						{"recharge", 0},
						{"heroid", 0},
						{"index", i}
					});
			}
		}
		
		return result;
	}
	
	/// <summary>
	/// Same shape as the hero lineup, plus intro duration; the combo list is not padded.
	/// </summary>
	public List<DATASET> GetComboLineup(int index)
	{
		List<DATASET> result = new List<DATASET>();
		
		Player player = _match.GetPlayer(index);
		
		if ( player == null )			
			return result;
		
		Debug.LogWarning("GetComboLineup " + player.ChosenCombos.Count);
		
		for (int i = 0; i < player.ChosenCombos.Count; i++)
		{
			ComboInfo ci = player.ChosenCombos[i];
			result.Add(new DATASET 
				{ 
					{"sprite", RepoManager.GetRepoData(RepoManager.Instance.ComboRepoID, ci.ComboId)[0]["sprite"]  }, 
					{"intro", ci.IntroDuration},
					{"recharge", ci.Cooldown},
					{"comboid", ci.ComboId},
					{"index", i}
				});
		}
		
		return result;
	}
}
