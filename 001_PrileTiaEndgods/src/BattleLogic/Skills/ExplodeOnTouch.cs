/*
 * Contact skill that waits until a valid hero touches the owner in its lane, then runs hit cycles.
 * At each hit point every valid hero within Range is hit, and the owner receives each effect
 * marked ApplyToOwner once per hero hit. When a cycle ends, the skill restarts itself if uses
 * remain and a hero is still touching; otherwise the owner moves to its next state. One
 * IsValidTarget serves both the touch test and the hit test, which differ only in range and lane
 * filter.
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
    /// 圈住对方
    /// </summary>
    public class ExplodeOnTouch : ISkill
    {
        private byte _index;
        private HeroSkillStats _stats;
        private IHero _owner;
        private float _rangeSquared;

        private float _currentCycleTime;
        private int _nextHitIndex;

        /// <summary>
        /// Counted in Enter, including restarts from Simulate. With MaxUses 0, CanExecute is never
        /// true.
        /// </summary>
        private byte _useCount;

        public void Setup(byte index, HeroSkillStats stats, IHero owner)
        {
            _index = index;
            _stats = stats;
            _owner = owner;

            _rangeSquared = _stats.Range * _stats.Range;
        }

        public bool CanExecute()
        {
            // Execution stops once the owner is flagged for removal.
            return !_owner.WantsRemove && _useCount < _stats.MaxUses;
        }

        public bool WantsExecute()
        {
            List<IHero> activeHeros = _owner.Match.ActiveHeroes;

            for (int i = 0; i < activeHeros.Count; i++)
            {
                // The touch test uses a tiny range of 0.00001 and the same lane, whatever the
                // stats' lane filter is. A circle therefore passes only when the squared centre
                // distance minus both squared radii is at most 0.00001.
                if (IsValidTarget(activeHeros[i], 0.00001f, BattleTargetLaneFilter.Same))
                    return true;
            }

            return false;
        }

        private bool IsValidTarget(IHero other, float range, BattleTargetLaneFilter laneFilter)
        {
            bool isFilterOk = _stats.TargetType == BattleTargetFilter.All ||
                              other == _owner && _stats.TargetType == BattleTargetFilter.Self ||
                              (other.PlayerIndex == _owner.PlayerIndex && _stats.TargetType == BattleTargetFilter.Ally) ||
                              (other.TeamIndex == _owner.TeamIndex && other.UniqueId != _owner.UniqueId && _stats.TargetType == BattleTargetFilter.Team) ||
                              (other.TeamIndex != _owner.TeamIndex && _stats.TargetType == BattleTargetFilter.Enemy);
            bool isLaneOk = other.Stats.NoLaneCheck || 
                                laneFilter == BattleTargetLaneFilter.All ||
                                (other.LaneIndex == _owner.LaneIndex && laneFilter == BattleTargetLaneFilter.Same) ||
                                (other.LaneIndex != _owner.LaneIndex && laneFilter == BattleTargetLaneFilter.Different) ||
                                other.LaneIndex == _owner.Match.Map.LaneCount;
            // Visible heroes pass; invisible ones pass only if their invisibility bits do not
            // cover every bit of the attack type.
            bool isStealthOk = other.CurrentInvisibility == 0 || 
                               other.CurrentInvisibility != 0 &&
                               !((other.CurrentInvisibility & _stats.Type) == _stats.Type);

            bool isRangeOk = false;
            if (other.Stats.ShapeType == HeroShapeType.Rectangle)
            {
                Vector3D v = _owner.WorldPosition - other.WorldPosition;
                //直线方向偏移距离
                float longitudinal = Math.Abs(v.ScalarProject(other.Direction)) - other.Stats.CollisionRadius;
                Vector3D unitRight = (Vector3D.CrossProduct(other.Direction, new Vector3D(0f, 1f, 0f))).Unit();
                //直线垂直方向偏移距离
                float lateral = Math.Abs(v.ScalarProject(unitRight)) - other.Stats.HalfWidth;
                // Rectangles take the square root of range as a linear distance, so the touch
                // test's 0.00001 becomes about 0.0032.
                float linearRange = (float)Math.Sqrt(range);
                isRangeOk = longitudinal <= linearRange && lateral < linearRange;
            }
            else
            {
                float checkDist = (other.WorldPosition - _owner.WorldPosition).LengthSquare - _owner.Stats.CollisionRadius * _owner.Stats.CollisionRadius - other.Stats.CollisionRadius * other.Stats.CollisionRadius;
                // For the circular case, range must already be squared by the caller. For
                // rectangles, its square root is compared as a plain linear distance.
                isRangeOk = checkDist <= range;
            }

            return isFilterOk && isLaneOk && isStealthOk && isRangeOk;
        }
        
        public List<IHero> FindTargets()
        {
            return null;
        }

        public void Enter()
        {
            _useCount++;

            _currentCycleTime = 0f;
            _nextHitIndex = 0;
        }

        public void Simulate(float deltaTime)
        {
            _currentCycleTime += deltaTime;

            // At cycle end the skill either re-enters, which resets the cycle and counts another
            // use, or hands control back to the owner.
            if (_currentCycleTime >= _stats.CycleLength)
            {
                if (CanExecute())
                {
                    if (WantsExecute())
                    {
                        Enter();
                    }
                    else
                    {
                        _owner.GotoNextState();
                    }
                }
                else
                {
                    _owner.GotoNextState();
                }
            }

            // This runs after a possible restart on the same tick, so it compares against the
            // reset cycle time of 0 and, being strict, cannot fire then.
            if (_nextHitIndex < _stats.Hits.Count &&
                _currentCycleTime > _stats.Hits[_nextHitIndex] * _stats.CycleLength)
            {
                _nextHitIndex++;

                // Squared here because IsValidTarget expects a squared range; Range 3 gives 9,
                // which rectangles turn back into 3.
                float rangeSquared = _stats.Range * _stats.Range;
                var activeHeros = _owner.Match.ActiveHeroes;

                for (int i = 0; i < activeHeros.Count; i++)
                {                    
                    if (IsValidTarget(activeHeros[i], rangeSquared, _stats.LaneFilterType))
                    {
                        activeHeros[i].PreHit(_owner, _index, _stats, 0f);
                        activeHeros[i].OnHit(_owner, _index, _stats);

                        // Owner effects are applied inside the per-target loop, so hitting three
                        // heroes applies each ApplyToOwner effect three times.
                        for (ushort j = 0; j < _stats.Effects.Count; j++)
                        {
                            var effect = _stats.Effects[j];
                            if (effect.ApplyToOwner == false)
                                continue;

                            // The loop index j is passed as the effect's index within the skill.
                            _owner.ApplySkillEffect(_owner, _index, j, effect);
                        }
                    }
                }
            }
        }

        public void Exit()
        {
        }

        public void Destroy()
        {
        }
    }
}
