using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PrileTia.Endgods.BattleLogic;
using PrileTia.Endgods.BattleLogic.Heroes;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Domain.Battle;
using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.Domain.HeroInfo;
using Xunit;
using static PrileTia.Tests.BattleTestData;

namespace PrileTia.Tests
{
    /// <summary>
    /// Regression tests for battle rules that once went wrong: trap timing and counts, a dead
    /// charger's reach, the end of a quit match, projectiles on a long frame.
    /// </summary>
    public class BattleRuleRegressionTests
    {
        /// <summary>
        /// With Extra, the trap hits at each listed fraction of its cycle: 0.25 s and 0.5 s here.
        /// </summary>
        [Fact]
        public void MultiHitTrap_WithExtra_HitsAtTheListedTimes()
        {
            var info = new TrapInfo { TrapId = 60, ClassName = "MultiHitTrap", Duration = 2f, CollisionRadius = 1f,
                Extra = new Hashtable { { "CycleLength", 1f }, { "Hits", new List<float> { 0.25f, 0.5f } } } };
            var match = Arena(1, new Dictionary<int, TrapInfo> { { 60, info } }, Dummy(1, 100, Skill("Melee", -10)), Dummy(2));
            var owner = Place(match, 0, 1, 0.5f);
            var target = Place(match, 1, 2, 0.5f);
            var log = new EventLog(match);

            match.SpawnTrap(owner, 0, 60);
            Run(match, 2.5f);

            var hitTimes = log.TimesOf<BattleHeroHitEventArgs>(e => e.UniqueId == target.UniqueId);
            Assert.Equal(2, hitTimes.Count);
            Assert.InRange(hitTimes[0], 0.25f, 0.25f + 2 * Tick);
            Assert.InRange(hitTimes[1], 0.5f, 0.5f + 2 * Tick);
            Assert.Equal(80, target.Health);
        }

        /// <summary>
        /// A count-based trap on the owner's artifact hits two heroes at once, which passes its
        /// TargetCount of 1, so it leaves the battle.
        /// </summary>
        [Fact]
        public void ArtifactTrap_CountBased_RemovedOnceItsHitsPassTargetCount()
        {
            var info = new TrapInfo { TrapId = 61, ClassName = "ArtifactTrap", IsCountBased = true, TargetCount = 1, CollisionRadius = 2f };
            var match = Arena(1, new Dictionary<int, TrapInfo> { { 61, info } }, Dummy(1, 100, Skill("Melee", -10)), Dummy(2));
            var owner = Place(match, 0, 1, 0.5f);
            var first = Place(match, 1, 2, 1f);
            var second = Place(match, 1, 2, 1f);
            var log = new EventLog(match);

            var trap = match.SpawnTrap(owner, 0, 61, 0);
            trap.LaneIndex = 0;
            Assert.Equal(new Vector3D(0, 0, -2), trap.WorldPosition);
            Run(match, 0.5f);

            Assert.Equal(new[] { 90, 90 }, new[] { first.Health, second.Health });
            Assert.DoesNotContain(trap, match.ActiveTraps);
            Assert.Contains(log.Of<BattleObjectRemovedEventArgs>(), e => e.Type == BattleObjectType.Trap && e.UniqueId == trap.UniqueId);
        }

        /// <summary>
        /// The dead charger runs up its lane and strikes a hero standing 2.5 units to the side:
        /// inside the skill's range of 3, though their collision circles never touch.
        /// </summary>
        [Fact]
        public void ChargeOnDeath_HitsATargetWithinRange()
        {
            var charge = Skill("ChargeOnDeath", -30, range: 3f);
            charge.ChargeSpeed = 10f;
            var charger = Dummy(1, 50, charge);
            charger.DeathClass = "Attack";
            var match = Arena(1, null, charger, Dummy(2));
            var owner = Place(match, 0, 1, 0.5f);
            var target = Place(match, 1, 2, 0.5f);
            target.WorldPosition = new Vector3D(2.5f, 0, 30);
            var log = new EventLog(match);

            owner.OnHit(target, -50);
            Run(match, 3f);

            Assert.Contains(log.Of<BattleHeroStateChangeEventArgs>(), e => e.UniqueId == owner.UniqueId && e.CurrentState == HeroStatus.Dead);
            Assert.Contains(log.Of<BattleHeroHitEventArgs>(), e => e.UniqueId == target.UniqueId && e.AttackerUniqueId == owner.UniqueId && e.Damage == -30);
            Assert.Equal(70, target.Health);
        }

        /// <summary>
        /// A half-second frame carries the arrow (speed 14) and the fireball (speed 10) past a
        /// target 3 units away; the step stops at the target point, so both still land.
        /// </summary>
        [Fact]
        public void Projectiles_ALongFrame_StopsAtTheTargetPointAndHits()
        {
            var projectiles = new Dictionary<int, ProjectileStats>
            {
                { 1, new ProjectileStats { ProjectileId = 1, Class = "Projectile", Speed = 14f, CollisionRadius = 1f, MaxHits = 1 } },
                { 2, new ProjectileStats { ProjectileId = 2, Class = "AoeProjectile", Speed = 10f, CollisionRadius = 2.5f } }
            };
            foreach (int projectileId in projectiles.Keys)
            {
                var match = NewMatch(new[] { Dummy(1, 100, Skill("Range", -10, range: 5f)), Dummy(2) }, projectiles: projectiles);
                Start(match, new List<HeroStats>(), new List<HeroStats>());
                var owner = Place(match, 0, 1, 0.5f);
                var target = Place(match, 1, 2, 0.5f);
                target.WorldPosition = new Vector3D(0, 0, 28);

                match.SpawnProjectile(owner, 0, projectileId, new List<IHero> { target });
                for (int i = 0; i < 4; i++)
                    match.Simulate(0.5f);

                Assert.Equal(90, target.Health);
                Assert.Empty(match.ActiveProjectiles);
            }
        }

        [Fact]
        public void Quit_InMultiplayer_WinnerCarriesWinningTeamAndDuration()
        {
            var match = NewMatch(new HeroStats[0]);
            var log = new EventLog(match);
            Start(match, new List<HeroStats>(), new List<HeroStats>());
            Run(match, 1f);

            match.Quit(0);

            var ends = log.Of<BattleEndedEventArgs>();
            Assert.Equal(2, ends.Count);
            var winner = ends.Single(e => e.Result == BattleResult.Win);
            Assert.Equal(1, winner.PlayerIndex);
            Assert.Equal(1, winner.WinningTeam);
            Assert.True(match.GetTimeSinceBattleStart() > 0.9f);
            Assert.All(ends, e => Assert.Equal(match.GetTimeSinceBattleStart(), e.Duration));
            Assert.Equal(MatchStatus.Ended, match.Status);
        }
    }
}
