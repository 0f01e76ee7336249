/*
 * Passive skill that fires when the owner changes to the Dead state. It scans the match's active
 * heroes, and for each one that passes the target, lane, stealth and range tests it either hits
 * the hero directly or spawns a SpawnId object aimed at it. Setup subscribes to the owner's
 * state-change event, which is the only trigger for the effect, since WantsExecute always returns
 * false and Simulate does nothing.
 */
using System;
using System.Collections.Generic;
using PrileTia.Endgods.BattleLogic.Heroes;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.Domain.HeroInfo;
using PrileTia.Endgods.Domain.Script;
using PrileTia.Endgods.Util;

namespace PrileTia.Endgods.BattleLogic.Skills
{
    /// <summary>
    /// 死亡时对范围内的目标造成伤害或召唤
    /// </summary>
    public class ExplodeOnDeath : ISkill
    {
        private byte _index;
        private HeroSkillStats _stats;
        private IHero _owner;

        public void Setup(byte index, HeroSkillStats stats, IHero owner)
        {
            _index = index;
            _stats = stats;
            _owner = owner;

            // Without this subscription the death effect never runs.
            _owner.OnStateChange += OwnerOnStateChange;
        }

        private void OwnerOnStateChange(HeroStatus heroStatus)
        {
            if (heroStatus != HeroStatus.Dead)
                return;

            // Positions are read at the moment of the state change, so range is measured from
            // where the owner died.
            float rangeSquared = _stats.Range * _stats.Range;
            List<IHero> activeHeroes = _owner.Match.ActiveHeroes;

            for (int i = 0; i < activeHeroes.Count; i++)
            {
                var target = activeHeroes[i];
                // Unlike Team, the Ally case has no UniqueId check, so the owner itself can match
                // Ally.
                bool isFilterOk = _stats.TargetType == BattleTargetFilter.All ||
                                  target == _owner && _stats.TargetType == BattleTargetFilter.Self ||
                                  target.PlayerIndex == _owner.PlayerIndex && _stats.TargetType == BattleTargetFilter.Ally ||
                                  target.TeamIndex == _owner.TeamIndex && target.UniqueId != _owner.UniqueId &&
                                  _stats.TargetType == BattleTargetFilter.Team ||
                                  target.TeamIndex != _owner.TeamIndex && _stats.TargetType == BattleTargetFilter.Enemy;
                // NoLaneCheck targets bypass the lane filter; otherwise All, Same or Different is
                // applied against the owner's lane.
                bool isLaneOk = target.Stats.NoLaneCheck ||
                                (_stats.LaneFilterType == BattleTargetLaneFilter.All ||
                                 target.LaneIndex == _owner.LaneIndex && _stats.LaneFilterType == BattleTargetLaneFilter.Same || 
                                 target.LaneIndex != _owner.LaneIndex && _stats.LaneFilterType == BattleTargetLaneFilter.Different);
                // A target passes when it is visible or the attack type is Unblockable. Otherwise
                // it passes only if its invisibility bits do not cover every bit of the attack
                // type.
                bool isStealthOk = !(_stats.Type != BattleAttackType.Unblockable && target.CurrentInvisibility != 0) ||
                                   target.CurrentInvisibility != 0 &&
                                   !((target.CurrentInvisibility & _stats.Type) == _stats.Type);
                
                bool isRangeOk = false;

                // Rectangular targets get a linear check along and across their direction against
                // Range. Other shapes compare squared centre distance minus both squared radii
                // with the squared range.
                if (target.Stats.ShapeType == HeroShapeType.Rectangle)
                {
                    Vector3D v = _owner.WorldPosition - target.WorldPosition;
                    //直线方向偏移距离
                    float longitudinal = Math.Abs(v.ScalarProject(target.Direction)) - target.Stats.CollisionRadius;
                    Vector3D unitRight = (Vector3D.CrossProduct(target.Direction, new Vector3D(0f, 1f, 0f))).Unit();
                    //直线垂直方向偏移距离
                    float lateral = Math.Abs(v.ScalarProject(unitRight)) - target.Stats.HalfWidth;
                    isRangeOk = longitudinal <= _stats.Range && lateral < _stats.Range;
                }
                else
                {
                    Vector3D pos = target.WorldPosition - _owner.WorldPosition;
                    float dist = pos.LengthSquare - _owner.Stats.CollisionRadius * _owner.Stats.CollisionRadius - target.Stats.CollisionRadius * target.Stats.CollisionRadius;
                    isRangeOk = dist <= rangeSquared;
                }
                
                if (isFilterOk && isLaneOk && isStealthOk && isRangeOk)
                {
                    // SpawnId 0 means a direct hit, with PreHit before OnHit. Any other value
                    // spawns one object per matching target, passing that target alone in the
                    // list.
                    if (_stats.SpawnId == 0)
                    {
                        target.PreHit(_owner, _index, _stats, 0f);
                        target.OnHit(_owner, _index, _stats);
                    }
                    else
                    {
                        List<IHero> spawnTargets = new List<IHero>(){target};
                        _owner.Match.SpawnById(_owner, _index, _stats.SpawnType, _stats.SpawnId, -1, spawnTargets, default(Vector3D));
                    }
                }
            }
        }

        public bool CanExecute()
        {
            return true;
        }

        public bool WantsExecute()
        {
            return false;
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
        }

        public void Exit()
        {
        }

        public void Destroy()
        {
        }
    }
}
