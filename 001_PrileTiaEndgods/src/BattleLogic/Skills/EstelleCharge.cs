/*
 * Forced-movement skill that drives the owner along its lane path and hits each valid hero in
 * range once per leg. Every Simulate tick moves the owner by a fraction of the lane. It turns back
 * when the owner reaches the path end and flags the owner for removal when it returns to the
 * start. It then scans the match's active heroes and calls OnHit on those that pass the target,
 * lane, stealth and range tests. The ignore list holds heroes already hit and is cleared at the
 * turn, so a hero can be hit once going out and once coming back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
    /// 强制位移技能，位移到路线终点后开始反向滑动
    /// </summary>
    public class EstelleCharge: ISkill
    {
        private IHero _owner;
        private HeroSkillStats _stats;

        /// <summary>
        /// Speed is in lane-position units per second: ChargeSpeed divided by path length, so a
        /// speed of 10 on a 50-long path moves 0.2 of the lane per second.
        /// </summary>
        private float _chargeSpeed;
        private float _currentCycleTime;
        private float _rangeSquared;
        private List<IHero> _ignoreList = new List<IHero>();
        
        private byte _index;


        public void Setup(byte index, HeroSkillStats stats, IHero owner)
        {
            _index = index;
            _stats = stats;
            _owner = owner;

            _chargeSpeed = stats.ChargeSpeed / owner.CurrentPath.Length;
            _rangeSquared = stats.Range * _stats.Range;
        }

        public bool CanExecute()
        {
            return true;
        }

        public bool WantsExecute()
        {
            return true;
        }
        
        public List<IHero> FindTargets()
        {
            return null;
        }

        public void Enter()
        {
        }

        public void Simulate(float deltaTime)
        {
            _currentCycleTime += deltaTime;

            _owner.SetPosition(_owner.LanePosition + _chargeSpeed * deltaTime);
            // The turn and the removal depend on LanePosition landing within 0.00001 of 1 or 0
            // after SetPosition; the sign of the speed stops either test from firing while moving
            // the other way.
            if (Math.Abs(_owner.LanePosition - 1) < 0.00001f && _chargeSpeed > 0)
            {
                _chargeSpeed *= -1;
                _ignoreList.Clear();
            }

            if (Math.Abs(_owner.LanePosition) < 0.00001f && _chargeSpeed < 0)
            {
                // Removal is only flagged here; scanning and hitting still run for the rest of
                // this tick.
                _owner.WantsRemove = true;
            }

            var activeHeroes = _owner.Match.ActiveHeroes;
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
                // Heroes flagged NoLaneCheck are reachable from any lane. Otherwise only the
                // owner's lane counts, and the stats' lane filter is not consulted.
                bool isLaneCheckOut = target.Stats.NoLaneCheck || (target.LaneIndex == _owner.LaneIndex);
                // An invisible target is skipped only when its invisibility bits cover every bit
                // of the attack type; e.g. invisibility 0b0110 against type 0b0010 masks to 0b0010
                // and hides it, while type 0b1000 masks to 0 and still hits.
                bool isStealthOut = target.CurrentInvisibility == 0 || !((target.CurrentInvisibility & _stats.Type) == _stats.Type);
                bool isRangeOk = false;
                float checkDist;
                // Rectangles are tested in the target's own frame. The distance along its
                // direction minus its radius, and the sideways distance minus its half width, must
                // both be within the linear Range.
                if (target.Stats.ShapeType == HeroShapeType.Rectangle)
                {
                    Vector3D v = _owner.WorldPosition - target.WorldPosition;
                    //直线方向偏移距离
                    float longitudinal = Math.Abs(v.ScalarProject(target.Direction)) - target.Stats.CollisionRadius;
                    // Crossing the target's direction with the up axis gives the horizontal
                    // sideways axis of the rectangle.
                    Vector3D unitRight = (Vector3D.CrossProduct(target.Direction, new Vector3D(0f, 1f, 0f))).Unit();
                    //直线垂直方向偏移距离
                    float lateral = Math.Abs(v.ScalarProject(unitRight)) - target.Stats.HalfWidth;
                    isRangeOk = longitudinal <= _stats.Range && lateral < _stats.Range;
                    checkDist = Math.Min(longitudinal, lateral);
                    checkDist *= checkDist;
                }
                else
                {
                    // Circles compare the squared centre distance minus both squared radii with
                    // the squared range.
                    Vector3D pos = target.WorldPosition - _owner.WorldPosition;
                    checkDist = pos.LengthSquare - _owner.Stats.CollisionRadius * _owner.Stats.CollisionRadius - target.Stats.CollisionRadius * target.Stats.CollisionRadius;
                    isRangeOk = checkDist <= _rangeSquared;
                }                
                if (isFilter && isLaneCheckOut && isStealthOut &&
                    isRangeOk && !_ignoreList.Contains(target))
                {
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
            _stats = null;
            _owner = null;
        }
    }
}
