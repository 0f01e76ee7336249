/*
 * Skill that makes a hero charge forward down its lane after it dies, hitting each hero it passes
 * once. The state handler records the death and sets the owner to Undetectable, which makes
 * CanExecute true. Enter marks the skill as used, so it runs only once. Simulate then moves the
 * owner each frame and hits new targets found by FindTargets. It sets the removal flag at the lane
 * end, or when the player index changed after death. _ignoreList keeps every hero already hit for
 * the rest of the charge.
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
    public class ChargeOnDeath : ISkill
    {
        private readonly ILogger Logger = LoggerManager.GetCurrentLogger();
        /// <summary>
        /// Shared by every FindTargets call; the returned list is cleared on the next call.
        /// </summary>
        private readonly List<IHero> _targets = new List<IHero>();
        private byte _index;
        private HeroSkillStats _stats;
        private IHero _owner;
        private float _rangeSquared;
        private bool _hasExecuted;
        private bool _heroDied;
        private float _currentCycleTime;
        private List<IHero> _ignoreList = new List<IHero>();
        private bool _isPlayerIndexChanged;

        public void Setup(byte index, HeroSkillStats stats, IHero owner)
        {
            _index = index;
            _stats = stats;
            _owner = owner;
            _rangeSquared = stats.Range * stats.Range;
            _owner.OnStateChange += _ownerOnOnStateChange;
            _owner.OnPlayerIndexChanged += _ownerOnPlayerIndexChange;
        }

        private void _ownerOnOnStateChange(HeroStatus heroStatus)
        {
            if (heroStatus == HeroStatus.Dead)
            {
                // A death after the charge has started is ignored.
                if (!_hasExecuted)
                {
                    _heroDied = true;
                    _owner.CurrentInvisibility = BattleAttackType.Undetectable;
                }
            }
        }

        private void _ownerOnPlayerIndexChange()
        {
            _isPlayerIndexChanged = true;
        }

        public bool CanExecute()
        {
            return _heroDied && !_hasExecuted;
        }

        public bool WantsExecute()
        {
            return true;
        }

        public List<IHero> FindTargets()
        {
            _targets.Clear();
            for (int i = 0; i < _owner.Match.ActiveHeroes.Count; i++)
            {
                IHero other = _owner.Match.ActiveHeroes[i];
                // Here Ally excludes the owner itself, and AllExceptSelf is also supported.
                bool canTarget = _stats.TargetType == BattleTargetFilter.All ||
                                 (other == _owner && _stats.TargetType == BattleTargetFilter.Self) ||
                                 (other != _owner && _stats.TargetType == BattleTargetFilter.AllExceptSelf) ||
                                 (other.PlayerIndex == _owner.PlayerIndex && other.UniqueId != _owner.UniqueId && _stats.TargetType == BattleTargetFilter.Ally) ||
                                 (other.TeamIndex == _owner.TeamIndex && other.UniqueId != _owner.UniqueId && _stats.TargetType == BattleTargetFilter.Team) ||
                                 (other.TeamIndex != _owner.TeamIndex && _stats.TargetType == BattleTargetFilter.Enemy);
                // Only the owner's lane counts, unless the other hero skips lane checks.
                bool canTargetLane = other.Stats.NoLaneCheck || other.LaneIndex == _owner.LaneIndex;
                bool canTargetIncognito = other.CurrentInvisibility == BattleAttackType.None || (other.CurrentInvisibility != BattleAttackType.None && (other.CurrentInvisibility & _stats.Type) != _stats.Type);
                bool canTargetInRange = false;
                // Rectangle bodies measure the gap along the other hero's facing minus
                // CollisionRadius, and across it minus HalfWidth. Each gap is compared with Range
                // directly, not squared.
                if (other.Stats.ShapeType == HeroShapeType.Rectangle)
                {
                    //Rectangle body along the y axis
                    Vector3D bodyLengthToMyPos = _owner.WorldPosition - other.WorldPosition;
                    float yDistance = Math.Abs(bodyLengthToMyPos.ScalarProject(other.Direction)) - other.Stats.CollisionRadius;

                    //Rectangle body along the x axis
                    Vector3D xAxis = Vector3D.CrossProduct(other.Direction,new Vector3D(0, 1, 0)).Unit();
                    float xDistance = Math.Abs(bodyLengthToMyPos.ScalarProject(xAxis)) - other.Stats.HalfWidth;

                    canTargetInRange = (yDistance <= _stats.Range && xDistance < _stats.Range);
                }
                else
                {
                    // Round bodies use a squared test: squared distance minus both squared radii,
                    // compared with Range squared.
                    float a = (other.WorldPosition - _owner.WorldPosition).LengthSquare - _owner.Stats.CollisionRadius * _owner.Stats.CollisionRadius - other.Stats.CollisionRadius * other.Stats.CollisionRadius;
                    canTargetInRange = (a <= _rangeSquared);
                }

                if (canTargetInRange && canTarget && canTargetLane && canTargetIncognito)
                {
                    // Heroes already hit are left out, so the list holds only new targets.
                    if(!_ignoreList.Contains(other))
                        _targets.Add(other);
                }
            }

            return _targets;
        }

        public void Enter()
        {
            _hasExecuted = true;
        }

        public void Simulate(float deltaTime)
        {
            // Speed is scaled by SpeedMultiplier and divided by the path length to give a lane
            // fraction per second, e.g. 20 × 1.5 / 100 = 0.3 per second.
            _owner.SetPosition(_owner.LanePosition + _stats.ChargeSpeed * _owner.SpeedMultiplier / _owner.CurrentPath.Length * deltaTime);
            _currentCycleTime += deltaTime;
            // The 0.99999 threshold counts the lane end as reached despite float rounding.
            if (_owner.LanePosition >= 0.99999f || (_isPlayerIndexChanged && _heroDied))
            {
                _owner.WantsRemove = true;
            }

            FindTargets();
            // Each hero is hit at most once per charge because it is added to _ignoreList right
            // after its hit.
            foreach (IHero target in _targets)
            {
                if (!_ignoreList.Contains(target))
                {
                    target.PreHit(_owner, _index, _stats, 0);
                    target.OnHit(_owner, _index, _stats);
                    _ignoreList.Add(target);
                }

            }
        }

        public void Exit()
        {
        }

        public void Destroy()
        {
            _owner.OnPlayerIndexChanged -= _ownerOnPlayerIndexChange;
            _stats = null;
            _owner = null;
        }
    }
}
