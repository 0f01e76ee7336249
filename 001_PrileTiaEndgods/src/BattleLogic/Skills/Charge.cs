/*
 * Skill that drives its owner forward along the lane and hits each matching hero once per charge.
 * CanExecute and WantsExecute gate entry on cooldown, lane end and targets, and Enter starts the
 * cooldown and optional owner invisibility. Every Simulate tick moves the owner, refreshes Targets
 * through FindTargets, spawns along the way and hits new targets. A tick also restarts or ends the
 * charge when a cycle elapses or the lane end is reached, and Exit clears the hit list and
 * restores the owner's base invisibility.
 */
using System;
using System.Collections.Generic;
using PrileTia.Endgods.BattleLogic.Heroes;
using PrileTia.Endgods.BattleLogic.Skills;
using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.Domain.HeroInfo;
using PrileTia.Endgods.Log;

namespace PrileTia.Endgods.BattleLogic.Skills
{
    public class Charge : ISkill
    {
        protected IHero Owner;
        protected HeroSkillStats Stats;
        protected readonly List<IHero> Targets = new List<IHero>();
        private float _cooldownStartTime;
        private float _rangeSquared;
        private float _currentCycleTime;
        private float _chargeSpeed;
        private byte _index;
        /// <summary>
        /// Heroes already hit; FindTargets skips them until Exit empties the list, so a re-Enter at
        /// the end of a cycle does not allow a second hit on the same hero.
        /// </summary>
        private List<IHero> _ignoreList = new List<IHero>();
        /// <summary>
        /// World distance covered since the last spawn; neither Enter nor Exit resets it.
        /// </summary>
        private float _distFromLastSpawn;

        public void Setup(byte index, HeroSkillStats stats, IHero owner)
        {
            Owner = owner;
            Stats = stats;
            _index = index;
            // LanePosition is a 0–1 fraction of the path, so dividing by path length turns world
            // speed into fraction per second: ChargeSpeed 5 on a path 50 long gives 0.1, crossing
            // the lane in 10 s.
            _chargeSpeed = stats.ChargeSpeed / owner.CurrentPath.Length;
            _rangeSquared = stats.Range * stats.Range;
            // Starting at float.MinValue makes the first cooldown test pass whatever the battle
            // time.
            _cooldownStartTime = float.MinValue;
        }

        public bool CanExecute()
        {
            // A position within 0.00001 of 1 counts as the lane end.
            bool notAtEnd = Owner.LanePosition < 1 - .00001f;
            return Owner.Match.GetTimeSinceBattleStart() - _cooldownStartTime > Stats.Cooldown && notAtEnd;
        }

        public bool WantsExecute()
        {
            // A zero cooldown wants to run without looking for targets.
            if (Stats.Cooldown == 0)
                return true;

            FindTargets();
            return Targets.Count > 0;
        }

        public List<IHero> FindTargets()
        {
            Targets.Clear();
            for (int i = 0; i < Owner.Match.ActiveHeroes.Count; i++)
            {
                var hero = Owner.Match.ActiveHeroes[i];
                bool teamCheck = Stats.TargetType == BattleTargetFilter.All ||
                                 (hero == Owner && Stats.TargetType == BattleTargetFilter.Self) ||
                                 (hero != Owner && Stats.TargetType == BattleTargetFilter.AllExceptSelf) ||
                                 (hero.PlayerIndex == Owner.PlayerIndex && hero.UniqueId != Owner.UniqueId && Stats.TargetType == BattleTargetFilter.Ally) ||
                                 (hero.TeamIndex == Owner.TeamIndex && hero.UniqueId != Owner.UniqueId && Stats.TargetType == BattleTargetFilter.Team) ||
                                 (hero.TeamIndex != Owner.TeamIndex && Stats.TargetType == BattleTargetFilter.Enemy);

                // A hero whose LaneIndex equals the map's LaneCount passes this check whatever the
                // lane filter.
                bool laneCheck = hero.Stats.NoLaneCheck || Stats.LaneFilterType == BattleTargetLaneFilter.Any ||
                                 (hero.LaneIndex == Owner.LaneIndex && Stats.LaneFilterType == BattleTargetLaneFilter.Same) ||
                                 (hero.LaneIndex != Owner.LaneIndex && Stats.LaneFilterType == BattleTargetLaneFilter.Different) ||
                                 hero.LaneIndex == Owner.Match.Map.LaneCount;  // hero on artifact lane is allways blocked
                // A hero is targetable when it has no invisibility, or when its invisibility flags
                // do not cover every bit of this skill's Type.
                bool invCheck = hero.CurrentInvisibility == BattleAttackType.None || (hero.CurrentInvisibility != BattleAttackType.None && (hero.CurrentInvisibility & Stats.Type) != Stats.Type);

                bool rangeCheck = false;
                // Rectangles measure the gap along the hero's facing, less CollisionRadius, and
                // across it, less HalfWidth; both gaps must be within Range.
                if (hero.Stats.ShapeType == HeroShapeType.Rectangle)
                {
                    var dist = Owner.WorldPosition - hero.WorldPosition;
                    var dirDist = Math.Abs(dist.ScalarProject(hero.Direction)) - hero.Stats.CollisionRadius;

                    var perpendiculaDir = Domain.Vector3D.CrossProduct(hero.Direction, new Domain.Vector3D(0, 1, 0)).Unit();
                    var sideDist = Math.Abs(dist.ScalarProject(perpendiculaDir)) - hero.Stats.HalfWidth;

                    rangeCheck = dirDist <= Stats.Range && sideDist < Stats.Range;
                }
                else
                {
                    // Squared centre distance minus both squared radii is compared with the
                    // squared range: range 3, radii 1 and 1, centres 3.5 apart give 12.25 - 2 =
                    // 10.25, above 9, so out of range.
                    var dist = (hero.WorldPosition - Owner.WorldPosition).LengthSquare - Owner.Stats.CollisionRadius * Owner.Stats.CollisionRadius - hero.Stats.CollisionRadius * hero.Stats.CollisionRadius;
                    rangeCheck = dist <= _rangeSquared;
                }

                if (rangeCheck && teamCheck && laneCheck && invCheck && !_ignoreList.Contains(hero))
                    Targets.Add(hero);
            }

            return Targets;
        }

        public void Enter()
        {
            _cooldownStartTime = Owner.Match.GetTimeSinceBattleStart();
            _currentCycleTime = 0f;

            if (Stats.OwnerInvisibility != BattleAttackType.None)
            {
                Owner.CurrentInvisibility = Stats.OwnerInvisibility;
            }
        }

        public void Simulate(float deltaTime)
        {
            // Movement is scaled by the owner's SpeedMultiplier, and targets are then gathered
            // from the new position.
            Owner.SetPosition(Owner.LanePosition + _chargeSpeed * Owner.SpeedMultiplier * deltaTime);
            FindTargets();

            _currentCycleTime += deltaTime;

            // With a positive CycleLength the charge repeats: when a cycle elapses, Enter restarts
            // it only if the cooldown begun by the previous Enter has passed and targets remain,
            // otherwise the owner moves to its next state.
            if (Stats.CycleLength > 0)
            {
                if (_currentCycleTime >= Stats.CycleLength)
                {
                    if (CanExecute())
                    {
                        FindTargets();
                        if (Targets.Count > 0)
                        {
                            Enter();
                        }
                        else
                        {
                            Owner.GotoNextState();
                        }
                    }
                    else
                    {
                        Owner.GotoNextState();
                    }
                }

                // Reaching the lane end ends the charge in both branches.
                if (Owner.LanePosition >= 1 - .00001f)
                {
                    Owner.GotoNextState();
                }
            }
            else
            {
                if (Owner.LanePosition >= 1 - .00001f)
                {
                    Owner.GotoNextState();
                }
            }

            if (Stats.SpawnId != 0)
            {
                // Spacing uses the unscaled world ChargeSpeed: with ChargeSpeed 6 and Range 3 a
                // spawn occurs about every 0.5 s.
                _distFromLastSpawn += Stats.ChargeSpeed * deltaTime;
                if (_distFromLastSpawn >= Stats.Range)
                {
                    _distFromLastSpawn = 0;
                    Owner.Match.SpawnById(Owner, _index, Stats.SpawnType, Stats.SpawnId);
                }
            }

            // PreHit runs before OnHit for each new target, and adding it to the ignore list keeps
            // later ticks and FindTargets from picking it again.
            foreach (var target in Targets)
            {
                if (_ignoreList.Contains(target))
                    continue;

                target.PreHit(Owner, _index, Stats);
                target.OnHit(Owner, _index, Stats);
                _ignoreList.Add(target);
            }
        }

        public void Exit()
        {
            _ignoreList.Clear();
            if (Stats.OwnerInvisibility != BattleAttackType.None)
            {
                // Invisibility returns to the hero's base stat, not to whatever it held before
                // Enter.
                Owner.CurrentInvisibility = Owner.Stats.Invisibility;
            }
        }

        public void Destroy()
        {
            Owner = null;
            Stats = null;
            Targets.Clear();
            _ignoreList.Clear();
        }
    }
}
