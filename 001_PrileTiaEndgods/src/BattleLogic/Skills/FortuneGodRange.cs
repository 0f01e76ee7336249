/*
 * Ranged attack skill that picks the farthest valid hero within range and, where an arc is set,
 * inside the owner's facing arc. WantsExecute does the search, stores the choice in _curTarget and
 * turns the owner toward it. Enter resets the cycle and counts a use, and Simulate hits the stored
 * target at each hit point. When a cycle ends, the search runs again and the skill restarts on the
 * new target. If uses are spent or nothing qualifies, the owner moves to its next state instead.
 */
using System;
using System.Collections.Generic;
using PrileTia.Endgods.BattleLogic.Heroes;
using PrileTia.Endgods.DataModels;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.Domain.HeroInfo;
using PrileTia.Endgods.Domain.Script;
using PrileTia.Endgods.Util;

namespace PrileTia.Endgods.BattleLogic.Skills
{
    /// <summary>
    /// 在最大射程范围内选择攻击的目标
    /// </summary>
    public class FortuneGodRange : ISkill
    {
        private byte _index;
        private HeroSkillStats _stats;
        private IHero _owner;
        private float _rangeSquared;
        /// <summary>
        /// Holds the ranking value of the best target so far during the search, and is reset on
        /// each WantsExecute.
        /// </summary>
        private float _longestRangeSq;

        private float _currentCycleTime;
        /// <summary>
        /// Set only by WantsExecute and read by Simulate, so WantsExecute must run before Enter for
        /// hits to land.
        /// </summary>
        private IHero _curTarget;
        private int _nextHitIndex;

        private int _useCount;

        public void Setup(byte index, HeroSkillStats stats, IHero owner)
        {
            _index = index;
            _stats = stats;
            _owner = owner;
            _rangeSquared = stats.Range * stats.Range;
        }

        public bool CanExecute()
        {
            // A MaxUses of 0 means unlimited.
            return _stats.MaxUses == 0 || _stats.MaxUses > _useCount;
        }

        public bool WantsExecute()
        {
            var activeHeroes = _owner.Match.ActiveHeroes;
            // Starting at float.MinValue lets the first valid hero win even with a negative check
            // distance.
            _longestRangeSq = float.MinValue;
            bool hasTarget = false;
            _curTarget = null;
            
            for (int i = 0; i < activeHeroes.Count; i++)
            {
                var target = activeHeroes[i];
                bool isFilter = _stats.TargetType == BattleTargetFilter.All ||
                                target == _owner && _stats.TargetType == BattleTargetFilter.Self ||
                                (target.PlayerIndex == _owner.PlayerIndex && 
                                    target.UniqueId != _owner.UniqueId && 
                                    _stats.TargetType == BattleTargetFilter.Ally) ||
                                (target.TeamIndex == _owner.TeamIndex && 
                                    target.UniqueId != _owner.UniqueId && 
                                    _stats.TargetType == BattleTargetFilter.Team) ||
                                (target.TeamIndex != _owner.TeamIndex &&
                                    _stats.TargetType == BattleTargetFilter.Enemy);
                // NoLaneCheck heroes, and heroes whose lane index equals the map's LaneCount, pass
                // any lane filter.
                bool isLaneCheckOut = target.Stats.NoLaneCheck ||
                                      _stats.LaneFilterType == BattleTargetLaneFilter.All ||
                                      (target.LaneIndex == _owner.LaneIndex && _stats.LaneFilterType == BattleTargetLaneFilter.Same) ||
                                      (target.LaneIndex != _owner.LaneIndex && _stats.LaneFilterType == BattleTargetLaneFilter.Different) ||
                                      target.LaneIndex == _owner.Match.Map.LaneCount;
              
                // Visible heroes pass, and so do all heroes for Unblockable attacks. An invisible
                // hero is excluded only when its invisibility bits cover every bit of the attack
                // type.
                bool isStealthOut = !(_stats.Type != BattleAttackType.Unblockable && 
                                      target.CurrentInvisibility != 0) ||
                                    !((target.CurrentInvisibility & _stats.Type) == _stats.Type);
                // A CosArc of -1 disables the arc check. Both vectors are normalized, so the dot
                // product is the cosine of the angle to the target.
                bool isArcOk = _stats.CosArc == -1f ||
                               Vector3D.Dot(_owner.Direction.Unit(), (target.WorldPosition - _owner.WorldPosition).Unit()) >=
                               _stats.CosArc;

                bool isRangeOk = false;
                float checkDist;
                if (target.Stats.ShapeType == HeroShapeType.Rectangle)
                {
                    Vector3D v = _owner.WorldPosition - target.WorldPosition;
                    //直线方向偏移距离
                    float longitudinal = Math.Abs(v.ScalarProject(target.Direction)) - target.Stats.CollisionRadius;
                    Vector3D unitRight = (Vector3D.CrossProduct(target.Direction, new Vector3D(0f, 1f, 0f))).Unit();
                    //直线垂直方向偏移距离
                    float lateral = Math.Abs(v.ScalarProject(unitRight)) - target.Stats.HalfWidth;
                    isRangeOk = longitudinal <= _stats.Range && lateral < _stats.Range;
                    // For rectangles the farthest-target ranking uses the smaller of the two edge
                    // offsets, squared; e.g. longitudinal 4 and lateral 1 give 1.
                    checkDist = Math.Min(longitudinal, lateral);
                    checkDist *= checkDist;
                }
                else
                {
                    // For circles the ranking value is the same squared distance minus both
                    // squared radii that the range test uses.
                    checkDist = (target.WorldPosition - _owner.WorldPosition).LengthSquare - _owner.Stats.CollisionRadius * _owner.Stats.CollisionRadius - target.Stats.CollisionRadius * target.Stats.CollisionRadius;
                    isRangeOk = checkDist <= _rangeSquared;
                }

                // The comparison is strictly greater, so among equal distances the earliest hero
                // in the active list is kept.
                bool isFarther = checkDist > _longestRangeSq;

                if (isFilter && isLaneCheckOut && isStealthOut &&
                    isRangeOk && isArcOk && isFarther)
                {
                    hasTarget = true;
                    _curTarget = target;
                    _longestRangeSq = checkDist;
                }
            }
            
            if (hasTarget)
            {
                // Turning the owner and marking it dirty happen inside the query, so any call that
                // finds a target also changes the owner's facing.
                _owner.Direction = _curTarget.WorldPosition - _owner.WorldPosition;
                _owner.IsDirty = true;
            }

            return hasTarget;
        }
        
        public List<IHero> FindTargets()
        {
            return null;
        }

        public void Enter()
        {
            _currentCycleTime = 0f;
            _nextHitIndex = 0;
            _useCount++;
        }

        public void Simulate(float deltaTime)
        {
            _currentCycleTime += deltaTime;

            if (_currentCycleTime >= _stats.CycleLength)
            {
                if (CanExecute())
                {
                    // The return value is ignored. _curTarget, which the search resets to null,
                    // decides between restarting and leaving.
                    WantsExecute();
                    if(_curTarget != null)
                        Enter();
                    else
                        _owner.GotoNextState();
                }
                else
                {
                    _owner.GotoNextState();
                }
            }

            // After a restart on this tick the cycle time is 0, so even a hit point at fraction 0
            // waits for a later tick, since the comparison is strict.
            if (_nextHitIndex < _stats.Hits.Count &&
                _currentCycleTime > _stats.Hits[_nextHitIndex] * _stats.CycleLength)
            {
                _nextHitIndex++;

                // The stored target is hit without rechecking range or visibility at hit time.
                if (_curTarget != null)
                {
                    _curTarget.PreHit(_owner, _index, _stats, 0f);
                    _curTarget.OnHit(_owner, _index, _stats);
                }
            }
        }

        public void Exit()
        {
        }

        public void Destroy()
        {
            _owner = null;
            _stats = null;
        }
    }
}
