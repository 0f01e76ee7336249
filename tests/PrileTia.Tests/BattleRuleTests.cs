/*
 * Checks the battle rules on small matches that BattleTestData builds in code. Each test makes its
 * own arena or match, places heroes at fractions of a lane path, then calls the battle code
 * directly and asserts on the results and raised events: skill targeting, OnHit, Simulate, Spawn,
 * SpawnCombo, path lookups, the binary codec, vector helpers and ISO 8601 text. The Targets helper
 * is the single entry for targeting, so every targeting test goes through the same
 * Setup-then-FindTargets order. No state is shared between tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using PrileTia.Endgods.BattleLogic;
using PrileTia.Endgods.BattleLogic.Heroes;
using PrileTia.Endgods.BattleLogic.Skills;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Domain.Battle;
using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.Domain.HeroInfo;
using PrileTia.Endgods.Util;
using Xunit;
using static PrileTia.Tests.BattleTestData;

namespace PrileTia.Tests
{
    /// <summary>
    /// The rules the jobs rest on: targeting, damage and death, spawn costs, lane paths, combos,
    /// the binary codec and the vector maths of the skills.
    /// </summary>
    public class BattleRuleTests
    {
        /// <summary>
        /// Setup with skill index 0, the stats and the owner has to run before FindTargets, which
        /// reads that configuration; a plain GenericAttack is used when the test passes no skill of
        /// its own.
        /// </summary>
        static List<IHero> Targets(IHero owner, HeroSkillStats stats, GenericAttack skill = null)
        {
            skill = skill ?? new GenericAttack();
            skill.Setup(0, stats, owner);
            return skill.FindTargets();
        }

        #region Targeting

        [Fact]
        public void Targeting_TeamFilter_PicksBySide()
        {
            // On the 50-unit lane the owner at 0.5 stands at z 25, the ally at 0.52 at z 26, and
            // the enemy, walking back from z 50, at 0.48 is also at z 26, so both lie 1 unit away,
            // inside the default range of 2. The artifacts at z -2 and z 52 are far beyond that
            // range.
            var match = Arena(1, null, Dummy(1));
            var owner = Place(match, 0, 1, 0.5f);
            var ally = Place(match, 0, 1, 0.52f);
            var enemy = Place(match, 1, 1, 0.48f);

            Assert.Equal(new[] { enemy }, Targets(owner, Skill("GenericAttack", -1, target: BattleTargetFilter.Enemy)));
            Assert.Equal(new[] { ally }, Targets(owner, Skill("GenericAttack", -1, target: BattleTargetFilter.Ally)));
            Assert.Equal(new[] { owner }, Targets(owner, Skill("GenericAttack", -1, target: BattleTargetFilter.Self)));
            // All gives three: the owner, the ally and the enemy, all placed by this test.
            Assert.Equal(3, Targets(owner, Skill("GenericAttack", -1, target: BattleTargetFilter.All)).Count);
        }

        [Fact]
        public void Targeting_LaneFilter_PicksByLane_UnlessTheTargetSkipsLaneChecks()
        {
            // Hero 2 skips lane checks, so it can be taken by a Same-lane filter even from another
            // lane.
            var roamer = Dummy(2);
            roamer.NoLaneCheck = true;
            var match = Arena(2, null, Dummy(1), roamer);
            var owner = Place(match, 0, 1, 0.5f);
            var sameLane = Place(match, 1, 1, 0.48f);
            var otherLane = Place(match, 1, 1, 0.48f, 1);

            // Lane 1 lies at x 10, so the enemy there is about 10.05 units from the owner (10
            // across, 1 along); the range of 11 keeps the lane filter, not the distance, as the
            // deciding test.
            Assert.Equal(new[] { sameLane }, Targets(owner, Skill("GenericAttack", -1, range: 11f, lane: BattleTargetLaneFilter.Same)));
            Assert.Equal(new[] { otherLane }, Targets(owner, Skill("GenericAttack", -1, range: 11f, lane: BattleTargetLaneFilter.Different)));
            Assert.Equal(2, Targets(owner, Skill("GenericAttack", -1, range: 11f, lane: BattleTargetLaneFilter.All)).Count);

            // Placed on lane 1 like otherLane, yet it still passes the Same filter because its
            // stats set NoLaneCheck.
            var roaming = Place(match, 1, 2, 0.48f, 1);
            Assert.Contains(roaming, Targets(owner, Skill("GenericAttack", -1, range: 11f, lane: BattleTargetLaneFilter.Same)));
        }

        /// <summary>
        /// A hero hidden from melee is skipped by melee and taken by range; artifacts, hidden from
        /// all but the artifact type, are taken only by artifact attacks, which skip plain heroes.
        /// </summary>
        [Fact]
        public void Targeting_Invisibility_HidesFromCoveredAttackTypes()
        {
            var hidden = Dummy(2);
            hidden.Invisibility = BattleAttackType.Melee;
            var match = Arena(1, null, Dummy(1), hidden);
            // The owner at 0.96 stands at z 48, and enemies at 0.02 stand at z 49; player 1's
            // artifact sits at z 52, 4 units away, which is just within the range of 4 used below.
            var owner = Place(match, 0, 1, 0.96f);
            var visible = Place(match, 1, 1, 0.02f);
            var ghost = Place(match, 1, 2, 0.02f);
            // The artifact hero is not placed by the test, so it is taken from the active heroes
            // by its type and owner.
            var artifact = match.ActiveHeroes.OfType<Artifact>().Single(a => a.PlayerIndex == 1);

            Assert.Equal(new[] { visible }, Targets(owner, Skill("GenericAttack", -1, BattleAttackType.Melee, 4f)));
            Assert.Equal(new[] { visible, ghost }, Targets(owner, Skill("GenericAttack", -1, BattleAttackType.Range, 4f)));
            var artifactTargets = Targets(owner, Skill("GenericAttack", -1, BattleAttackType.Artifact, 4f));
            Assert.Contains(artifact, artifactTargets);
            Assert.DoesNotContain(visible, artifactTargets);
        }

        /// <summary>
        /// Melee strikes one hero: the lowest TargetPriority, then the nearest.
        /// </summary>
        [Fact]
        public void Targeting_Melee_TakesOneTarget_ByPriorityThenDistance()
        {
            var favoured = Dummy(2);
            favoured.TargetPriority = -1;
            var match = Arena(1, null, Dummy(1), favoured);
            var owner = Place(match, 0, 1, 0.5f);
            // This decoy at 0.47 stands at z 26.5, 1.5 units off, while near at 0.48 stands 1 unit
            // off, so with equal priority the nearer one is picked.
            Place(match, 1, 1, 0.47f);
            var near = Place(match, 1, 1, 0.48f);

            Assert.Equal(new[] { near }, Targets(owner, Skill("Melee", -1), new Melee()));
            // Hero 2 at 0.465 stands at z 26.75, 1.75 units away and the farthest of the three,
            // yet its TargetPriority of -1 makes it win over the nearer heroes.
            var far = Place(match, 1, 2, 0.465f);
            Assert.Equal(new[] { far }, Targets(owner, Skill("Melee", -1), new Melee()));
        }

        #endregion

        #region Damage and death

        /// <summary>
        /// Damage is scaled by the attacker's multiplier and kept within 0 and full health; an
        /// immunity blocks a hit only when it covers every bit of the attack type.
        /// </summary>
        [Fact]
        public void Hit_DamageScaledAndClamped_ImmunityBlocksCoveredTypes()
        {
            var match = Arena(1, null, Dummy(1));
            var attacker = Place(match, 0, 1, 0.5f);
            var target = Place(match, 1, 1, 0.5f);
            var hits = new List<BattleHeroHitEventArgs>();
            // Hits are captured straight from the event, so the test can check the damage value
            // actually reported and the attacker id.
            match.BattleHeroHit += (s, e) => hits.Add(e);

            Assert.True(target.OnHit(attacker, 0, Skill("Melee", -30)));
            Assert.Equal(70, target.Health);
            attacker.DamageMultiplier = 2f;
            // With a multiplier of 2, -30 becomes -60 and health falls from 70 to 10; the reported
            // damage below is the scaled value.
            target.OnHit(attacker, 0, Skill("Melee", -30));
            Assert.Equal(10, target.Health);
            Assert.Equal(new[] { -30, -60 }, hits.Select(h => h.Damage));
            Assert.All(hits, h => Assert.Equal(attacker.UniqueId, h.AttackerUniqueId));
            attacker.DamageMultiplier = 1f;
            // A heal of 500 from 100 missing at most is clamped to full health, 100.
            target.OnHit(attacker, 0, Skill("Heal", 500, BattleAttackType.Heal));
            Assert.Equal(100, target.Health);

            target.CurrentImmunity = BattleAttackType.Melee;
            Assert.False(target.OnHit(attacker, 0, Skill("Melee", -30)));
            Assert.Equal(100, target.Health);
            Assert.True(hits.Last().IsImmunity);
            // Melee|Magical is not wholly covered by a Melee immunity, so the hit lands and health
            // drops from 100 to 70.
            Assert.True(target.OnHit(attacker, 0, Skill("Melee", -30, BattleAttackType.Melee | BattleAttackType.Magical)));
            Assert.Equal(70, target.Health);

            // Called with no skill, a raw -500 still clamps health at 0 rather than going
            // negative.
            target.OnHit(attacker, -500);
            Assert.Equal(0, target.Health);
        }

        [Fact]
        public void Death_AtZeroHealth_ReportedThenRemovedAfterDeathDuration()
        {
            var match = Arena(1, null, Dummy(1));
            var target = Place(match, 1, 1, 0.5f);
            var log = new EventLog(match);
            // One tick is needed first so the placed dummy reaches Idle before it is hit.
            match.Simulate(Tick);
            Assert.Equal(HeroStatus.Idle, target.CurrentState);

            // The target hits itself for its full health of 100; the state only turns Dead on the
            // next tick.
            target.OnHit(target, -100);
            match.Simulate(Tick);
            Assert.Equal(HeroStatus.Dead, target.CurrentState);
            Assert.Contains(log.Of<BattleHeroStateChangeEventArgs>(), e => e.UniqueId == target.UniqueId && e.CurrentState == HeroStatus.Dead);
            Assert.Contains(target, match.ActiveHeroes);

            // 0.6 seconds, 12 ticks, outlasts the 0.5-second DeathDuration the dummy was built
            // with.
            Run(match, 0.6f);
            Assert.DoesNotContain(target, match.ActiveHeroes);
            Assert.Contains(log.Of<BattleObjectRemovedEventArgs>(), e => e.Type == BattleObjectType.Hero && e.UniqueId == target.UniqueId);
        }

        #endregion

        #region Spawn costs

        [Fact]
        public void Spawn_CostsManaAndCooldown_RefusedWhenShortOrCooling()
        {
            var knight = Fighter(1, 100, -10, -1);
            knight.Mana = 4;
            var match = NewMatch(new[] { knight });
            var log = new EventLog(match);
            // The player starts with 10 mana and a one-hero deck, so the spawns below all use deck
            // slot 0.
            Start(match, new List<HeroStats> { knight }, new List<HeroStats>(), mana: 10);
            var player = match.Players[0];

            // The first spawn costs the knight's 4 mana (10 to 6) and sets slot 0's cooldown to
            // its Recharge of 1.
            match.Spawn(0, 0, 0, false, default(Vector3D));
            Assert.Equal(6, player.CurrentMana);
            Assert.Equal(1f, player.Cooldown[0]);
            // Refused while the slot is still cooling down, so only one failure is logged here.
            match.Spawn(0, 0, 0, false, default(Vector3D));
            Assert.Single(log.Of<BattleHeroSpawnFailedEventArgs>());

            match.Simulate(1.01f);
            Assert.Equal(0f, player.Cooldown[0]);
            // After 1.01 seconds the cooldown has run out, so this spawn succeeds and mana drops
            // from 6 to 2.
            match.Spawn(0, 0, 0, false, default(Vector3D));
            Assert.Equal(2, player.CurrentMana);
            match.Simulate(1.01f);
            // The cooldown is over again, but 2 mana is short of the cost of 4, giving the second
            // failure.
            match.Spawn(0, 0, 0, false, default(Vector3D));
            Assert.Equal(2, log.Of<BattleHeroSpawnFailedEventArgs>().Count);
            Assert.Equal(2, log.Of<BattleHeroSpawnSucceedEventArgs>().Count);

            // Five regen steps are expected to bring mana back to the starting 10.
            for (int i = 0; i < 5; i++)
                match.PlayerRegen();
            Assert.Equal(10, player.CurrentMana);
        }

        [Fact]
        public void Spawn_NoManaCostAndNoCooldown_ChargeNothing()
        {
            var knight = Fighter(1, 100, -10, -1);
            knight.Mana = 4;
            var match = NewMatch(new[] { knight });
            Start(match, new List<HeroStats> { knight }, new List<HeroStats>(), mana: 10);
            // Both switches are set after the battle starts, and they must hold for every spawn
            // below.
            match.NoManaCost = true;
            match.NoCooldown = true;

            for (int i = 0; i < 3; i++)
                match.Spawn(0, 0, 0, false, default(Vector3D));

            // The match's own artifact heroes also belong to player 0, so they are left out of the
            // count.
            Assert.Equal(3, match.ActiveHeroes.Count(h => h.PlayerIndex == 0 && !(h is Artifact)));
            Assert.Equal(10, match.Players[0].CurrentMana);
            Assert.Equal(0f, match.Players[0].Cooldown[0]);
        }

        #endregion

        #region Lane paths and combos

        [Fact]
        public void Path_PositionAndPercentage_RoundTrip()
        {
            var path = new PathInfo { Waypoints = new[] { new Vector3D(0, 0, 0), new Vector3D(10, 0, 0), new Vector3D(10, 0, 10) } };
            path.Init();

            // The segments are 10 and 10 long, giving a length of 20.
            Assert.Equal(20f, path.Length);
            // 0.75 of 20 is 15 units: all 10 of the first segment and 5 along the second, which
            // gives (10, 0, 5).
            Assert.Equal(new Vector3D(10, 0, 5), path.GetPositionByPercentage(0.75f));
            // Percentages below 0 and above 1 clamp to the first and last waypoints.
            Assert.Equal(new Vector3D(0, 0, 0), path.GetPositionByPercentage(-1f));
            Assert.Equal(new Vector3D(10, 0, 10), path.GetPositionByPercentage(2f));
            foreach (var percent in new[] { 0f, 0.2f, 0.5f, 0.63f, 0.75f, 1f })
                Assert.InRange(path.GetPercentageWithPosition(path.GetPositionByPercentage(percent)), percent - 0.011f, percent + 0.011f);
        }

        /// <summary>
        /// A combo is refused at AddPlayer unless the deck holds all its heroes; spawned, it puts
        /// its own slot and its members' slots on cooldown.
        /// </summary>
        [Fact]
        public void Combo_NeedsItsHeroesInTheDeck_AndCoolsTheirSlots()
        {
            var a = Fighter(1, 100, -10, -1);
            var b = Fighter(2, 100, -10, -1);
            var giant = Fighter(3, 300, -50, -5);
            var combo = new ComboInfo { ComboId = 5, HeroIds = new List<int> { 1, 2 }, SpawnId = 3, Type = BattleComboType.Hero, Cooldown = 4f };
            var match = NewMatch(new[] { a, b, giant }, combos: new Dictionary<int, ComboInfo> { { 5, combo } });
            var log = new EventLog(match);

            // The deck holds only hero 1 while the combo needs 1 and 2, so AddPlayer returns -1;
            // the next, accepted, calls return player indexes 0 and 1.
            Assert.Equal(-1, match.AddPlayer(0, 100, 10, new List<HeroStats> { a }, new List<ComboInfo> { combo }));
            Assert.Equal(0, match.AddPlayer(0, 100, 10, new List<HeroStats> { a, b }, new List<ComboInfo> { combo }));
            Assert.Equal(1, match.AddPlayer(1, 100, 10, new List<HeroStats> { a }, new List<ComboInfo>()));
            match.Ready(0);
            match.Ready(1);

            match.SpawnCombo(0, 0, 0, default(Vector3D), false);
            var spawn = log.Of<BattleHeroSpawnSucceedEventArgs>().Single();
            Assert.True(spawn.IsCombo && spawn.ComboId == 5 && spawn.HeroId == 3);
            // Both member slots take their Recharge of 1, and the combo's own cooldown of 4 is set
            // too.
            Assert.Equal(new[] { 1f, 1f }, match.Players[0].Cooldown);
            Assert.Equal(4f, match.Players[0].ComboCooldown[0]);
            // The combo is still cooling down, so the second try fails and the failure event is
            // flagged as a combo.
            match.SpawnCombo(0, 0, 0, default(Vector3D), false);
            Assert.True(log.Of<BattleHeroSpawnFailedEventArgs>().Single().IsCombo);
        }

        #endregion

        #region Codec and maths

        [Fact]
        public void BinSerializer_ReadsBackEachTypeInOrder()
        {
            byte b = 200; bool flag = true; ushort us = 65000; int i = -123456; uint ui = 4000000000;
            float f = -1.25f; var local = new DateTime(2016, 3, 1, 10, 0, 0, DateTimeKind.Local);
            var utc = new DateTime(2017, 1, 2, 3, 4, 5, DateTimeKind.Utc).AddTicks(7);
            DateTime? some = utc, none = null; var v = new Vector3D(1, -2, 3.5f);
            var state = HeroStatus.Stun; var mask = BattleAttackType.Artifact; var objType = BattleObjectType.Trap;

            byte[] buffer;
            // A BinSerializer made without a buffer writes; given a buffer, as below, the same
            // Serialize calls read into the ref arguments instead, so the read order has to match
            // the write order.
            using (var w = new BinSerializer())
            {
                w.Serialize(ref b); w.Serialize(ref flag); w.Serialize(ref us); w.Serialize(ref i); w.Serialize(ref ui);
                w.Serialize(ref f); w.Serialize(ref local); w.Serialize(ref utc); w.Serialize(ref some); w.Serialize(ref none);
                w.Serialize(ref v); w.SerializeEnum(ref state); w.SerializeEnum(ref mask); w.SerializeEnum(ref objType);
                buffer = w.GetBuffer();
            }
            // The sum fixes each width: a nullable DateTime with a value takes 9 bytes and a null
            // one just 1, and a Vector3D takes 12.
            Assert.Equal(1 + 1 + 2 + 4 + 4 + 4 + 8 + 8 + 9 + 1 + 12 + 4 + 4 + 1, buffer.Length);

            // The read targets start from values unlike the written ones, and none2 starts at
            // MaxValue, so a read that changed nothing would fail the checks.
            byte b2 = 0; bool flag2 = false; ushort us2 = 0; int i2 = 0; uint ui2 = 0; float f2 = 0; DateTime local2 = default(DateTime), utc2 = default(DateTime);
            DateTime? some2 = null, none2 = DateTime.MaxValue; var v2 = Vector3D.Zero;
            var state2 = HeroStatus.Spawn; var mask2 = BattleAttackType.None; var objType2 = BattleObjectType.Hero;
            using (var r = new BinSerializer(buffer))
            {
                r.Serialize(ref b2); r.Serialize(ref flag2); r.Serialize(ref us2); r.Serialize(ref i2); r.Serialize(ref ui2);
                r.Serialize(ref f2); r.Serialize(ref local2); r.Serialize(ref utc2); r.Serialize(ref some2); r.Serialize(ref none2);
                r.Serialize(ref v2); r.SerializeEnum(ref state2); r.SerializeEnum(ref mask2); r.SerializeEnum(ref objType2);
            }

            Assert.Equal(new object[] { b, flag, us, i, ui, f, v, state, mask, objType }, new object[] { b2, flag2, us2, i2, ui2, f2, v2, state2, mask2, objType2 });
            // DateTime equality compares only ticks, so the Kind of each value is checked on its
            // own.
            Assert.Equal(local, local2);
            Assert.Equal(DateTimeKind.Local, local2.Kind);
            Assert.Equal(utc, utc2);
            Assert.Equal(DateTimeKind.Utc, utc2.Kind);
            Assert.Equal(some, some2);
            Assert.Null(none2);
        }

        /// <summary>
        /// The operations the rectangle range checks use: a side axis from the facing and Y up,
        /// and signed distances along an axis.
        /// </summary>
        [Fact]
        public void Vector3D_UnitScalarProjectAndCrossProduct()
        {
            // The 3-4-5 triangle gives the unit vector (0.6, 0, 0.8); a zero vector stays zero.
            Assert.Equal(new Vector3D(0.6f, 0, 0.8f), new Vector3D(3, 0, 4).Unit());
            Assert.Equal(Vector3D.Zero, Vector3D.Zero.Unit());

            // Projections are signed lengths along the axis: 3 along +X and -4 along +Y;
            // projecting onto zero gives 0.
            Assert.Equal(3f, new Vector3D(3, 4, 0).ScalarProject(new Vector3D(10, 0, 0)));
            Assert.Equal(-4f, new Vector3D(3, -4, 0).ScalarProject(new Vector3D(0, 2, 0)));
            Assert.Equal(0f, new Vector3D(3, 4, 0).ScalarProject(Vector3D.Zero));

            var up = new Vector3D(0, 1, 0);
            // The forward vector crossed with Y up gives the side axis: +Z gives -X, and +X gives
            // +Z.
            Assert.Equal(new Vector3D(-1, 0, 0), Vector3D.CrossProduct(new Vector3D(0, 0, 1), up));
            Assert.Equal(new Vector3D(0, 0, 1), Vector3D.CrossProduct(new Vector3D(1, 0, 0), up));
            var facing = new Vector3D(1, 0, 1).Unit();
            // The side axis of a diagonal facing is perpendicular to it, with a dot product of 0
            // to five decimal places.
            Assert.Equal(0f, Vector3D.Dot(Vector3D.CrossProduct(facing, up), facing), 5);
        }

        /// <summary>
        /// Turning a vector by the angle AngleBetween gives from it points it the other way.
        /// </summary>
        [Fact]
        public void AngleBetween_AndRotateVectorXZ_Agree()
        {
            var forward = new Vector3D(0, 0, 1);
            // The angle is signed, in degrees: +90 turning from +Z toward +X and -90 toward -X.
            Assert.Equal(90f, Utilities.AngleBetween(forward, new Vector3D(1, 0, 0)), 4);
            Assert.Equal(-90f, Utilities.AngleBetween(forward, new Vector3D(-1, 0, 0)), 4);

            var directions = new[] { new Vector3D(1, 0, 0), new Vector3D(-1, 0, -1), new Vector3D(0, 0, -1), new Vector3D(0.3f, 0, -2) };
            foreach (var from in new[] { forward, new Vector3D(1, 0, 1) })
                foreach (var to in directions)
                {
                    // The loop covers angles past 90 degrees and both signs, from an axis-aligned
                    // and a diagonal start.
                    var turned = Utilities.RotateVectorXZ(from.Unit(), Utilities.AngleBetween(from, to));
                    Assert.True((turned - to.Unit()).Length < 1e-5f, from + " -> " + to + " gave " + turned);
                }
            // Turning in the XZ plane leaves Y as it was.
            Assert.Equal(7f, Utilities.RotateVectorXZ(new Vector3D(0, 7, 2), 33f).Y);
        }

        [Fact]
        public void Iso8601_RoundTripsThroughTextAndJson()
        {
            // The text forms are checked under the invariant culture so that the machine's culture
            // cannot change them.
            Invariant(() =>
            {
                var utc = new DateTime(2016, 3, 1, 10, 0, 0, DateTimeKind.Utc).AddTicks(1234567);
                // The 1234567 extra ticks appear as seven fractional digits, and the Z marks UTC.
                var text = utc.ToIso8601String();
                Assert.Equal("2016-03-01T10:00:00.1234567Z", text);
                Assert.Equal(utc, text.FromIso8601String());
                Assert.Equal(DateTimeKind.Utc, text.FromIso8601String().Kind);
                // A local time with the same instant gives the same UTC text.
                Assert.Equal(text, utc.ToLocalTime().ToIso8601String());
                Assert.Equal(text, JsonConvert.DeserializeObject<DateTime>("\"" + text + "\"").ToIso8601String());
            });
        }

        #endregion
    }
}
