/*
 * Runs one lane battle: it holds the players, heroes, projectiles and traps, advances them each
 * tick and reports every change through delegate callbacks. Callers build it with the stat
 * dictionaries, call Init, add each player with AddPlayer, then call Ready per player; the last
 * Ready spawns artifacts and default units and sets Status to Started. From then on Simulate is
 * called with the frame delta, while GetPeriodicalUpdate and PlayerRegen push state and regenerate
 * resources at whatever rate the caller chooses. Units enter through Spawn, SpawnCombo, SpawnById,
 * SpawnHeroById, SpawnBoss, SpawnTrap and SpawnProjectile, which all draw ids from one shared
 * counter. Destroy or Reset tear the battle down.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PrileTia.Endgods.BattleLogic.Heroes;
using PrileTia.Endgods.BattleLogic.Projectiles;
using PrileTia.Endgods.BattleLogic.Traps;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Domain.Battle;
using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.Domain.HeroInfo;
using PrileTia.Endgods.Log;
using PrileTia.Endgods.Util;

namespace PrileTia.Endgods.BattleLogic {
    public class Match : IMatch {
        public bool IsSingleplayer { get; private set; }

        /// <summary>
        /// Cheat switches: InvincibleMode stops a player at zero health from ending the match,
        /// NoManaCost skips the mana deduction in Spawn, and NoCooldown skips the slot cooldown in
        /// Spawn and lets SpawnCombo ignore every cooldown.
        /// </summary>
        public bool InvincibleMode;
        public bool NoManaCost;
        public bool NoCooldown;
        public bool IsPaused { get; private set; }
        /// <summary>
        /// Status gates Spawn, SpawnCombo and SpawnById, which do nothing unless it is Started, and
        /// Simulate does nothing once it is Ended.
        /// </summary>
        public MatchStatus Status { get; set; }
        public MapInfo Map => _map;
        protected readonly ILogger Logger = LoggerManager.GetCurrentLogger();
        public List<int> Teams = new List<int>();
        public List<Player> Players = new List<Player>();
        /// <summary>
        /// Live objects ticked by Simulate. The three ToBeRemoved lists below are filled and
        /// emptied inside one Simulate call, so objects flagged WantsRemove are destroyed only
        /// after every object has finished its tick.
        /// </summary>
        public readonly List<IHero> ActiveHeroes = new List<IHero>();
        public readonly List<IProjectile> ActiveProjectiles = new List<IProjectile>();
        public readonly List<ITrap> ActiveTraps = new List<ITrap>();
        private readonly List<IHero> HeroesToBeRemoved = new List<IHero>();
        private readonly List<IProjectile> ProjectilesToBeRemoved = new List<IProjectile>();
        private readonly List<ITrap> TrapsToBeRemoved = new List<ITrap>();
        /// <summary>
        /// Guards only the ready counter, so concurrent Ready calls cannot lose an increment or
        /// both see the final count; everything else in the class is used without locking.
        /// </summary>
        private object _readyPlayersCountLock = new object();

        private MapInfo _map;

        private Dictionary<int, HeroStats> _heroesDict;
        private Dictionary<int, ComboInfo> _combosDict;
        private Dictionary<int, ProjectileStats> _projectilesDict;
        private Dictionary<int, TrapInfo> _trapsDict;
        /// <summary>
        /// One id sequence shared by artifacts, heroes, projectiles and traps, so a UniqueId is
        /// unique across all kinds. Init sets it to 1, and each spawn reports the current value and
        /// then increments it. As a ushort in the default unchecked context it wraps to 0 after
        /// 65535.
        /// </summary>
        private ushort UniqueIndex;

        private int _readyPlayersCount;

        /// <summary>
        /// _timeSinceBattleStart advances only on ticks that actually run (not paused, not ended);
        /// the WithPause variant advances on every Simulate call, including paused ones.
        /// </summary>
        private float _timeSinceBattleStart;
        private float _timeSinceBattleStartWithPause;
        /// <summary>
        /// Match length in the same units as Simulate's deltaTime; zero or negative disables the
        /// time limit.
        /// </summary>
        public int TimeLimit;
        /// <summary>
        /// Time left in the combo intro pause. SpawnCombo adds to it and pauses, and Simulate
        /// counts it down and unpauses when it reaches zero or below.
        /// </summary>
        private float _comboIntroDuration;

        /// <summary>
        /// Stores the lookup tables by reference, keyed by hero, combo, projectile and trap id;
        /// later spawns index them directly and throw KeyNotFoundException for unknown hero, combo
        /// or projectile ids.
        /// </summary>
        public Match(Dictionary<int, HeroStats> heroesDict, Dictionary<int, ComboInfo> combosDict,
            Dictionary<int, ProjectileStats> projectilesDict, Dictionary<int, TrapInfo> trapsDict ) {
            _heroesDict = heroesDict;
            _combosDict = combosDict;
            _projectilesDict = projectilesDict;
            _trapsDict = trapsDict;
        }

        /// <summary>
        /// Must run before Ready and any spawn: Ready walks the map's artifact list and every spawn
        /// uses UniqueIndex, which this resets to 1.
        /// </summary>
        public void Init(bool isSingleplayer, MapInfo map) {
            IsSingleplayer = isSingleplayer;
            _map = map;
            _map.Initialize();
            UniqueIndex = 1;
        }

        /// <summary>
        /// Registers a player and returns its index, or -1 if any chosen combo needs a hero id that
        /// is not among the chosen heroes. For example, heroes with ids 3 and 7 and a combo needing
        /// 3 and 9 return -1, and no player is added. Regeneration defaults to 0 health and 2 mana
        /// per PlayerRegen call.
        /// </summary>
        public int AddPlayer(int teamIndex, int health, int mana, List<HeroStats> heroes,
            List<ComboInfo> chosenCombos, int healthRegen = 0, int manaRegen = 2 ) {
            var heroIds = new List<int>();

            foreach (var hero in heroes) {
                heroIds.Add( hero.HeroId );
            }

            foreach (var combo in chosenCombos) {
                var comboOk = true;

                foreach (var id in combo.HeroIds) {
                    if (!heroIds.Contains( id )) {
                        comboOk = false;
                        break;
                    }
                }

                if (!comboOk)
                    return -1;
            }

            // PlayerIndex is taken from Players.Count before the add, so each index equals the
            // player's position in Players; GetPlayer, Ready and every spawn rely on that to index
            // the list directly.
            var p = new Player {
                InitialHealth = health,
                CurrentHealth = health,
                InitialMana = mana,
                CurrentMana = mana,
                PlayerIndex = Players.Count,
                TeamIndex = teamIndex,
                ChosenHeroes = heroes,
                ChosenCombos = chosenCombos,
                HealthRegenRate = healthRegen,
                ManaRegenRate = manaRegen
            };

            // Cooldown gets one entry per hero slot and ComboCooldown one per combo slot, so slot
            // indexes in Spawn and SpawnCombo line up with ChosenHeroes and ChosenCombos.
            for (var i = 0 ; i < heroes.Count ; i++) {
                p.Cooldown.Add( 0 );
            }

            for (var i = 0 ; i < chosenCombos.Count ; i++) {
                p.ComboCooldown.Add( 0 );
            }

            Players.Add( p );

            return p.PlayerIndex;
        }


        /// <summary>
        /// Throws ArgumentOutOfRangeException for an index outside Players; there is no -1 handling
        /// here.
        /// </summary>
        public Player GetPlayer(int playerIndex) {
            return Players[playerIndex];
        }

        /// <summary>
        /// Marks a player ready and starts the battle once the ready counter equals the player
        /// count. Each call adds one to the counter, whether or not that player was already ready.
        /// With three players, only the third call triggers the start.
        /// </summary>
        public void Ready(int playerIndex) {
            Players[playerIndex].IsReady = true;

            bool allReady;
            lock (_readyPlayersCountLock) {
                _readyPlayersCount++;
                allReady = _readyPlayersCount == Players.Count;
            }

            // The start runs outside the lock, on the thread whose call completed the count; it
            // spawns artifacts, raises BattleReady and BattleStarted, sets Started and places the
            // map's default units, in that order.
            if (allReady) {
                // Spawn artifacts
                var heroStats = _heroesDict[999];

                // Every artifact shares the stats stored under key 999 and takes its team from the
                // player named by the map entry. Artifacts enter ActiveHeroes without a
                // BattleHeroSpawnSucceed event.
                foreach (var artifact in _map.Artifacts) {
                    var hero = new Artifact( heroStats );
                    hero.Init( UniqueIndex, Players[artifact.PlayerIndex].TeamIndex, artifact.PlayerIndex,
                        artifact.LaneIndex, this );

                    ActiveHeroes.Add( hero );

                    UniqueIndex++;
                }

                if (BattleReady != null) {
                    BattleReady( this, new BattleReadyEventArgs {
                        Players = Players
                    } );
                }

                if (BattleStarted != null) {
                    BattleStarted( this, new BattleStartedEventArgs() );
                }

                // Status becomes Started before the default spawns, so from this point Spawn,
                // SpawnCombo and SpawnById, which return early otherwise, accept calls.
                Status = MatchStatus.Started;

                if (Map.DefaultSpawn != null) {
                    foreach (var d in Map.DefaultSpawn) {
                        var spawnedHero = SpawnHeroById( d.PlayerIndex, d.SpawnId, d.LaneIndex, false,
                            0, d.WorldPos );
                        // A non-zero world position overrides whatever placement SpawnHeroById
                        // made; a zero one places the unit by its lane position instead.
                        if (d.WorldPos != Vector3D.Zero) {
                            spawnedHero.WorldPosition = d.WorldPos;
                        } else {
                            spawnedHero.SetPosition( d.LanePos );
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Advances the battle by deltaTime. A tick runs in a fixed order: combo intro countdown,
        /// pause and end checks, time limit, ticking every object, two-phase removal, then the
        /// per-player defeat check and cooldown decay.
        /// </summary>
        public void Simulate(float deltaTime) {
            _timeSinceBattleStartWithPause += deltaTime;
            // The countdown runs before the pause check, because this pause is what it is waiting
            // to lift. With an intro of 1.5 and a delta of 0.5, the third call brings it to 0 and
            // unpauses.
            if (_comboIntroDuration > float.Epsilon) {
                _comboIntroDuration -= deltaTime;
                if (_comboIntroDuration <= 0) {
                    Pause( false );
                }
            }
            
            if (IsPaused || Status == MatchStatus.Ended) return;

            // The limit is compared before this tick's time is added, so the match ends on the
            // first call after the running time reaches TimeLimit, and that call simulates
            // nothing.
            if (TimeLimit > 0 && _timeSinceBattleStart >= TimeLimit) {
                Status = MatchStatus.Ended;

                // A draw needs every player at the same health. Otherwise every player at the
                // lowest health loses and all others win: healths 50, 80 and 50 make players 0 and
                // 2 lose and player 1 win.
                var draw = true;
                var firstHealth = Players[ 0 ].CurrentHealth;
                var minHealth = firstHealth;

                for (int i = 1 ; i < Players.Count ; i++) {
                    var player = Players[ i ];
                    if (player.CurrentHealth != firstHealth) {
                        draw = false;
                    }

                    if (player.CurrentHealth < minHealth)
                        minHealth = player.CurrentHealth;
                }

                if (draw) {
                    var e = new BattleEndedEventArgs {
                        Result = BattleResult.Draw
                    };

                    // One args object is reused for every player in a draw, so its PlayerIndex is
                    // overwritten between invocations and a handler that keeps the object sees
                    // only the last index.
                    foreach (var player in Players) {
                        e.PlayerIndex = player.PlayerIndex;

                        BattleEnded?.Invoke( this, e );
                    }
                }
                else {
                    foreach (var player in Players) {
                        if (player.CurrentHealth == minHealth) {
                            BattleEnded?.Invoke( this, new BattleEndedEventArgs {
                                Result = BattleResult.Lose,
                                PlayerIndex = player.PlayerIndex,
                                Duration = _timeSinceBattleStart
                            } );
                        }
                        else {
                            BattleEnded?.Invoke( this, new BattleEndedEventArgs {
                                Result = BattleResult.Win,
                                PlayerIndex = player.PlayerIndex,
                                WinningTeam = (byte)player.TeamIndex,
                                Duration = _timeSinceBattleStart
                            } );
                        }
                    }
                }

                return;
            }

            _timeSinceBattleStart += deltaTime;

            // These loops index by position and re-read Count on each pass, so an object appended
            // during the loop, for example a projectile fired by a hero, is also ticked in the
            // same call.
            for (int i = 0 ; i < ActiveHeroes.Count ; i++) {
                ActiveHeroes[i].Simulate( deltaTime );
            }

            for (int i = 0 ; i < ActiveProjectiles.Count ; i++) {
                ActiveProjectiles[i].Simulate( deltaTime );
            }

            for (int i = 0 ; i < ActiveTraps.Count ; i++) {
                ActiveTraps[i].Simulate( deltaTime );
            }

            // Removal is collected only after every list has been ticked, so no object leaves a
            // list while the loops above are still indexing it.
            for (int i = 0 ; i < ActiveHeroes.Count ; i++) {
                if (ActiveHeroes[i].WantsRemove)
                    HeroesToBeRemoved.Add( ActiveHeroes[i] );
            }

            for (int i = 0 ; i < ActiveProjectiles.Count ; i++) {
                if (ActiveProjectiles[i].WantsRemove)
                    ProjectilesToBeRemoved.Add( ActiveProjectiles[i] );
            }

            for (int i = 0 ; i < ActiveTraps.Count ; i++) {
                if (ActiveTraps[i].WantsRemove)
                    TrapsToBeRemoved.Add( ActiveTraps[i] );
            }

            // Each removed object is destroyed, dropped from its list and reported with its kind,
            // id and owner. Traps use Remove rather than Destroy.
            for (int i = 0 ; i < HeroesToBeRemoved.Count ; i++) {
                HeroesToBeRemoved[i].Destroy();
                ActiveHeroes.Remove( HeroesToBeRemoved[i] );

                BattleObjectRemoved?.Invoke( this, new BattleObjectRemovedEventArgs {
                    Type = BattleObjectType.Hero,
                    UniqueId = HeroesToBeRemoved[i].UniqueId,
                    PlayerIndex = HeroesToBeRemoved[i].PlayerIndex
                } );
            }

            HeroesToBeRemoved.Clear();

            for (int i = 0 ; i < ProjectilesToBeRemoved.Count ; i++) {
                ProjectilesToBeRemoved[i].Destroy();
                ActiveProjectiles.Remove( ProjectilesToBeRemoved[i] );

                BattleObjectRemoved?.Invoke( this, new BattleObjectRemovedEventArgs {
                    Type = BattleObjectType.Projectile,
                    UniqueId = (ushort)ProjectilesToBeRemoved[i].UniqueId,
                    PlayerIndex = ProjectilesToBeRemoved[i].PlayerIndex
                } );
            }

            ProjectilesToBeRemoved.Clear();


            for (int i = 0 ; i < TrapsToBeRemoved.Count ; i++) {
                TrapsToBeRemoved[i].Remove();
                ActiveTraps.Remove( TrapsToBeRemoved[i] );

                BattleObjectRemoved?.Invoke( this, new BattleObjectRemovedEventArgs {
                    Type = BattleObjectType.Trap,
                    UniqueId = (ushort)TrapsToBeRemoved[i].UniqueId,
                    PlayerIndex = TrapsToBeRemoved[i].PlayerIndex
                } );
            }

            TrapsToBeRemoved.Clear();

            // The first player found at exactly zero health ends the match: a final state push,
            // then a loss for that player and a win for every other. The break means later
            // players' cooldowns do not decay on this tick.
            foreach (var player in Players) {
                if (!InvincibleMode && player.CurrentHealth == 0) {
                    GetPeriodicalUpdate();
                    Status = MatchStatus.Ended;
                    var battleEndedTime = GetTimeSinceBattleStart();

                    foreach (var otherPlayer in Players) {
                        if (otherPlayer.PlayerIndex == player.PlayerIndex) {
                            BattleEnded?.Invoke( this, new BattleEndedEventArgs {
                                Result = BattleResult.Lose,
                                PlayerIndex = otherPlayer.PlayerIndex,
                                Duration = battleEndedTime
                            } );
                        }
                        else {
                            BattleEnded?.Invoke( this, new BattleEndedEventArgs {
                                Result = BattleResult.Win,
                                PlayerIndex = otherPlayer.PlayerIndex,
                                WinningTeam = (byte)otherPlayer.TeamIndex,
                                Duration = battleEndedTime
                            } );
                        }
                    }

                    break;
                }

                for (int i = 0 ; i < player.Cooldown.Count ; i++) {
                    // Cooldowns decay by the delta and stop at zero: 0.3 with a delta of 0.5 gives
                    // -0.2, which is clamped to 0.
                    player.Cooldown[i] = (player.Cooldown[i] - deltaTime).Clamp( 0, player.Cooldown[i] );
                }

                for (int i = 0 ; i < player.ComboCooldown.Count ; i++) {
                    player.ComboCooldown[i] = (player.ComboCooldown[i] - deltaTime).Clamp( 0, player.ComboCooldown[i] );
                }
            }
        }

        /// <summary>
        /// Pushes a state snapshot to any registered listeners: every player's health, mana and
        /// cooldowns, each hero whose IsDirty flag is set, and every active projectile and trap.
        /// </summary>
        public void GetPeriodicalUpdate() {
            if (BattleUpdated != null) {
                foreach (var player in Players) {
                    var e = new BattleMatchUpdateEventArgs {
                        PlayerIndex = player.PlayerIndex,
                        Health = player.CurrentHealth,
                        Mana = player.CurrentMana,
                        CooldownValues = player.Cooldown,
                        ComboCooldownValues = player.ComboCooldown,
                        TimePassed = _timeSinceBattleStart
                    };

                    BattleUpdated( this, e );
                }
            }

            if (BattleHeroUpdated != null) {
                foreach (var hero in ActiveHeroes) {
                    if (hero.IsDirty) {
                        var e = new BattleHeroUpdateEventArgs {
                            CurrentState = hero.CurrentState,
                            LaneIndex = (byte)hero.LaneIndex,
                            Position = hero.LanePosition,
                            UniqueId = hero.UniqueId,
                            PlayerIndex = hero.PlayerIndex,
                            CurrentHealth = (ushort)hero.Health,
                            Direction = hero.Direction
                        };

                        BattleHeroUpdated( this, e );

                        // Clearing the flag means a hero is resent only after something marks it
                        // dirty again; with no hero listener the flags stay set until one is
                        // registered.
                        hero.IsDirty = false;
                    }
                }
            }

            if (BattleProjectileUpdated != null) {
                foreach (var projectile in ActiveProjectiles) {
                    var e = new BattleProjectileUpdateEventArgs {
                        UniqueId = (ushort)projectile.UniqueId,
                        LaneIndex = (byte)projectile.LaneIndex,
                        PlayerIndex = projectile.PlayerIndex,
                        Position3D = new Vector3D( projectile.WorldPos ),
                        Position = projectile.LanePosition
                    };

                    BattleProjectileUpdated( this, e );
                }
            }

            if (BattleTrapUpdated != null) {
                foreach (var trap in ActiveTraps) {
                    var e = new BattleTrapUpdateEventArgs {
                        UniqueId = (ushort)trap.UniqueId,
                        LaneIndex = (byte)trap.LaneIndex,
                        Position3D = trap.WorldPosition
                    };

                    BattleTrapUpdated( this, e );
                }
            }
        }

        /// <summary>
        /// Adds each player's regen once per call and clamps the result to between 0 and the
        /// starting value, so regen never raises health or mana above their initial amounts.
        /// </summary>
        public void PlayerRegen() {
            for (int i = 0 ; i < Players.Count ; i++) {
                Players[i].CurrentHealth = (Players[i].CurrentHealth + Players[i].HealthRegenRate)
                    .Clamp( 0, Players[i].InitialHealth );
                Players[i].CurrentMana = (Players[i].CurrentMana + Players[i].ManaRegenRate).Clamp( 0,
                    Players[i].InitialMana );
            }
        }

        /// <summary>
        /// Entry point for objects spawned by heroes. It returns null unless the match is Started
        /// and throws for an unknown spawn type. Hero spawns take player and lane from the owner,
        /// so laneIndex, targets and worldPos are not used for them.
        /// </summary>
        public object SpawnById( IHero owner, byte skillIndex, BattleSpawnType type, int spawnId, int laneIndex = -1,
            List<IHero> targets = null, Vector3D worldPos = default(Vector3D) ) {
            Logger.DebugFormat( "SpawnById: {0}, type {1}", spawnId, type );

            if (Status != MatchStatus.Started)
                return null;

            object o = null;

            switch (type) {
                case BattleSpawnType.Projectile:
                    o = SpawnProjectile( owner, skillIndex, spawnId, targets, laneIndex, worldPos );
                    break;
                case BattleSpawnType.Trap:
                    o = SpawnTrap( owner, skillIndex, spawnId, laneIndex );
                    break;
                case BattleSpawnType.Hero:
                    o = SpawnHeroById( owner.PlayerIndex, spawnId, owner.LaneIndex, false, 0, Vector3D.Zero,
                        owner );
                    break;
                default:
                    throw new ArgumentOutOfRangeException( "type" );
            }

            return o;
        }

        /// <summary>
        /// Creates a hero from its stats and registers it under the current UniqueIndex. It does
        /// not check Status, cooldown or mana, so callers are responsible for those rules.
        /// </summary>
        public IHero SpawnHeroById( int playerIndex, int heroId, int laneIndex, bool isCombo = false,
            int comboId = 0, Vector3D pos = default(Vector3D), IHero owner = null, bool spawnedByPlayer = false ) {
            var heroStats = _heroesDict[heroId];

            IHero hero = null;
            // An empty HeroClass builds a plain Hero. Otherwise the name is resolved inside the
            // Heroes namespace and constructed with the stats as its only argument; Type.GetType
            // returns null for an unknown name, and Activator.CreateInstance then throws.
            if (string.IsNullOrEmpty( heroStats.HeroClass )) {
                hero = new Hero( heroStats );
            }
            else {
                var type = Type.GetType( "PrileTia.Endgods.BattleLogic.Heroes." + heroStats.HeroClass );

                hero = (IHero)Activator.CreateInstance( type, heroStats );
            }

            // Player index -1 gives team -1 and skips the Players lookup.
            var team = -1;
            if (playerIndex != -1) {
                team = Players[playerIndex].TeamIndex;
            }

            hero.Init( UniqueIndex, team, playerIndex, laneIndex, this, owner );

            ActiveHeroes.Add( hero );

            // For combos, the combo's UseWorldPos flag decides whether pos is applied; for other
            // spawns, any non-default pos is applied. A hero on a path is moved to the path
            // position derived from pos, and one without a path gets pos directly.
            if ((isCombo && _combosDict[comboId].UseWorldPos) ||
                (!isCombo && pos != default(Vector3D))) {
                if (hero.CurrentPath != null) {
                    hero.SetPosition( hero.CurrentPath.GetPercentageWithPosition( pos, 0.01f ) );
                }
                else {
                    hero.WorldPosition = pos;
                }
            }

            var spawnSucceedEvent = new BattleHeroSpawnSucceedEventArgs {
                HeroId = (ushort)heroId,
                PlayerIndex = playerIndex,
                LaneIndex = (byte)laneIndex,
                UniqueId = UniqueIndex,
                IsCombo = isCombo,
                Position = hero.WorldPosition,
                ComboId = comboId,
                SpawnedByPlayer = spawnedByPlayer
            };
            BattleHeroSpawnSucceed?.Invoke( this, spawnSucceedEvent );

            UniqueIndex++;

            return hero;
        }

        /// <summary>
        /// Spawns the hero in a player's slot when that slot's cooldown has reached zero and the
        /// player has enough mana; otherwise it reports failure. In single player, force skips both
        /// checks, but the cooldown is still set and mana still deducted unless the cheat flags say
        /// otherwise.
        /// </summary>
        public void Spawn(int playerIndex, int slotIndex, int laneIndex, bool force, Vector3D worldPos) {
            if (Status != MatchStatus.Started)
                return;

            // Bad player or slot indexes are reported as a failed spawn instead of throwing. The
            // failure event casts the slot to byte, so a slot of 300 is reported as 44.
            if (playerIndex < 0 || playerIndex >= Players.Count ||
                slotIndex < 0 || slotIndex >= Players[playerIndex].ChosenHeroes.Count ||
                slotIndex >= Players[playerIndex].Cooldown.Count) {
                BattleHeroSpawnFailed?.Invoke( this, new BattleHeroSpawnFailedEventArgs {
                    PlayerIndex = playerIndex,
                    SlotIndex = (byte)slotIndex
                } );
                return;
            }

            var heroStats = Players[playerIndex].ChosenHeroes[slotIndex];

            // Example: with 5 mana, a hero costing 4 and a cooldown of 0, this spawns, leaves 1
            // mana and sets the slot's cooldown to the hero's Recharge.
            if ((playerIndex < Players.Count &&
                slotIndex < Players[playerIndex].Cooldown.Count &&
                Players[playerIndex].Cooldown[slotIndex] <= 0 &&
                Players[playerIndex].CurrentMana >= heroStats.Mana) ||
                (IsSingleplayer && force)) {
                if (!NoCooldown)
                    Players[playerIndex].Cooldown[slotIndex] = heroStats.Recharge;

                if (!NoManaCost)
                    Players[playerIndex].CurrentMana -= heroStats.Mana;

                IHero hero = null;

                if (string.IsNullOrEmpty( heroStats.HeroClass )) {
                    hero = new Hero( heroStats );
                }
                else {
                    var type = Type.GetType( "PrileTia.Endgods.BattleLogic.Heroes." + heroStats.HeroClass );

                    hero = (IHero)Activator.CreateInstance( type, heroStats );
                }

                hero.Init( UniqueIndex, Players[playerIndex].TeamIndex, playerIndex, laneIndex, this );

                ActiveHeroes.Add( hero );

                var spawnSucceedEvent = new BattleHeroSpawnSucceedEventArgs {
                    HeroId = (ushort)Players[playerIndex].ChosenHeroes[slotIndex].HeroId,
                    PlayerIndex = playerIndex,
                    LaneIndex = (byte)hero.LaneIndex,
                    UniqueId = UniqueIndex,
                    Position = worldPos,
                    SpawnedByPlayer = true
                };
                BattleHeroSpawnSucceed?.Invoke( this, spawnSucceedEvent );

                UniqueIndex++;
            }
            else {
                var spawnFailedEvent = new BattleHeroSpawnFailedEventArgs {
                    PlayerIndex = playerIndex,
                    SlotIndex = (byte)slotIndex
                };
                BattleHeroSpawnFailed?.Invoke( this, spawnFailedEvent );
            }
        }

        /// <summary>
        /// Fires a player's combo slot. Every hero in the combo must be in the player's hand and
        /// off cooldown, and the combo itself must be off cooldown. NoCooldown, or force in single
        /// player, overrides all of these checks.
        /// </summary>
        public void SpawnCombo(int playerIndex, int slotIndex, int laneIndex, Vector3D worldPos, bool force) {
            if (Status != MatchStatus.Started)
                return;

            if (playerIndex < 0 || playerIndex >= Players.Count ||
                slotIndex < 0 || slotIndex >= Players[playerIndex].ChosenCombos.Count ||
                slotIndex >= Players[playerIndex].ComboCooldown.Count) {
                BattleHeroSpawnFailed?.Invoke( this, new BattleHeroSpawnFailedEventArgs {
                    PlayerIndex = playerIndex,
                    SlotIndex = (byte)slotIndex,
                    IsCombo = true
                } );
                return;
            }

            bool canSpawn = true;
            var heroes = Players[playerIndex].ChosenHeroes;

            var comboToSpawn = Players[playerIndex].ChosenCombos[slotIndex];

            for (int i = 0 ; i < comboToSpawn.HeroIds.Count ; i++) {
                // Each combo hero id is looked up in the chosen heroes; one id that is missing, or
                // whose slot is still recharging, blocks the combo.
                var heroIndex = heroes.FindIndex( h => h.HeroId == comboToSpawn.HeroIds[i] );

                if (heroIndex == -1 || Players[playerIndex].Cooldown[heroIndex] > 0) {
                    canSpawn = false;
                    break;
                }
            }

            canSpawn = canSpawn && Players[playerIndex].ComboCooldown[slotIndex] <= 0;

            if (NoCooldown || (force && IsSingleplayer))
                canSpawn = true;

            if (!canSpawn) {
                var spawnFailedEvent = new BattleHeroSpawnFailedEventArgs {
                    PlayerIndex = playerIndex,
                    SlotIndex = (byte)slotIndex,
                    IsCombo = true
                };
                BattleHeroSpawnFailed?.Invoke( this, spawnFailedEvent );
            }
            else {
                // A successful combo starts its own cooldown and puts every hero it uses on
                // recharge, even when NoCooldown forced it through.
                Players[playerIndex].ComboCooldown[slotIndex] = comboToSpawn.Cooldown;

                for (int i = 0 ; i < comboToSpawn.HeroIds.Count ; i++) {
                    var heroIndex = heroes.FindIndex( h => h.HeroId == comboToSpawn.HeroIds[i] );

                    if (heroIndex != -1) {
                        Players[playerIndex].Cooldown[heroIndex] = heroes[heroIndex].Recharge;
                    }
                }

                // Intro durations add up, so two combos of 1.0 fired before the first intro ends
                // pause for 2.0 in total; Pause is called only if the match is not already paused.
                if (comboToSpawn.IntroDuration > 0) {
                    _comboIntroDuration += comboToSpawn.IntroDuration;
                    if (IsPaused == false) Pause( true );
                }

                if (comboToSpawn.Type == BattleComboType.Hero) {
                    SpawnHeroById( playerIndex, comboToSpawn.SpawnId, laneIndex, true,
                        comboToSpawn.ComboId, worldPos, null, true );
                }

                if (comboToSpawn.Type == BattleComboType.Trap) {
                    // Combo traps are looked up by ComboId rather than SpawnId, have no owner and
                    // lane -1, and are moved to worldPos only when the combo uses world positions.
                    var trap = SpawnTrap( null, 0, comboToSpawn.ComboId );
  
                    if (comboToSpawn.UseWorldPos) {
                        trap.WorldPosition = worldPos;
                        trap.IsDirty = true;
                    }
                }
            }
        }

        /// <summary>
        /// Like SpawnHeroById but with no position handling and no Status check. The spawn event is
        /// flagged IsBoss, and player index -1 gives team -1.
        /// </summary>
        public void SpawnBoss(int playerIndex, int heroId, int laneIndex, Vector3D worldPos)
        {
            var heroStats = _heroesDict[heroId];

            IHero hero = null;
            if (string.IsNullOrEmpty( heroStats.HeroClass )) {
                hero = new Hero( heroStats );
            }
            else {
                var type = Type.GetType( "PrileTia.Endgods.BattleLogic.Heroes." + heroStats.HeroClass );

                hero = (IHero)Activator.CreateInstance( type, heroStats );
            }

            var team = -1;
            if (playerIndex != -1) {
                team = Players[playerIndex].TeamIndex;
            }

            hero.Init( UniqueIndex, team, playerIndex, laneIndex, this );

            ActiveHeroes.Add( hero );

            var spawnSucceedEvent = new BattleHeroSpawnSucceedEventArgs {
                HeroId = (ushort)heroId,
                PlayerIndex = playerIndex,
                LaneIndex = (byte)laneIndex,
                UniqueId = UniqueIndex,
                IsBoss = true,
                Position = hero.WorldPosition
            };
            BattleHeroSpawnSucceed?.Invoke( this, spawnSucceedEvent );

            UniqueIndex++;
        }

        /// <summary>
        /// Creates a trap from its info and registers it. An unknown trapId logs a warning and
        /// returns null. An empty ClassName builds the base Trap; other names are resolved inside
        /// the Traps namespace.
        /// </summary>
        public ITrap SpawnTrap( IHero owner, byte attackIndex, int trapId, int laneIndex = -1 ) {
            TrapInfo info;
            if (!_trapsDict.TryGetValue( trapId, out info )) {
                Logger.WarnFormat( "SpawnTrap({0}) - TrapId not found!", trapId );
                return null;
            }

            var typeName = info.ClassName;

            if (string.IsNullOrEmpty( typeName )) typeName = "Trap";

            var type = Type.GetType( "PrileTia.Endgods.BattleLogic.Traps." + typeName );

            var trap = (ITrap)Activator.CreateInstance( type, info );

            trap.Init( UniqueIndex, owner, attackIndex, laneIndex );
            
            ActiveTraps.Add( trap );

            // The spawn event reads the owner's id and player index and the trap's position after
            // Init.
            var spawnEvent = new BattleTrapSpawnedEventArgs {
                LaneIndex = (byte)laneIndex,
                OwnerId = owner.UniqueId,
                PlayerIndex = owner.PlayerIndex,
                UniqueId = UniqueIndex,
                TrapId = (ushort)trapId,
                WorldPos = trap.WorldPosition
            };
            
            BattleTrapSpawned?.Invoke( this, spawnEvent );
            
            UniqueIndex++;

            return trap;
        }

        /// <summary>
        /// Creates a projectile of the class named in its stats (Projectile when empty),
        /// initialises it, reports it and only then adds it to ActiveProjectiles. An unknown
        /// projectileId throws from the dictionary lookup.
        /// </summary>
        public IProjectile SpawnProjectile(IHero owner, byte attackIndex, int projectileId,
            List<IHero> targets = null, int laneIndex = -1, Vector3D worldPos = default(Vector3D)) {
            var projectileStats = _projectilesDict[projectileId];

            var name = projectileStats.Class;

            if (string.IsNullOrEmpty( name )) name = "Projectile";

            var type = Type.GetType( "PrileTia.Endgods.BattleLogic.Projectiles." + name );

            var projectile = (IProjectile)Activator.CreateInstance( type, projectileStats );

            Debug.Assert( projectile != null );

            projectile.Init( UniqueIndex, owner, attackIndex, targets, laneIndex, worldPos );

            // Targets are reported by UniqueId, or as null when there are none.
            var targetIds = (targets != null) ? targets.ConvertAll( h => h.UniqueId ) : null;
            var targetPos = default(Vector3D);

            // TargetPosition is the area projectile's own target, the given worldPos for
            // direction-following projectiles, and the default vector for every other kind.
            if (projectile is AoeProjectile) {
                targetPos = (projectile as AoeProjectile).TargetPosition;
            }
            
            if (projectile is DirectionFollowProjectile) {
                targetPos = worldPos;
            }

            var spawnEvent = new BattleProjectileSpawnedEventArgs {
                ProjectileTypeId = (ushort)projectileId,
                UniqueId = UniqueIndex,
                OwnerId = owner.UniqueId,
                TargetIds = targetIds,
                PlayerIndex = owner.PlayerIndex,
                LaneIndex = (byte)projectile.LaneIndex,
                IsOnLane = projectile.IsOnLane,
                WorldPosition = projectile.WorldPos,
                TargetPosition = targetPos
            };
            
            BattleProjectileSpawned?.Invoke( this, spawnEvent );

            ActiveProjectiles.Add( projectile );

            UniqueIndex++;

            return projectile;
        }

        /// <summary>
        /// Sets the flag and notifies listeners. Simulate skips all battle logic while IsPaused is
        /// true, but the combo intro countdown still runs and can clear it.
        /// </summary>
        public void Pause(bool isPaused) {
            IsPaused = isPaused;
            if (BattlePaused != null) {
                BattlePaused( this, new BattlePausedEventArgs {IsPaused = isPaused} );
            }
        }

        /// <summary>
        /// Ends the match for a leaving player, and does nothing at all when BattleEnded has no
        /// handler. A started single-player match ends with QuitLocal; a started multiplayer match
        /// makes the leaver lose and every other player win. A match still in Create reports
        /// Invalid without changing Status, and any other status is ignored.
        /// </summary>
        public void Quit(byte playerIndex) {
            if (BattleEnded != null) {
                if (Status == MatchStatus.Started) {
                    Status = MatchStatus.Ended;
                    if (IsSingleplayer) {
                        BattleEnded( this, new BattleEndedEventArgs {
                            PlayerIndex = playerIndex,
                            Result = BattleResult.QuitLocal
                        } );
                    }
                    else {
                        BattleEnded( this, new BattleEndedEventArgs {
                            PlayerIndex = playerIndex,
                            Result = BattleResult.Lose,
                            Duration = _timeSinceBattleStart
                        } );
                        foreach (var player in Players) {
                            if (player.PlayerIndex != playerIndex) {
                                BattleEnded( this, new BattleEndedEventArgs {
                                    PlayerIndex = player.PlayerIndex,
                                    Result = BattleResult.Win,
                                    WinningTeam = (byte)player.TeamIndex,
                                    Duration = _timeSinceBattleStart
                                } );
                            }
                        }
                    }
                }
                else if (Status == MatchStatus.Create) {
                    BattleEnded( this, new BattleEndedEventArgs {
                        PlayerIndex = playerIndex,
                        Result = BattleResult.Invalid
                    } );
                }
            }
        }

        /// <summary>
        /// Excludes paused ticks; this is the Duration reported in end events.
        /// </summary>
        public float GetTimeSinceBattleStart() {
            return _timeSinceBattleStart;
        }

        public float GetTimeSinceBattleStartWithPause() {
            return _timeSinceBattleStartWithPause;
        }

        /// <summary>
        /// Clears every battle object and drops the map, so Init must run again before the match is
        /// reused.
        /// </summary>
        public void Destroy() {
            CleanUp();
            _map = null;
        }

        /// <summary>
        /// Restores every player's health and mana to their starting values and zeroes all
        /// cooldowns. It then destroys every live object and clears both the live and pending
        /// lists, so no removal left over from a tick is processed later.
        /// </summary>
        private void CleanUp() {
            for (int i = 0 ; i < Players.Count ; i++) {
                Players[i].CurrentHealth = Players[i].InitialHealth;
                Players[i].CurrentMana = Players[i].InitialMana;

                for (int j = 0 ; j < Players[i].Cooldown.Count ; j++) {
                    Players[i].Cooldown[j] = 0;
                }

                for (int j = 0 ; j < Players[i].ComboCooldown.Count ; j++) {
                    Players[i].ComboCooldown[j] = 0;
                }
            }

            foreach (var projectile in ActiveProjectiles) {
                projectile.Destroy();
            }

            ActiveProjectiles.Clear();
            ProjectilesToBeRemoved.Clear();
            foreach (var hero in ActiveHeroes) {
                hero.Destroy();
            }

            ActiveHeroes.Clear();
            HeroesToBeRemoved.Clear();
            foreach (var trap in ActiveTraps) {
                trap.Remove();
            }

            ActiveTraps.Clear();
            TrapsToBeRemoved.Clear();
        }

        /// <summary>
        /// Zeroes the ready counter and both timers, clears the battle and raises BattleReset.
        /// Status, UniqueIndex, the map and each player's IsReady are left unchanged; Init is what
        /// sets UniqueIndex back to 1.
        /// </summary>
        public void Reset() {
            _readyPlayersCount = 0;
            _timeSinceBattleStart = 0;
            _timeSinceBattleStartWithPause = 0;
            CleanUp();
            if (BattleReset != null) {
                BattleReset( this, new BattleResetEventArgs() );
            }
        }

        /// <summary>
        /// The relay methods below only package their arguments into the matching args type and
        /// raise the callback when a handler is set.
        /// </summary>
        public void RaiseEffectAppliedEvent(ushort targetId, ushort heroId, ushort attackIndex, ushort effectIndex,
            ushort attackerUniqueId) {
            if (BattleEffectApplied != null) {
                var e = new BattleEffectAppliedEventArgs {
                    TargetId = targetId,
                    OriginHeroId = heroId,
                    OriginAttackIndex = attackIndex,
                    OriginEffectIndex = effectIndex,
                    AttackerUniqueId = attackerUniqueId
                };

                BattleEffectApplied( this, e );
            }
        }

        public void RaiseEffectRemovedEvent(IHero target, BattleSkillEffectType type) {
            if (BattleEffectRemoved != null) {
                BattleEffectRemoved( this, new BattleEffectRemovedEventArgs {
                    TargetId = target.UniqueId, Type = type,
                    SpeedMultiplier = target.SpeedMultiplier
                } );
            }
        }

        /// <summary>
        /// The attacker fields, including the immunity flag, are filled only when an attacker is
        /// given; otherwise they keep their default values.
        /// </summary>
        public void RaiseHeroHitEvent(ushort targetId, int damage, IHero attacker = null, byte attackIndex = 0,
            bool isImmunity = false) {
            var e = new BattleHeroHitEventArgs {
                Damage = damage,
                UniqueId = targetId,
            };

            if (attacker != null) {
                e.AttackerUniqueId = attacker.UniqueId;
                e.AttackerHeroId = attacker.Stats.HeroId;
                e.AttackIndex = attackIndex;
                e.IsImmunity = isImmunity;
            }

            BattleHeroHit?.Invoke( this, e );
        }

        /// <summary>
        /// These callbacks are settable delegate properties, not C# events: assigning with =
        /// replaces any earlier handler, and outside code may invoke or clear them. Every raise
        /// site in this class checks for null first.
        /// </summary>
        public EventHandler<BattleHeroSpawnSucceedEventArgs> BattleHeroSpawnSucceed { get; set; }

        public EventHandler<BattleHeroSpawnFailedEventArgs> BattleHeroSpawnFailed { get; set; }

        public EventHandler<BattleHeroUpdateEventArgs> BattleHeroUpdated { get; set; }

        public EventHandler<BattleReadyEventArgs> BattleReady { get; set; }

        public EventHandler<BattleStartedEventArgs> BattleStarted { get; set; }

        public EventHandler<BattlePausedEventArgs> BattlePaused { get; set; }

        public EventHandler<BattleEndedEventArgs> BattleEnded { get; set; }

        public EventHandler<BattleResetEventArgs> BattleReset { get; set; }

        public EventHandler<BattleMatchUpdateEventArgs> BattleUpdated { get; set; }

        public EventHandler<BattleObjectRemovedEventArgs> BattleObjectRemoved { get; set; }

        public EventHandler<BattleProjectileSpawnedEventArgs> BattleProjectileSpawned { get; set; }

        public EventHandler<BattleProjectileUpdateEventArgs> BattleProjectileUpdated { get; set; }

        public EventHandler<BattleTrapUpdateEventArgs> BattleTrapUpdated { get; set; }

        public EventHandler<BattleProjectileHitEventArgs> BattleProjectileHit { get; set; }

        public EventHandler<BattleEffectAppliedEventArgs> BattleEffectApplied { get; set; }

        public EventHandler<BattleEffectRemovedEventArgs> BattleEffectRemoved { get; set; }

        public EventHandler<BattleHeroStateChangeEventArgs> BattleHeroStateChanged { get; set; }

        public EventHandler<BattleTrapSpawnedEventArgs> BattleTrapSpawned { get; set; }

        public EventHandler<BattleArtifactHitEventArgs> BattleArtifactHit { get; set; }

        public EventHandler<BattleHeroHitEventArgs> BattleHeroHit { get; set; }

        public EventHandler<MatchSyncDataArgs> MatchSync { get; set; }

        public EventHandler<BattleHeroPlayerIndexChangedArgs> BattleHeroPlayerIndexChanged { get; set; }

        public void RaisePlayerIndexChangedEvent(IHero hero, int oldIndex, int newIndex) {
            if (BattleHeroPlayerIndexChanged != null) {
                BattleHeroPlayerIndexChanged( this, new BattleHeroPlayerIndexChangedArgs {
                    UniqueId = hero.UniqueId,
                    NewPlayerIndex = newIndex,
                    OldPlayerIndex = oldIndex
                } );
            }
        }

        public void RaiseHeroStateChangeEvent(ushort uniqueId, HeroStatus nextState, byte attackIndex,
            float lanePos, Vector3D direction) {
            if (BattleHeroStateChanged != null) {
                BattleHeroStateChanged( this, new BattleHeroStateChangeEventArgs {
                    CurrentState = nextState, UniqueId = uniqueId, AttackIndex = attackIndex, LanePos = lanePos,
                    Direction = direction
                } );
            }
        }

        public void RaiseProjectileHitEvent(uint uniqueId, ProjectileStats stats) {
            if (BattleProjectileHit != null) {
                BattleProjectileHit( this,
                    new BattleProjectileHitEventArgs { UniqueId = uniqueId, TypeId = (ushort)stats.ProjectileId } );
            }
        }

        public void RaiseArtifactHitEvent(int teamIndex, int playerIndex, int laneIndex, int damage) {
            if (BattleArtifactHit != null) {
                BattleArtifactHit( this, new BattleArtifactHitEventArgs {
                    Damage = damage,
                    TeamIndex = (byte)teamIndex,
                    LaneIndex = (byte)laneIndex,
                    PlayerIndex = playerIndex
                } );
            }
        }

        /// <summary>
        /// Builds a full snapshot of every live hero, trap and projectile, with ids narrowed to the
        /// widths used in the sync messages. Projectiles carry no position here, while traps carry
        /// their world position.
        /// </summary>
        public MatchSyncDataArgs GetMatchSyncData() {
            var syncDataArgs = new MatchSyncDataArgs();

            foreach (var hero in ActiveHeroes) {
                syncDataArgs.Heroes.Add( new MatchSyncDataArgs.Hero {
                    HeroId = (ushort)hero.Stats.HeroId, PlayerIndex = (short)hero.PlayerIndex,
                    LaneIndex = (byte)hero.LaneIndex,
                    UniqueId = hero.UniqueId, State = hero.CurrentState
                } );
            }

            foreach (var trap in ActiveTraps) {
                syncDataArgs.Traps.Add( new MatchSyncDataArgs.Trap {
                    UniqueId = (ushort)trap.UniqueId, TrapId = (ushort)trap.Info.TrapId,
                    PlayerIndex = (short)trap.PlayerIndex,
                    WorldPos = trap.WorldPosition
                } );
            }

            foreach (var projectile in ActiveProjectiles) {
                syncDataArgs.Projectiles.Add( new MatchSyncDataArgs.Projectile {
                    UniqueId = (ushort)projectile.UniqueId, PlayerIndex = (short)projectile.PlayerIndex,
                    ProjectileId = (ushort)projectile.Stats.ProjectileId
                } );
            }

            return syncDataArgs;
        }
    }
}
