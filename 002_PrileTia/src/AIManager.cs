/*
 * Runs a computer opponent in local or boss matches. Init builds behavior trees from AIRepo data
 * under one root GameObject and takes a snapshot of each player from the Match. Activate then
 * starts the enabled trees, and tree nodes run the AINodeSpawn coroutines, which report back
 * through the static AICmdCompleted event. ClientBattleManager events keep per-player tables of
 * deployed heroes and bosses, their path positions, hero cooldowns and the AI's last spawn times
 * current, and the query methods read those tables. Init, Activate, Reset and the event handlers
 * do nothing unless GameManager reports a local or boss game type.
 */
using UnityEngine;
using PrileTia.Endgods.Domain;
using System;
using System.Collections.Generic;
using System.Collections;
using PrileTia.Endgods.BattleLogic;

public class AIManager : MonoBehaviour
{
    /// <summary>
    /// Holds one entry per behavior tree in the AI's repository entry. Init fills it, Init and
    /// CleanUp empty it, and Activate, Deactivate and the pause handler iterate it.
    /// </summary>
    public static List<AIBehaviorTree> Behaviors = new List<AIBehaviorTree>();

    /// <summary>
    /// Indexed like the match's player list, because _init rebuilds it. Each entry holds deployed
    /// heroes and bosses keyed by their unique id cast to int.
    /// </summary>
    private static List<AI_PlayerInfo> _players = new List<AI_PlayerInfo>();
    Transform _transform;
    GameObject _aiTreeRoot;
    // Number of usable lanes
    private static int _numLanes = 0;

    private static bool _gameStarted = false;
    private static int _aiPlayerIndex = 1;
    /// <summary>
    /// Stores the Time.time of the latest spawn per hero id, recorded only for the AI player's
    /// spawns. AINodeSpawn reads it to space out repeat spawns of one hero.
    /// </summary>
    private static Dictionary<int, float> _heroLastSpawnTime = new Dictionary<int, float>();
    /// <summary>
    /// Holds one dictionary per player index, keyed by hero id, with values copied from
    /// BattleUpdated events.
    /// </summary>
    private List<Dictionary<int, float>> _heroCooldown = new List<Dictionary<int, float>>();
    public static AIManager Instance
    {
        get; 
        private set;
    }

    /// <summary>
    /// Raised by the spawn coroutines with the requesting node and the outcome. Failures detected
    /// before the sender is read from parm pass null as the sender.
    /// </summary>
    public static AIEventHandler AICmdCompleted;

    /// <summary>
    /// Sets the minimum seconds between two AI spawns of the same hero; zero or less turns the wait
    /// off.
    /// </summary>
    public float MinContinuousSpawnTime = 2.0f;
    /// <summary>
    /// This and the next field are the event ids passed to UIRaiseEvent when a boss is first
    /// recorded or removed.
    /// </summary>
    public int EventID_BossSpawned = 130;
    public int EventID_BossRemoved = 131;
    private static Match _match;
    private static int _aiID;
    private static DATASET _data;
    /// <summary>
    /// Holds the enemy id read from the first boss row of the data set in Init; AINodeSpawnBoss
    /// passes it on.
    /// </summary>
    private int _bossIndex;
    #region MonoBehaviour

    private void Awake()
    {
        _transform = this.transform;

        // Destroy the existing component to prevent multiple copies when enter and exit stage
        if(Instance != null)
        {
            // Destroys the previous manager's whole GameObject, not only its component, before
            // this one takes over the static Instance.
            UnityEngine.Object.Destroy(Instance.gameObject);
        }
        Instance = this;      
    }

    private void OnEnable()
    {
        // Each subscription uses a new delegate instance. The matching -= in OnDisable still
        // removes it, because delegates compare equal when they wrap the same method and target.
        GameManager.GamePauseEvent += new GameManager.GameEventHandler(_onGamePause);
        GameManager.GameEndEvent += new GameManager.GameEventHandler(_onGameEnd);

        // These handlers are instance methods, so deployed-unit bookkeeping stops while this
        // component is disabled.
        ClientBattleManager.BattleHeroSpawnSucceed += _onHeroSpawn;
        ClientBattleManager.BattleObjectRemoved += _onObjRemove;
        ClientBattleManager.BattleHeroUpdated += _onHeroUpdate;
        ClientBattleManager.BattleUpdated += _onBattleUpdate;
    }

    private void OnDisable()
    {
        GameManager.GamePauseEvent -= new GameManager.GameEventHandler(_onGamePause);
        GameManager.GameEndEvent -= new GameManager.GameEventHandler(_onGameEnd);

        ClientBattleManager.BattleHeroSpawnSucceed -= _onHeroSpawn;
        ClientBattleManager.BattleObjectRemoved -= _onObjRemove;
        ClientBattleManager.BattleHeroUpdated -= _onHeroUpdate;
        ClientBattleManager.BattleUpdated -= _onBattleUpdate;
    }
    #endregion

    #region AI Management
    public static void SetAIPlayerIndex(int index)
    {
        _aiPlayerIndex = index;
    }

    public static int GetAIPlayerIndex()
    {
        return _aiPlayerIndex;
    }

    public static Dictionary<int, float> GetPlayerHeroCooldown(int playerIndex)
    {
        // Returns the stored dictionary itself, or null for an index outside the list built by
        // _init.
        if (playerIndex >= 0 && playerIndex < Instance._heroCooldown.Count)
        {
            return Instance._heroCooldown[playerIndex];
        }
        return null;
    }
    /// <summary>
    /// An unknown player or hero yields 0, which cannot be told apart from a stored value of 0.
    /// </summary>
    public static float GetPlayerHeroCooldown(int playerIndex, int heroId)
    {
        if (playerIndex >= 0 && playerIndex < Instance._heroCooldown.Count 
            && Instance._heroCooldown[playerIndex].ContainsKey(heroId))
        {
            return Instance._heroCooldown[playerIndex][heroId];
        }
        return 0f;
    }
    /// <summary>
    /// A hero the AI never spawned reads as time 0, so AINodeSpawn's spacing check measures from
    /// the start of play.
    /// </summary>
    public static float GetHeroLastSpawnTime(int heroId)
    {
        if(_heroLastSpawnTime.ContainsKey(heroId))
        {
            return _heroLastSpawnTime[heroId];
        }
        return 0f;
    }

    private void _onBattleUpdate(object sender, BattleMatchUpdateEventArgs e)
    {
        if(!GameManager.IsGameTypeLocalOrBoss())
        {
            return;
        }
        // Ignores player indexes outside the cooldown list built by _init.
        if (e.PlayerIndex < 0 || e.PlayerIndex >= _heroCooldown.Count)
        {
            return;
        }

        Player p = _match.GetPlayer(e.PlayerIndex);
        if(p != null)
        {
            // Cooldown values are positional: the i-th value is stored under the HeroId of the
            // player's i-th chosen hero.
            for (int i = 0; i < e.CooldownValues.Count; ++i)
            {
                _heroCooldown[e.PlayerIndex][p.ChosenHeroes[i].HeroId] = e.CooldownValues[i];                
            }
        }
    }

    private void _onHeroSpawn(object sender, BattleHeroSpawnSucceedEventArgs args)
    {
        if(!GameManager.IsGameTypeLocalOrBoss())
        {
            return;
        }
        if (args.PlayerIndex < _players.Count && args.PlayerIndex >= 0)
        {
            // Combo spawns are never recorded, so lane and distance queries do not see them.
            if (!args.IsCombo)
            {
                // Add new boss
                if (Convert.ToBoolean(args.IsBoss) && !_players[args.PlayerIndex].DeployedBoss.ContainsKey((int)args.UniqueId))
                {
                    // A boss goes into DeployedBoss and, through the next block, also into
                    // DeployedHeros, so it counts in lane queries. The UI event fires only the
                    // first time that id is recorded.
                    _players[args.PlayerIndex].DeployedBoss.Add((int)args.UniqueId, new AI_HeroInfo() { ID = args.UniqueId, LaneId = args.LaneIndex });
                    UIRaiseEvent.RaiseEventByID(EventID_BossSpawned, null);
                }
                // Add new hero
                if (!_players[args.PlayerIndex].DeployedHeros.ContainsKey((int)args.UniqueId))
                {
                    // A repeated unique id is ignored, so the lane from the first report is kept.
                    _players[args.PlayerIndex].DeployedHeros.Add((int)args.UniqueId, new AI_HeroInfo() { ID = args.UniqueId, LaneId = args.LaneIndex });
                }
                // Update spawn time
                if (args.PlayerIndex == _aiPlayerIndex)
                {
                    // Keyed by HeroId rather than the unit's unique id, so every copy of a hero
                    // shares one timestamp.
                    _heroLastSpawnTime[(int)args.HeroId] = Time.time;
                }
            }
        }
    }

    private void _onObjRemove(object sender, BattleObjectRemovedEventArgs args)
    {
        if (!GameManager.IsGameTypeLocalOrBoss())
        {
            return;
        }
        // Only DEFENCE_AGENT removals clear entries. A boss is dropped from both tables, and its
        // UI event fires only if it was still recorded.
        if (args.Type == PrileTia.Endgods.Domain.Enum.BattleObjectType.DEFENCE_AGENT && args.PlayerIndex < _players.Count)
        {
            // Remove boss
            if (_players[args.PlayerIndex].DeployedBoss.ContainsKey((int)args.UniqueId))
            {
                _players[args.PlayerIndex].DeployedBoss.Remove((int)args.UniqueId);
                UIRaiseEvent.RaiseEventByID(EventID_BossRemoved, null);
            }
            // Remove hero
            if (_players[args.PlayerIndex].DeployedHeros.ContainsKey((int)args.UniqueId))
            {
                _players[args.PlayerIndex].DeployedHeros.Remove((int)args.UniqueId);
            }
        }
    }

    private void _onHeroUpdate(object sender, BattleHeroUpdateEventArgs args)
    {
        if (!GameManager.IsGameTypeLocalOrBoss())
        {
            return;
        }
        // Pos is written to both tables because a boss sits in both.
        if (args.PlayerIndex < _players.Count)
        {            
            if(_players[args.PlayerIndex].DeployedBoss.ContainsKey((int)args.UniqueId))
            {
                _players[args.PlayerIndex].DeployedBoss[(int)args.UniqueId].Pos = args.Position;
            }
            if(_players[args.PlayerIndex].DeployedHeros.ContainsKey((int)args.UniqueId))
            {
                _players[args.PlayerIndex].DeployedHeros[(int)args.UniqueId].Pos = args.Position;
            }
        }
    }
    /// <summary>
    /// Resets the shared state, rebuilds the trees for aiID and reads the boss id. In other game
    /// types it returns before touching Behaviors or the tree root.
    /// </summary>
    public void Init(int aiID, Match match, DATASET data)
    {
        if (!GameManager.IsGameTypeLocalOrBoss())
        {
            return;
        }
        _init(aiID, match, data);
        Behaviors.Clear();
        // Without a repository entry or a tree list, Behaviors stays empty and Activate does
        // nothing.
        if (_transform != null && AIRepo.AIRepository.ContainsKey(aiID))
        {
            AIInfo info = AIRepo.AIRepository[aiID];
            if (info.behaviorTree != null)
            {
                // Destroying the earlier root also removes every child node object parented under
                // it by a previous Init.
                if (_aiTreeRoot != null)
                {
                    Destroy(_aiTreeRoot);
                }
                _aiTreeRoot = new GameObject();
                _aiTreeRoot.name = "AI_" + aiID;
                // Each tree's AIBehaviorTree and root node are added as components on the shared
                // root object; only child nodes get their own GameObjects. Node[0] describes the
                // tree's root.
                for (int i = 0; i < info.behaviorTree.Count; ++i)
                {
                    AIBehaviorTree aiBehavior = _aiTreeRoot.AddComponent<AIBehaviorTree>();
                    // AddComponent by class name resolves the node type at runtime from the
                    // repository string.
                    AINodes aiNode = _aiTreeRoot.AddComponent(info.behaviorTree[i].Node[0].ClassName) as AINodes;
                    aiNode.Init(aiBehavior, info.behaviorTree[i].Node[0].Parm);
                    // The root node is initialised before the tree, so aiBehavior.Init receives a
                    // configured root; its children are attached afterwards.
                    aiBehavior.Init(aiNode, info.behaviorTree[i].Enabled, info.behaviorTree[i].AutoRestart);
                    _addChildNodes(aiNode, info.behaviorTree[i].Node[0].NodeList);
                    Behaviors.Add(aiBehavior);
                }
            }
        }

        if (data != null && data.ContainsKey("enemies"))
        {
            List<DATATABLE> enemies = data.GetTableList("enemies");
            if (enemies != null)
            {
                for (int i = 0; i < enemies.Count; ++i)
                {
                    // Stops at the first row flagged as a boss. If that row has no id, _bossIndex
                    // keeps its previous value.
                    if (enemies[i].ContainsKey("boss") && Convert.ToBoolean(enemies[i]["boss"]))
                    {
                        if(enemies[i].ContainsKey("id"))
                        {
                            _bossIndex = Convert.ToInt32(enemies[i]["id"]);
                        }
                        break;
                    }
                }
            }
        }
    }

    public void Activate()
    {
        if (!GameManager.IsGameTypeLocalOrBoss())
        {
            return;
        }
        // Spawn coroutines fail at once while this flag is false; Deactivate, _init and the
        // game-end handler clear it again.
        _gameStarted = true;
        Debug.Log("AI activate");
        for (int i = 0; i < Behaviors.Count; ++i)
        {
            // Trees disabled in their repository entry stay idle but remain in Behaviors.
            if(Behaviors[i].TreeEnabled)
            {
                Behaviors[i].Activate();
            }
        }
    }

    public void Reset()
    {
        if (!GameManager.IsGameTypeLocalOrBoss())
        {
            return;
        }
        Debug.Log("Reset AI");
        // Re-runs _init with the arguments saved by the last Init. That clears deployed units and
        // timers but keeps the existing trees, and leaves _gameStarted false until Activate runs
        // again.
        Deactivate();
        _init(_aiID, _match, _data);
    }

    /// <summary>
    /// Unlike Init and Activate, this runs in every game type.
    /// </summary>
    public void Deactivate()
    {
        _gameStarted = false;
        for (int i = 0; i < Behaviors.Count; ++i)
        {
            Behaviors[i].Deactivate();
        }
    }

    private void _init(int aiID, Match match, DATASET data)
    {
        _gameStarted = false;
        _match = match;
        _aiID = aiID;
        _data = data;
        // Clearing and refilling all three lists keeps them index-aligned with the match's
        // players.
        _heroCooldown.Clear();
        _heroLastSpawnTime.Clear();
        _players.Clear();
        Player p = null;
        for (int i = 0; i < _match.Players.Count; ++i)
        {
            p = _match.GetPlayer(i);
            _players.Add(new AI_PlayerInfo() { Health = p.InitialHealth, MaxHealth = p.InitialHealth, Mana = p.InitialMana, MaxMana = p.InitialMana });
            _heroCooldown.Add(new Dictionary<int, float>());
        }
        // Uses integer division: 8 paths and 2 players give 8 / 2 - 1 = 3 lanes. A result of zero
        // or less makes every spawn coroutine fail.
        _numLanes = _match.Map.Paths.Length / _match.Players.Count - 1;
    }

    /// <summary>
    /// Builds depth-first. Each child is created, initialised with the parent's tree and given its
    /// own subtree before AddChildNode attaches it, so the parent receives a complete branch.
    /// </summary>
    private void _addChildNodes(AINodes parent, List<AINodeInfo> nodeList)
    {
        for (int i = 0; i < nodeList.Count; ++i)
        {
            // An entry without a class name is skipped together with any children it lists.
            if (string.IsNullOrEmpty(nodeList[i].ClassName))
            {
                continue;
            }
            GameObject childNode = new GameObject(nodeList[i].ClassName);
            // Parenting under the parent node's object lets one Destroy of the tree root remove
            // the whole hierarchy.
            childNode.transform.parent = parent.gameObject.transform;
            AINodes childAINode = childNode.AddComponent(nodeList[i].ClassName) as AINodes;
            childAINode.Init(parent.GetBehavior(), nodeList[i].Parm);
            _addChildNodes(childAINode, nodeList[i].NodeList);
            parent.AddChildNode(childAINode);
        }
    }

    /// <summary>
    /// Drops all trees and deployed units and destroys the root, so Init must run again before the
    /// AI can act.
    /// </summary>
    public void CleanUp()
    {
        for (int i = 0; i < Behaviors.Count; ++i)
        {
            Behaviors[i].Deactivate();
        }
        Behaviors.Clear();
        _players.Clear();
        if (_aiTreeRoot != null)
        {
            Destroy(_aiTreeRoot);
        }
        _aiTreeRoot = null;
    }

    static void _onGamePause(object parm)
    {
        if (!GameManager.IsGameTypeLocalOrBoss())
        {
            return;
        }
        // Reads the parameter as the paused state and forwards it to every tree entry that is not
        // null.
        bool b = Convert.ToBoolean(parm);
        for (int i = 0; i < Behaviors.Count; ++i)
        {
            if (Behaviors[i] != null)
            {
                Behaviors[i].Pause(b);
            }
        }
    }

    /// <summary>
    /// Static because GameManager calls it as a handler; it reaches the live manager through
    /// Instance.
    /// </summary>
    static void _onGameEnd(object parm)
    {
        if (!GameManager.IsGameTypeLocalOrBoss()) 
        {
            return;
        }
        _gameStarted = false;
        Instance.Deactivate();
        Instance.CleanUp();
    }
    #endregion

    #region AI API
    public float GetPlayerHealth(int index)
    {
        // Returns current health as a fraction of initial health, e.g. 30 of 120 gives 0.25. -1
        // marks an index outside the match's players.
        if (index >= 0 && index < _match.Players.Count)
        {
            Player plyInfo = _match.GetPlayer(index);
            return (float)plyInfo.CurrentHealth / (float)plyInfo.InitialHealth;
        }
        return -1f;
    }

    /// <summary>
    /// Works like GetPlayerHealth, using mana.
    /// </summary>
    public float GetPlayerMana(int index)
    {
        if (index >= 0 && index < _match.Players.Count)
        {
            Player plyInfo = _match.GetPlayer(index);
            return (float)plyInfo.CurrentMana / (float)plyInfo.InitialMana;
        }
        return -1f;
    }

    // index = 0 player, 1 = opponent
    public List<AI_HeroInfo> GetPlayerSpawnedHeroes()
    {
        return _getPlayerDeployedHeroes(0);
    }

    public List<AI_HeroInfo> GetAISpawnedHeroes()
    {
        return _getPlayerDeployedHeroes(1);
    }

    /// <summary>
    /// Copies the values into a new list, so callers may change it without touching the tables. An
    /// unknown index gives an empty list.
    /// </summary>
    private List<AI_HeroInfo> _getPlayerDeployedHeroes(int playerIndex)
    {
        List<AI_HeroInfo> dplHeroes = new List<AI_HeroInfo>();
        if (_players.Count > playerIndex)
        {
            foreach (var v in _players[playerIndex].DeployedHeros)
            {
                dplHeroes.Add(v.Value);
            }
        }
        return dplHeroes;
    }

    /// <summary>
    /// Scans player 0's heroes on lanes that GetOpenLanes reports for the AI and takes the smallest
    /// Pos. pathId and distance are written only when a hero is found, so otherwise callers keep
    /// their old values.
    /// </summary>
    public bool GetNearestOpenEnemyDistAndLane(ref int pathId, ref float distance)
    {
        float dist = float.PositiveInfinity;
        bool bFound = false;
        List<int> openLanes = GetOpenLanes();
        List<AI_HeroInfo> dplHeroes = GetPlayerSpawnedHeroes();
        for (int i = 0; i < dplHeroes.Count; ++i)
        {
            AI_HeroInfo hero = dplHeroes[i];
            if (openLanes.Contains(hero.LaneId))
            {
                if (hero.Pos < dist)
                {
                    dist = hero.Pos;
                    pathId = hero.LaneId;
                    bFound = true;
                }
            }
        }
        if (bFound)
        {
            distance = dist;
        }
        return bFound;
    }

    /// <summary>
    /// Runs the same smallest-Pos search over player 0's heroes without the open-lane filter.
    /// </summary>
    public bool GetNearestEnemyDistAndLane(ref int pathId, ref float distance)
    {
        float dist = float.PositiveInfinity;
        bool bFound = false;
        List<AI_HeroInfo> dplHeroes = GetPlayerSpawnedHeroes();
        if (dplHeroes != null)
        {
            for (int i = 0; i < dplHeroes.Count; ++i)
            {
                AI_HeroInfo hero = dplHeroes[i];
                if (hero.Pos < dist)
                {
                    dist = hero.Pos;
                    pathId = hero.LaneId;
                    bFound = true;
                }
            }
        }
        if (bFound)
        {
            distance = dist;
        }
        return bFound;
    }

    /// <summary>
    /// Returns true at the first player 0 hero with Pos at least dist, on laneId or on any lane
    /// when laneId is negative. pathId receives that hero's lane.
    /// </summary>
    public bool HaveEnemyWithinDistance(ref int pathId, float dist, int laneId = -1)
    {
        return _haveUnitsWithinDistance(GetPlayerSpawnedHeroes(), ref pathId, dist, laneId);
    }

    /// <summary>
    /// With myLanes true the AI in slot 1 is the caller and slot 0 the opponent; false swaps them.
    /// A lane is open when it is empty, when only the opponent is on it, or when both are and the
    /// caller's lowest Pos exceeds the opponent's lowest 1 - Pos. A lane holding only the caller's
    /// units is never open.
    /// </summary>
    public List<int> GetOpenLanes(bool myLanes = true)
    {
        List<int> openLanes = new List<int>();
        List<int> myLaneCounts = new List<int>();
        List<int> opLaneCounts = new List<int>();
        List<float> myClosestDist = new List<float>();
        List<float> opClosestDist = new List<float>();
        for (int i = 0; i < _numLanes; ++i)
        {
            myLaneCounts.Add(0);
            opLaneCounts.Add(0);
            myClosestDist.Add(float.PositiveInfinity);
            opClosestDist.Add(float.PositiveInfinity);
        }
        List<AI_HeroInfo> callerHeroes = _getPlayerDeployedHeroes(myLanes ? 1 : 0);
        List<AI_HeroInfo> oppoHeroes = _getPlayerDeployedHeroes(myLanes ? 0 : 1);
        if (callerHeroes != null)
        {
            for (int i = 0; i < callerHeroes.Count; ++i)
            {
                // Units whose lane id is at or beyond _numLanes are left out of counts and
                // distances.
                if (callerHeroes[i].LaneId < _numLanes)
                {
                    ++myLaneCounts[callerHeroes[i].LaneId];

                    if (callerHeroes[i].Pos < myClosestDist[callerHeroes[i].LaneId])
                    {
                        myClosestDist[callerHeroes[i].LaneId] = callerHeroes[i].Pos;
                    }
                }
            }
        }
        if (oppoHeroes != null)
        {
            for (int i = 0; i < oppoHeroes.Count; ++i)
            {
                if (oppoHeroes[i].LaneId < _numLanes)
                {
                    ++opLaneCounts[oppoHeroes[i].LaneId];

                    // Mirrors opponent positions with 1 - Pos before the comparison below. For
                    // example, caller Pos 0.3 against opponent Pos 0.8 compares 0.3 with 0.2, so
                    // the lane is open.
                    if (1 - oppoHeroes[i].Pos < opClosestDist[oppoHeroes[i].LaneId])
                    {
                        opClosestDist[oppoHeroes[i].LaneId] = 1 - oppoHeroes[i].Pos;
                    }
                }
            }
        }

        for (int i = 0; i < _numLanes; ++i)
        {
            if (myLaneCounts[i] > 0 && opLaneCounts[i] > 0)
            {
                // Compare which nearest to goal
                if (myClosestDist[i] > opClosestDist[i])
                {
                    if (!openLanes.Contains(i))
                    {
                        openLanes.Add(i);
                    }
                }
            }else if (myLaneCounts[i] <= 0 && opLaneCounts[i] > 0)
            {
                // Me not on the lane, opponent on the lane
                if (!openLanes.Contains(i))
                {
                    openLanes.Add(i);
                }
            }else if(myLaneCounts[i] <= 0 && opLaneCounts[i] <= 0)
            {
                // Nobody on this lane
                if (!openLanes.Contains(i))
                {
                    openLanes.Add(i);
                }
            }
        }
        return openLanes;
    }
    
    /// <summary>
    /// Checks the AI's own units in slot 1. With the default dist of 0, any AI unit with
    /// non-negative Pos on the lane counts, and the found lane is discarded.
    /// </summary>
    public bool HaveUnitsOnLane(float dist = 0, int laneId = -1)
    {
        int pathId = 0;
        return _haveUnitsWithinDistance(GetAISpawnedHeroes(), ref pathId, dist, laneId);
    }

    /// <summary>
    /// Reads slot 1, the AI side, whenever the player list is not empty.
    /// </summary>
    public bool HaveBossDeployed()
    {
        if (_players.Count > 0)
        {
            return (_players[1].DeployedBoss.Count > 0);
        }
        return false;
    }

    /// <summary>
    /// Counts units per lane for the AI (true) or player 0 (false) and returns the first lane with
    /// the highest count. Ties, an empty board and zero lanes all return lane 0.
    /// </summary>
    public int GetLaneWithMostUnits(bool myUnits)
    {
        int[] laneCounts = new int[_numLanes];
        List<AI_HeroInfo> dplUnits = _getPlayerDeployedHeroes(myUnits ? 1 : 0);
        if (dplUnits != null)
        {
            for (int i = 0; i < dplUnits.Count; ++i)
            {
                if (dplUnits[i].LaneId < laneCounts.Length)
                {
                    ++laneCounts[dplUnits[i].LaneId];
                }
            }
        }
        int mostLaneIndex = 0;
        for (int i = 1; i < laneCounts.Length; ++i)
        {
            if (laneCounts[i] > laneCounts[mostLaneIndex])
            {
                mostLaneIndex = i;
            }
        }
        return mostLaneIndex;
    }

    /// <summary>
    /// Mirrors GetLaneWithMostUnits: ties go to the lowest lane index, so an empty board returns
    /// lane 0.
    /// </summary>
    public int GetLaneWithLeastUnits(bool myUnits)
    {
        int[] laneCounts = new int[_numLanes];
        List<AI_HeroInfo> dplUnits = _getPlayerDeployedHeroes(myUnits ? 1 : 0);
        if (dplUnits != null)
        {
            for (int i = 0; i < dplUnits.Count; ++i)
            {
                if (dplUnits[i].LaneId < laneCounts.Length)
                {
                    ++laneCounts[dplUnits[i].LaneId];
                }
            }
        }
        int leastLaneIndex = 0;
        for (int i = 1; i < laneCounts.Length; ++i)
        {
            if (laneCounts[i] < laneCounts[leastLaneIndex])
            {
                leastLaneIndex = i;
            }
        }
        return leastLaneIndex;
    }
    /// <summary>
    /// Returns at the first matching unit in list order, not at the one with the largest Pos.
    /// </summary>
    private bool _haveUnitsWithinDistance(List<AI_HeroInfo> _deployedUnits, ref int pathId, float dist, int laneId = -1)
    {
        if (_deployedUnits != null)
        {
            for (int i = 0; i < _deployedUnits.Count; ++i)
            {
                AI_HeroInfo hero = _deployedUnits[i];
                bool bLaneConstraint = (laneId < 0) ? true : hero.LaneId == laneId;
                if (bLaneConstraint && hero.Pos >= dist)
                {
                    pathId = hero.LaneId;
                    return true;
                }
            }
        }
        return false;
    }
    #endregion

    /// <summary>
    /// parm holds, in order, the sending node, a chosen-hero index, a lane index and a force flag.
    /// Missing or out-of-range values fall back to a random hero, a random lane and false.
    /// </summary>
    public IEnumerator AINodeSpawn(object[] parm)
    {
        if(!_gameStarted || _numLanes <= 0 || parm == null)
        {
            if (AICmdCompleted != null)
            {
                AICmdCompleted(null, AINODE_RESULT.FAIL);
            }
            yield break;
        }

        AINodes sender = parm.Length > 0 ? parm[0] as AINodes : null;
        int heroIndex = (parm.Length > 1) ? Convert.ToInt32(parm[1]) : -1;
        int pathIndex = (parm.Length > 2) ? Convert.ToInt32(parm[2]) : -1;
        bool force = (parm.Length > 3) ? Convert.ToBoolean(parm[3]) : false;
        Player playerInfo = _match.GetPlayer(_aiPlayerIndex);
        // Get index of the hero
        if (heroIndex < 0 || heroIndex >= playerInfo.ChosenHeroes.Count)
        {
            List<int> _availableUnits = _getAIAvailableUnits(playerInfo);
            if (_availableUnits.Count > 0)
            {
                // Picks a random slot in the candidate list and maps it to a hero index. The list
                // holds every chosen hero, whatever its cooldown.
                heroIndex = UnityEngine.Random.Range(0, _availableUnits.Count);
                heroIndex = _availableUnits[heroIndex];
            }else
            {
                if (AICmdCompleted != null)
                {
                    AICmdCompleted(sender, AINODE_RESULT.FAIL);
                }
                yield break;
            }
        }
        
        // Check continuous spawn time
        if (MinContinuousSpawnTime > 0f)
        {
            // Example: with MinContinuousSpawnTime 2 and the same hero last spawned 1.2 s ago, the
            // coroutine waits 0.8 s before spawning.
            float timeDiff = Time.time - GetHeroLastSpawnTime(playerInfo.ChosenHeroes[heroIndex].HeroId);
            if (timeDiff < MinContinuousSpawnTime)
            {
                yield return new WaitForSeconds(MinContinuousSpawnTime - timeDiff);
            }
        }
        // Get lane index
        if (pathIndex < 0 || pathIndex >= _numLanes)
        {
            // Randomly pick lane
            pathIndex = UnityEngine.Random.Range(0, _numLanes);
        }

        // The integer Random.Range above excludes its upper bound, so the lane falls in 0 to
        // _numLanes - 1. Success is reported after Spawn returns, without reading any result from
        // it. Deployed-unit tables change only when BattleHeroSpawnSucceed arrives.
        ClientBattleManager.Instance.Spawn(_aiPlayerIndex, heroIndex, pathIndex, false, force, new Vector3());
        if (AICmdCompleted != null)
        {
            AICmdCompleted(sender, AINODE_RESULT.SUCESS);
        }
    }

    /// <summary>
    /// Lists every chosen hero index from 0 to Count - 1, with no filtering.
    /// </summary>
    private static List<int> _getAIAvailableUnits(Player playerInfo)
    {
        List<int> availableUnits = new List<int>();
        for (int i = 0; i < playerInfo.ChosenHeroes.Count; ++i)
        {
            availableUnits.Add(i);
        }
        return availableUnits;
    }
    private static List<int> _getAIAvailableCombo(Player playerInfo)
    {
        List<int> availableCombo = new List<int>();
        for (int i = 0; i < playerInfo.ChosenCombos.Count; ++i)
        {
            availableCombo.Add(i);
        }
        return availableCombo;
    }

    /// <summary>
    /// parm holds the sending node and an optional lane index; an invalid lane falls back to a
    /// random one.
    /// </summary>
    public IEnumerator AINodeSpawnBoss(object[] parm)
    {
        if (!_gameStarted || _numLanes <= 0 || parm == null)
        {
            if (AICmdCompleted != null)
            {
                AICmdCompleted(null, AINODE_RESULT.FAIL);
            }
            yield break;
        }

        AINodes sender = parm.Length > 0 ? parm[0] as AINodes : null;
        int pathIndex = (parm.Length > 1) ? Convert.ToInt32(parm[1]) : -1;
        // Allows only one AI boss at a time: the request fails while slot 1 still has any recorded
        // boss.
        if (HaveBossDeployed())
        {
            if (AICmdCompleted != null)
            {
                AICmdCompleted(sender, AINODE_RESULT.FAIL);
            }
            yield break;
        }
        // Get lane index
        if (pathIndex < 0 || pathIndex >= _numLanes)
        {
            // Randomly pick lane
            pathIndex = UnityEngine.Random.Range(0, _numLanes);
        }

        // Spawns the boss id read in Init at a zero position.
        ClientBattleManager.Instance.SpawnBoss(_aiPlayerIndex, _bossIndex, pathIndex, Vector3D.Zero);
        if (AICmdCompleted != null)
        {
            AICmdCompleted(sender, AINODE_RESULT.SUCESS);
        }
    }

    /// <summary>
    /// parm holds the sender, a chosen-combo index, a lane index, a spawn point as a fraction along
    /// the path and a force flag. Invalid combo or lane indexes fall back to random ones.
    /// </summary>
    public IEnumerator AINodeSpawnCombo(object[] parm)
    {
        if (!_gameStarted || _numLanes <= 0 || parm == null)
        {
            if (AICmdCompleted != null)
            {
                AICmdCompleted(null, AINODE_RESULT.FAIL);
            }
            yield break;
        }

        AINodes sender = parm.Length > 0 ? parm[0] as AINodes : null;
        int heroIndex = (parm.Length > 1) ? Convert.ToInt32(parm[1]) : -1;
        int pathIndex = (parm.Length > 2) ? Convert.ToInt32(parm[2]) : -1;
        float pathPercent = (parm.Length > 3) ? Convert.ToSingle(parm[3]) : 0;
        bool force = (parm.Length > 4) ? Convert.ToBoolean(parm[4]) : false;
        Player playerInfo = _match.GetPlayer(_aiPlayerIndex);
        // Get index of the hero
        if (heroIndex < 0 || heroIndex >= playerInfo.ChosenCombos.Count)
        {
            List<int> _availableUnits = _getAIAvailableCombo(playerInfo);
            if (_availableUnits.Count > 0)
            {
                heroIndex = UnityEngine.Random.Range(0, _availableUnits.Count);
                heroIndex = _availableUnits[heroIndex];
            }
            else
            {
                if (AICmdCompleted != null)
                {
                    AICmdCompleted(sender, AINODE_RESULT.FAIL);
                }
                yield break;
            }
        }

        // Get lane index
        if (pathIndex < 0 || pathIndex >= _numLanes)
        {
            // Randomly pick lane
            pathIndex = UnityEngine.Random.Range(0, _numLanes);
        }

        // _numLanes is Paths.Length / players - 1, so a lane chosen above is below Paths.Length
        // whenever the match has at least one player.
        if (pathIndex < _match.Map.Paths.Length)
        {
            if (heroIndex >= 0 && heroIndex < playerInfo.ChosenCombos.Count)
            {
                List<DATASET> data = RepoManager.GetRepoData(RepoManager.Instance.ComboRepoID, playerInfo.ChosenCombos[heroIndex].ComboId);
                // A combo whose repository row sets needlanepos to false spawns at fraction 0 of
                // the path, ignoring the requested percent.
                if (data.Count > 0 && data[0].ContainsKey("needlanepos") && !Convert.ToBoolean(data[0]["needlanepos"]))
                {
                    pathPercent = 0f;
                }
            }
            // Takes the spawn point from the path's position at pathPercent, converted to a Unity
            // vector. The combo flag is passed as true here.
            ClientBattleManager.Instance.Spawn(_aiPlayerIndex, heroIndex, pathIndex, true, force, VectorUtil.FromVector3D(_match.Map.Paths[pathIndex].GetPositionByPercentage(pathPercent)));
        }
        else
        {
            if (AICmdCompleted != null)
            {
                AICmdCompleted(sender, AINODE_RESULT.FAIL);
            }
            yield break;
        }
        if (AICmdCompleted != null)
        {
            AICmdCompleted(sender, AINODE_RESULT.SUCESS);
        }
    }

    #region Delegate
    /// <summary>
    /// Defines the signature for AICmdCompleted handlers, which receive the requesting node and its
    /// result.
    /// </summary>
    public delegate void AIEventHandler(AINodes sender, AINODE_RESULT result);
    #endregion
}
