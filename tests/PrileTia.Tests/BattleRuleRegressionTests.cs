using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PrileTia.Endgods.BattleLogic;
using PrileTia.Endgods.BattleLogic.Heroes;
using PrileTia.Endgods.BattleLogic.Skills;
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
    /// charger's reach, the end of a quit match, projectiles on a long frame, the end of a pull,
    /// skill uses, hit marks and projectile counts, and teammates in a team match.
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

        /// <summary>
        /// A pull holds its target stunned while it draws it 0.1 of the owner's lane ahead of the
        /// owner; when its duration ends the target goes on.
        /// </summary>
        [Fact]
        public void Pull_AtTheEndOfItsDuration_LetsTheTargetGoOn()
        {
            var match = Arena(1, null, Dummy(1), Dummy(2));
            var owner = Place(match, 0, 1, 0.5f);
            var target = Place(match, 1, 2, 0.2f);
            Run(match, 0.1f);

            target.ApplySkillEffect(owner, 0, 0, new SkillEffectStats { ClassName = "Pull", Type = BattleSkillEffectType.Pull, Damage = 100, Duration = 1f });
            Assert.Equal(HeroStatus.Stun, target.CurrentState);
            Run(match, 1.5f);

            Assert.InRange(target.LanePosition, 0.38f, 0.42f);
            Assert.Equal(HeroStatus.Idle, target.CurrentState);
        }

        /// <summary>
        /// Each cast is one use: with MaxUses 2, Chomp swallows the nearest enemy, and once it has
        /// died, the next one.
        /// </summary>
        [Fact]
        public void Chomp_ACastWithACaptive_UsesOneOfMaxUses()
        {
            var chomp = Skill("Chomp", -100, range: 3f);
            chomp.MaxUses = 2;
            var oni = Dummy(1, 100, chomp);
            oni.AttackClass = "Attack";
            var match = Arena(1, null, oni, Dummy(2));
            Place(match, 0, 1, 0.5f);
            var first = Place(match, 1, 2, 0.5f);
            var second = Place(match, 1, 2, 0.46f);

            Run(match, 3f);

            Assert.Equal(new[] { 0, 0 }, new[] { first.Health, second.Health });
        }

        /// <summary>
        /// A jump strikes at each hit mark of its cycle, not only when the cycle ends.
        /// </summary>
        [Fact]
        public void Jump_HitsAtItsHitMark_WithinTheCycle()
        {
            var jumpStats = Skill("Jump", -10);
            jumpStats.Extra = new Hashtable { { "Range", 3 } };
            var match = Arena(1, null, Dummy(1), Dummy(2));
            var owner = Place(match, 0, 1, 0.5f);
            var target = Place(match, 1, 2, 0.5f);
            var jump = new Jump();
            jump.Setup(0, jumpStats, owner);

            jump.Enter();
            for (float time = 0; time < 0.75f; time += Tick)
                jump.Simulate(Tick);

            Assert.Equal(90, target.Health);
        }

        /// <summary>
        /// At a projectile hit mark the combo fires all of its ProjectileAmount at 30 frames a second.
        /// </summary>
        [Fact]
        public void Helsing2ComboRange_FiresEveryProjectileOfAHitMark()
        {
            var combo = Skill("Helsing2ComboRange", -10, range: 5f);
            combo.SpawnType = BattleSpawnType.Projectile;
            combo.SpawnId = 1;
            combo.Extra = new Hashtable { { "ProjectileCycleLenght", 1f }, { "Hits", new List<float> { 0.5f } }, { "Range", 20f }, { "ProjectileAmount", 3 } };
            var projectiles = new Dictionary<int, ProjectileStats>
            {
                { 1, new ProjectileStats { ProjectileId = 1, Class = "Projectile", Speed = 1f, CollisionRadius = 1f, MaxHits = 1 } }
            };
            var match = NewMatch(new[] { Dummy(1, 100, combo), Dummy(2) }, projectiles: projectiles);
            Start(match, new List<HeroStats>(), new List<HeroStats>());
            var owner = Place(match, 0, 1, 0.5f);
            for (int i = 0; i < 3; i++)
                Place(match, 1, 2, 0.55f + i * 0.05f);
            var skill = new Helsing2ComboRange();
            skill.Setup(0, combo, owner);

            Assert.True(skill.WantsExecute());
            skill.Enter();
            for (int frame = 0; frame < 24; frame++)
                skill.Simulate(1 / 30f);

            Assert.Equal(3, match.ActiveProjectiles.Count);
        }

        /// <summary>
        /// In a team match the other player's hero is an enemy only on the other team: Possess and
        /// the artifact trap take it then, and pass over a teammate.
        /// </summary>
        [Fact]
        public void TeamMatch_EnemyFilters_PassOverATeammateOfAnotherPlayer()
        {
            var info = new TrapInfo { TrapId = 61, ClassName = "ArtifactTrap", IsCountBased = true, TargetCount = 1, CollisionRadius = 2f };
            foreach (int secondTeam in new[] { 0, 1 })
            {
                var match = NewMatch(new[] { Dummy(1, 100, Skill("Melee", -10)), Dummy(2) }, traps: new Dictionary<int, TrapInfo> { { 61, info } });
                Start(match, new List<HeroStats>(), new List<HeroStats>(), team1: secondTeam);
                var owner = Place(match, 0, 1, 0.5f);
                var other = Place(match, 1, 2, 1f);
                var possess = new Possess();
                possess.Setup(0, Skill("Possess", -10, range: 30f), owner);

                Assert.Equal(secondTeam == 1, possess.WantsExecute());

                var trap = match.SpawnTrap(owner, 0, 61, 0);
                trap.LaneIndex = 0;
                Run(match, 0.5f);
                Assert.Equal(secondTeam == 1 ? 90 : 100, other.Health);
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
