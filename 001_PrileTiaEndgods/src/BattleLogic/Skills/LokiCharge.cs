/*
 * Charges the owner along its lane path while no valid target is in reach, with its immunity and
 * invisibility set to Undetectable for the duration. WantsExecute asks to charge only when
 * FindTargets comes back empty. Each Simulate tick moves the owner forward and leaves the state on
 * reaching the lane end or once FindTargets finds a target. Enter saves the owner's immunity and
 * invisibility and Exit puts them back, so the two run as a pair. FindTargets refills one shared
 * list with at most the single best target.
 */
using System;
using System.Collections.Generic;
using PrileTia.Endgods.BattleLogic.Heroes;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.Domain.HeroInfo;
using PrileTia.Endgods.Util;

namespace PrileTia.Endgods.BattleLogic.Skills
{
    public class LokiCharge : ISkill
    {
        private IHero _owner;
        /// <summary>
        /// One list reused by every FindTargets call and returned to callers, so its contents
        /// change on the next search.
        /// </summary>
        private readonly List<IHero> Targets = new List<IHero>();
        private readonly HeroSort Sorter = new HeroSort();

        private IHero _currentTarget;
        private HeroSkillStats _stats;
        /// <summary>
        /// Speed in lane-position units per second, where 1 is the whole path.
        /// </summary>
        private float _chargeSpeed;
        private float _currentCycleTime;
        private float _rangeSquared;
        private byte _index;

        private BattleAttackType _oldImmunity;
        private BattleAttackType _oldInvisibility;
        /// <summary>
        /// Never reset, so it counts every charge this skill has made.
        /// </summary>
        private int _useCount;
        List<IHero> _ignoreList = new List<IHero>();

        private float _smalestRangeSq;
        float RangeSquared;

        public void Setup(byte index, HeroSkillStats stats, IHero owner)
        {
            _index = index;
            _stats = stats;
            _owner = owner;
            // Converts world speed to lane fraction: ChargeSpeed 4 on a path of length 20 gives
            // 0.2, so a full lane takes 5 seconds at SpeedMultiplier 1.
            _chargeSpeed = stats.ChargeSpeed / owner.CurrentPath.Length;
            RangeSquared = _stats.Range * _stats.Range;

            Sorter.Owner = owner;
            Sorter.Cond = BattleSortCondition.PriorityDistance;
        }
        
        public bool CanExecute()
        {
            // A first charge is allowed even when MaxUses is 0; an owner at lane position 0.99999
            // or beyond cannot charge.
            return (_useCount == 0 || _useCount < _stats.MaxUses) &&
                   _owner.LanePosition <= 0.99999f;
        }

        public bool WantsExecute()
        {
            FindTargets();
            // Wants to charge only when nothing is in reach, the reverse of a targeting skill.
            return Targets.Count == 0;
        }

        public List<IHero> FindTargets()
        {
            _smalestRangeSq = float.MaxValue;
            // Both the best target and the list are cleared first, so a search that finds nothing
            // leaves Targets empty.
            _currentTarget = null;
            Targets.Clear();

            for (int i = 0; i < _owner.Match.ActiveHeroes.Count; ++i)
            {
                IHero other = _owner.Match.ActiveHeroes[i];
                var isValidTargetType = _stats.TargetType == BattleTargetFilter.None ||
                                        (
                                            (other == _owner && _stats.TargetType == BattleTargetFilter.Self) ||
                                            (
                                                other.PlayerIndex == _owner.PlayerIndex &&
                                                other.UniqueId != _owner.UniqueId &&
                                                _stats.TargetType == BattleTargetFilter.Ally
                                            ) ||
                                            (
                                                other.TeamIndex == _owner.TeamIndex &&
                                                other.UniqueId != _owner.UniqueId &&
                                                _stats.TargetType == BattleTargetFilter.Team
                                            ) ||
                                            (
                                                other.TeamIndex != _owner.TeamIndex &&
                                                _stats.TargetType == BattleTargetFilter.Enemy
                                            )
                                        );

                bool isVisible = (other.CurrentInvisibility == 0 && _stats.Type != BattleAttackType.Artifact) ||
                                 (other.CurrentInvisibility != 0 &&
                                  (other.CurrentInvisibility & _stats.Type) != _stats.Type);

                bool isValidLaneType = other.Stats.NoLaneCheck || _stats.LaneFilterType == BattleTargetLaneFilter.None ||
                                       (
                                           (other.LaneIndex == _owner.LaneIndex &&
                                            _stats.LaneFilterType == BattleTargetLaneFilter.Same) ||
                                           (other.LaneIndex != _owner.LaneIndex &&
                                            _stats.LaneFilterType == BattleTargetLaneFilter.Different)
                                       ) || other.LaneIndex == _owner.Match.Map.LaneCount;

                if (!isValidTargetType ||
                    !isVisible ||
                    !isValidLaneType ||
                    other.WantsRemove)
                {
                    continue;
                }

                // Compares the cosine of the angle between facing and unit offset with CosArc; -1
                // turns the cone check off.
                bool angleCheck = _stats.CosArc == -1 ||
                                 Vector3D.Dot(_owner.Direction, (other.WorldPosition - _owner.WorldPosition).Unit()) >= _stats.CosArc;

                bool distanceCheck = false;
                float distSquare;

                if (other.Stats.ShapeType == HeroShapeType.Rectangle)
                {
                    Vector3D relativePosition = _owner.WorldPosition - other.WorldPosition;
                    float distanceFromFront =
                        Math.Abs(relativePosition.ScalarProject(other.Direction)) - other.Stats.CollisionRadius;
                    Vector3D perpendicular = Vector3D.CrossProduct(other.Direction, new Vector3D(0, 1, 0)).Unit();
                    float distanceFromSide = Math.Abs(relativePosition.ScalarProject(perpendicular)) - other.Stats.HalfWidth;

                    distanceCheck = distanceFromFront <= _stats.Range && distanceFromSide < _stats.Range;
                    // For rectangles the sort distance is the smaller of the front and side gaps,
                    // squared.
                    distSquare = Math.Min(distanceFromFront, distanceFromSide);
                    distSquare *= distSquare;
                }
                else
                {
                    distSquare = (other.WorldPosition - _owner.WorldPosition).LengthSquare -
                                     _owner.Stats.CollisionRadius * _owner.Stats.CollisionRadius -
                                     other.Stats.CollisionRadius* other.Stats.CollisionRadius;
                    distanceCheck = distSquare <= RangeSquared;
                }

                // Every hero is ranked against the current best; a result of -1 means it ranks
                // ahead, and with no best yet the first hero passing range and cone is taken.
                int sortResult = _currentTarget == null ? -1 : Sorter.Compare(other, _currentTarget);
                if (distanceCheck && angleCheck && sortResult == -1)
                {
                    _currentTarget = other;
                    _smalestRangeSq = distSquare;
                }
            }

            if (_currentTarget != null) Targets.Add(_currentTarget);

            return Targets;
        }

        public void Enter()
        {
            _oldImmunity = _owner.CurrentImmunity;
            _oldInvisibility = _owner.CurrentInvisibility;
            // Undetectable is set as both immunity and invisibility; the old values are kept for
            // Exit.
            _owner.CurrentImmunity = BattleAttackType.Undetectable;
            _owner.CurrentInvisibility = BattleAttackType.Undetectable;
            // Counted on entry, so CanExecute sees the use even if the charge stops at once.
            _useCount++;
        }

        public void Simulate(float deltaTime)
        {
            _currentCycleTime += deltaTime;
            // Position is a lane fraction, so the step is speed times the owner's speed multiplier
            // times elapsed time.
            _owner.SetPosition(_owner.LanePosition + _chargeSpeed * _owner.SpeedMultiplier * deltaTime);
            if (_owner.LanePosition >= 0.99999f)
            {
                _owner.GotoNextState();
            }

            // The charge ends as soon as a target comes into reach, so the next state can deal
            // with it.
            FindTargets();
            if (Targets.Count > 0)
            {
                _owner.GotoNextState();
            }
        }

        public void Exit()
        {
            _owner.CurrentImmunity = _oldImmunity;
            _owner.CurrentInvisibility = _oldInvisibility;
        }

        public void Destroy()
        {
            _stats = null;
            _owner = null;
        }
    }
}
