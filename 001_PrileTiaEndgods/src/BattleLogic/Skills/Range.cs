/*
 * Range fires at heroes chosen by a shared filter: it rebuilds and sorts a target list, turns the
 * owner toward the first entry and, at each hit time in its cycle, spawns the configured entity.
 * Setup must run first, since it caches the index, stats, owner, match, squared range and sorter.
 * WantsExecute and Simulate both call the virtual FindTargets, so a subclass that overrides it
 * changes who is faced and who is shot. Enter resets the cycle and starts the cooldown, and
 * Simulate advances time, ends the state after CycleLength and calls Shoot for each entry of Hits.
 */
using System;
using System.Collections.Generic;
using PrileTia.Endgods.BattleLogic.Heroes;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.Domain.HeroInfo;
using PrileTia.Endgods.Log;

namespace PrileTia.Endgods.BattleLogic.Skills
{
    public class Range : ISkill
    {
        public void Setup(byte index, HeroSkillStats stats, IHero owner)
        {
            Index = index;
            Stats = stats;
            Owner = owner;
            Match = owner.Match;
            // Stored squared for the circle test; Range 4 gives 16.
            RangeSquared = Stats.Range * Stats.Range;
            // float.MinValue lets the first CanExecute pass whatever Cooldown is.
            _cooldownStartTime = float.MinValue;
            _sorter = new HeroSort
                      {
                          Owner = owner,
                          Cond = BattleSortCondition.PriorityDistance
                      };
        }

        /// <summary>
        /// Only the cooldown gates this skill, and the comparison is strict; no use limit is
        /// checked here.
        /// </summary>
        public bool CanExecute()
        {
            return Match.GetTimeSinceBattleStart() - _cooldownStartTime > Stats.Cooldown;
        }

        /// <summary>
        /// Targets is rebuilt on every call, so it reflects positions at this moment.
        /// </summary>
        public bool WantsExecute()
        {
            FindTargets();

            if (Targets.Count > 0 && !Stats.WontAffectOwnerRotation)
            {
                // The new facing also feeds the arc test the next time FindTargets runs.
                Owner.Direction = (Targets[0].WorldPosition - Owner.WorldPosition).Unit();
            }
            return Targets.Count > 0;
        }

        public virtual List<IHero> FindTargets()
        {
            Targets.Clear();
            for (var b = 0; b < Match.ActiveHeroes.Count; b++)
            {
                var target = Match.ActiveHeroes[b];
                // Ally and Team exclude the owner, while Self matches only the owner.
                var canTargetType = (Stats.TargetType == BattleTargetFilter.All) || (target == Owner && Stats.TargetType == BattleTargetFilter.Self)
                                                            || (target.PlayerIndex == Owner.PlayerIndex && target.UniqueId != Owner.UniqueId &&
                                                                Stats.TargetType == BattleTargetFilter.Ally)
                                                            || (target.TeamIndex == Owner.TeamIndex && target.UniqueId != Owner.UniqueId &&
                                                                Stats.TargetType == BattleTargetFilter.Team)
                                                            || (target.TeamIndex != Owner.TeamIndex &&
                                                                Stats.TargetType == BattleTargetFilter.Enemy);

                var canLaneTarget = target.Stats.NoLaneCheck || ((Stats.LaneFilterType == BattleTargetLaneFilter.All) || (target.LaneIndex == Owner.LaneIndex &&
                                                                 Stats.LaneFilterType == BattleTargetLaneFilter.Same)
                                                                || (target.LaneIndex != Owner.LaneIndex &&
                                                                    Stats.LaneFilterType == BattleTargetLaneFilter.Different))
                                                                || (target.LaneIndex == Owner.Match.Map.LaneCount); // If the target lane is outside the maximum amount, ignore lane check

                // An Unblockable attack always passes. An Artifact attack skips targets with zero
                // invisibility. For any type, nonzero invisibility blocks only when it contains
                // every bit of that type.
                var canBeHit = (Stats.Type == BattleAttackType.Unblockable || target.CurrentInvisibility == 0 && Stats.Type != BattleAttackType.Artifact)
                               || (target.CurrentInvisibility != 0 &&
                                   (target.CurrentInvisibility & Stats.Type) != Stats.Type);

                var isInRange = false;
                // A rectangle is measured along the target's facing less CollisionRadius, and
                // across it less HalfWidth. Example: an offset of 6 along the facing with
                // CollisionRadius 2 leaves 4, within Range 4; the side gap must be strictly below
                // 4.
                if (target.Stats.ShapeType == HeroShapeType.Rectangle)
                {
                    var deltaPosition = Owner.WorldPosition - target.WorldPosition;
                    var longDistance = Math.Abs(deltaPosition.ScalarProject(target.Direction)) -
                                       target.Stats.CollisionRadius;
                    var sideDir = Vector3D.CrossProduct(target.Direction, new Vector3D(0, 1)).Unit();
                    var sideDistance = Math.Abs(deltaPosition.ScalarProject(sideDir)) - target.Stats.HalfWidth;
                    isInRange = longDistance <= Stats.Range && sideDistance < Stats.Range;
                }
                else
                {
                    // The squared centre distance, less each radius squared, is compared with
                    // RangeSquared. Example: centres 5 apart with radii 2 and 1 give 25 − 4 − 1 =
                    // 20, above 16 for Range 4, so the target is out.
                    var distance = (target.WorldPosition - Owner.WorldPosition).LengthSquare - Owner.Stats.CollisionRadius * Owner.Stats.CollisionRadius - target.Stats.CollisionRadius * target.Stats.CollisionRadius;
                    isInRange = distance <= RangeSquared;
                }

                // A CosArc of −1 turns the arc test off. Otherwise the cosine between the owner's
                // facing and the unit offset must reach CosArc; 0.5 allows about 60 degrees either
                // side when Direction is a unit vector.
                var isCosArc = Stats.CosArc == -1 ||
                               Vector3D.Dot(Owner.Direction, (target.WorldPosition - Owner.WorldPosition).Unit()) >= Stats.CosArc;

                var allow = canTargetType && canLaneTarget && canBeHit && isInRange && isCosArc;
                if (allow)
                    Targets.Add(target);
            }
            // _sorter, set to PriorityDistance in Setup, decides which target becomes Targets[0].
            Targets.Sort(_sorter);
            return Targets;
        }

        public void Enter()
        {
            _cooldownStartTime = Match.GetTimeSinceBattleStart();
            _currentCycleTime = 0;
            _nextHitIndex = 0;
        }

        public void Simulate(float deltaTime)
        {
            _currentCycleTime += deltaTime;
            // The state change is requested before the hit check, so a hit due in the final frame
            // still fires in the same call.
            if (_currentCycleTime >= Stats.CycleLength)
            {
                Owner.GotoNextState();
            }

            // Hits are fractions of CycleLength under a strict test, so CycleLength 1 with Hits
            // [0.5] shoots once the clock passes 0.5. At most one hit fires per call, and targets
            // are refreshed just before it.
            if (_nextHitIndex < Stats.Hits.Count && _currentCycleTime > Stats.Hits[_nextHitIndex] * Stats.CycleLength)
            {
                FindTargets();
                _nextHitIndex++;
                Shoot();
            }
        }

        protected virtual void Shoot()
        {
            // Within Shoot, IsDirty is set only together with a new facing.
            if (Targets.Count > 0 && !Stats.WontAffectOwnerRotation)
            {
                Owner.IsDirty = true;
                Owner.Direction = (Targets[0].WorldPosition - Owner.WorldPosition).Unit();
            }

            switch (Stats.SpawnType)
            {
                case BattleSpawnType.Hero:
                    // A Hero spawn belongs to the owner's player and lane, starts at the owner's
                    // world position and is then set to the owner's lane position. Other spawn
                    // types go through SpawnById with the current Targets list.
                    var hero = Match.SpawnHeroById(Owner.PlayerIndex, Stats.SpawnId, Owner.LaneIndex, false, 0,
                        Owner.WorldPosition, Owner, false);
                    hero.SetPosition(Owner.LanePosition);
                    break;

                default:
                    Match.SpawnById(Owner, Index, Stats.SpawnType, Stats.SpawnId, Owner.LaneIndex, Targets);
                    break;
            }
        }

        public void Exit() { }

        public void Destroy()
        {
            Owner = null;
            Stats = null;
            Match = null;
            Targets.Clear();
        }

        protected byte Index;
        protected HeroSkillStats Stats;
        protected IHero Owner;
        protected Match Match;
        protected float RangeSquared;
        private float _cooldownStartTime;
        private float _currentCycleTime;
        private int _nextHitIndex;

        protected readonly List<IHero> Targets = new List<IHero>();
        protected HeroSort _sorter;

        private readonly ILogger Logger = LoggerManager.GetCurrentLogger();
    }
}
