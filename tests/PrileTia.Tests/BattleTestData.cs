using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PrileTia.Endgods.BattleLogic;
using PrileTia.Endgods.BattleLogic.Heroes;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Domain.Battle;
using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.Domain.HeroInfo;

namespace PrileTia.Tests
{
    /// <summary>
    /// Small battle data built in code, and the steps that drive a local match: straight lanes 50
    /// units long along +Z (player 0 walks from z 0 to 50, player 1 back), artifacts 2 units past
    /// each end, and the artifact hero 999 the match spawns on Ready.
    /// </summary>
    internal static class BattleTestData
    {
        public const float Tick = 0.05f;

        public static HeroSkillStats Skill(string className, int damage, BattleAttackType type = BattleAttackType.Melee,
            float range = 2f, BattleTargetFilter target = BattleTargetFilter.Enemy,
            BattleTargetLaneFilter lane = BattleTargetLaneFilter.Same)
        {
            return new HeroSkillStats
            {
                ClassName = className, Damage = damage, Type = type, TargetType = target, LaneFilterType = lane,
                Range = range, CycleLength = 1f, Hits = new List<float> { 0.5f }, CosArc = -1f,
                SortCond = BattleSortCondition.Distance
            };
        }

        /// <summary>
        /// A walking unit: melee against heroes, and a melee of the artifact type against the
        /// enemy's artifact at the end of its lane.
        /// </summary>
        public static HeroStats Fighter(int id, int health, int damage, int artifactDamage, float speed = 10f)
        {
            var stats = new HeroStats
            {
                HeroId = id, Health = health, Mana = 2, Speed = speed, Recharge = 1f, CollisionRadius = 1f,
                SpawnClass = "Spawn", MoveClass = "Move", AttackClass = "Attack", IdleClass = "Idle",
                SpawnDuration = 0.2f, DeathDuration = 0.5f
            };
            stats.Skills.Add(Skill("Melee", damage));
            stats.Skills.Add(Skill("Melee", artifactDamage, BattleAttackType.Artifact, 3f));
            return stats;
        }

        /// <summary>
        /// A unit that only idles where it is put: a target, or the owner of traps and skills.
        /// </summary>
        public static HeroStats Dummy(int id, int health = 100, params HeroSkillStats[] skills)
        {
            var stats = new HeroStats
            {
                HeroId = id, Health = health, Mana = 2, Recharge = 1f, CollisionRadius = 1f, IdleClass = "Idle",
                DeathDuration = 0.5f
            };
            stats.Skills.AddRange(skills);
            return stats;
        }

        public static MapInfo Map(int lanes)
        {
            var paths = new List<PathInfo>();
            var artifacts = new List<ArtifactInfo>();
            for (int lane = 0; lane < lanes; lane++)
            {
                float x = lane * 10;
                paths.Add(new PathInfo { PlayerIndex = 0, LaneIndex = lane,
                    Waypoints = new[] { new Vector3D(x, 0, 0), new Vector3D(x, 0, 25), new Vector3D(x, 0, 50) } });
                paths.Add(new PathInfo { PlayerIndex = 1, LaneIndex = lane,
                    Waypoints = new[] { new Vector3D(x, 0, 50), new Vector3D(x, 0, 0) } });
                artifacts.Add(new ArtifactInfo { PlayerIndex = 0, LaneIndex = lane, Position = new Vector3D(x, 0, -2) });
                artifacts.Add(new ArtifactInfo { PlayerIndex = 1, LaneIndex = lane, Position = new Vector3D(x, 0, 52) });
            }
            return new MapInfo { Id = 1, PlayerCount = 2, LaneCount = lanes, Paths = paths.ToArray(), Artifacts = artifacts.ToArray() };
        }

        /// <summary>
        /// A match initialised on the test map, its data holding the given heroes and the artifact
        /// hero 999. Players are not added yet.
        /// </summary>
        public static Match NewMatch(IEnumerable<HeroStats> heroes, int lanes = 1, Dictionary<int, TrapInfo> traps = null,
            Dictionary<int, ComboInfo> combos = null, bool singleplayer = false, Dictionary<int, ProjectileStats> projectiles = null)
        {
            var heroesDict = new Dictionary<int, HeroStats>
            {
                { 999, new HeroStats { HeroId = 999, Health = 1, CollisionRadius = 1f, Invisibility = BattleAttackType.Unblockable } }
            };
            foreach (var hero in heroes)
                heroesDict[hero.HeroId] = hero;

            var match = new Match(heroesDict, combos ?? new Dictionary<int, ComboInfo>(),
                projectiles ?? new Dictionary<int, ProjectileStats>(), traps ?? new Dictionary<int, TrapInfo>());
            match.Init(singleplayer, Map(lanes));
            return match;
        }

        /// <summary>
        /// Adds player 0 (team 0) and player 1 (team 1, or the team given) with these decks,
        /// readies both and so starts the battle.
        /// </summary>
        public static void Start(Match match, List<HeroStats> deck0, List<HeroStats> deck1, int health = 100, int mana = 10, int team1 = 1)
        {
            match.AddPlayer(0, health, mana, deck0, new List<ComboInfo>());
            match.AddPlayer(team1, health, mana, deck1, new List<ComboInfo>());
            match.Ready(0);
            match.Ready(1);
        }

        /// <summary>
        /// A started two-player match with nobody's deck in use, for placing heroes by hand.
        /// </summary>
        public static Match Arena(int lanes, Dictionary<int, TrapInfo> traps, params HeroStats[] heroes)
        {
            var match = NewMatch(heroes, lanes, traps);
            Start(match, new List<HeroStats>(), new List<HeroStats>());
            return match;
        }

        /// <summary>
        /// Puts a hero of the given id on a player's lane at a fraction of the path.
        /// </summary>
        public static IHero Place(Match match, int playerIndex, int heroId, float lanePos, int lane = 0)
        {
            var hero = match.SpawnHeroById(playerIndex, heroId, lane);
            hero.SetPosition(lanePos);
            return hero;
        }

        /// <summary>
        /// Simulates in fixed ticks, with one regen step per second as the game's caller does, until
        /// the time is up or the battle has ended. The step runs before each tick.
        /// </summary>
        public static void Run(Match match, float seconds, Action<float> step = null)
        {
            float time = 0f, regen = 0f;
            while (time < seconds && match.Status != MatchStatus.Ended)
            {
                if (step != null)
                    step(time);
                match.Simulate(Tick);
                time += Tick;
                regen += Tick;
                if (regen >= 1f)
                {
                    regen -= 1f;
                    match.PlayerRegen();
                }
            }
        }

        /// <summary>
        /// Every event a match raises, in order, with the battle time it was raised at.
        /// </summary>
        public class EventLog
        {
            public readonly List<EventArgs> Events = new List<EventArgs>();
            public readonly List<float> Times = new List<float>();

            public EventLog(Match match)
            {
                EventHandler<EventArgs> add = (s, e) => { Events.Add(e); Times.Add(match.GetTimeSinceBattleStart()); };
                match.BattleHeroSpawnSucceed += (s, e) => add(s, e);
                match.BattleHeroSpawnFailed += (s, e) => add(s, e);
                match.BattleHeroStateChanged += (s, e) => add(s, e);
                match.BattleHeroHit += (s, e) => add(s, e);
                match.BattleArtifactHit += (s, e) => add(s, e);
                match.BattleObjectRemoved += (s, e) => add(s, e);
                match.BattleTrapSpawned += (s, e) => add(s, e);
                match.BattleEnded += (s, e) => add(s, e);
            }

            public List<T> Of<T>() where T : EventArgs
            {
                return Events.OfType<T>().ToList();
            }

            public List<float> TimesOf<T>(Func<T, bool> which) where T : EventArgs
            {
                var times = new List<float>();
                for (int i = 0; i < Events.Count; i++)
                {
                    var e = Events[i] as T;
                    if (e != null && which(e))
                        times.Add(Times[i]);
                }
                return times;
            }
        }

        /// <summary>
        /// Runs the body under the invariant culture and puts the caller's culture back.
        /// </summary>
        public static void Invariant(Action body)
        {
            var previous = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                body();
            }
            finally
            {
                CultureInfo.CurrentCulture = previous;
            }
        }
    }
}
