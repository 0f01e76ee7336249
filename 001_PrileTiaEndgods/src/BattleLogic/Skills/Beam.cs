/*
 * Skill that picks the first active hero matching its targeting rules, turns the owner to face it,
 * and at the configured hit moments of each cycle strikes every hero lying along the beam line.
 * WantsExecute runs the wide arc search and stores the target. Enter restarts the cycle and
 * cooldown and re-aims. Simulate fires hits until the cycle length is reached. Both searches share
 * CanAttack; hits also need a near-zero arc and the line test in IsIntersecting.
 */
using System.Collections.Generic;
using PrileTia.Endgods.BattleLogic.Heroes;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.Domain.HeroInfo;

namespace PrileTia.Endgods.BattleLogic.Skills
{
    public class Beam : ISkill
    {
        private IHero _owner;
        private byte _index;
        private HeroSkillStats _stats;
        private float _cooldownStartTime;
        private float _currentCycleTime;
        private int _nextHitIndex;
        private IHero _target;

        public void Setup(byte index, HeroSkillStats stats, IHero owner)
        {
            _owner = owner;
            _index = index;
            _stats = stats;
            // float.MinValue lets the first cooldown check pass at battle start.
            _cooldownStartTime = float.MinValue;
        }

        public bool CanExecute()
        {
            return _owner.CurrentState != HeroStatus.Dead && _owner.Health > 0 && _owner.Match.GetTimeSinceBattleStart() - _cooldownStartTime > _stats.Cooldown;
        }

        public bool WantsExecute()
        {
            List<IHero> activeHeroes = _owner.Match.ActiveHeroes;
            // The first match in ActiveHeroes order wins. WantsExecute also turns the owner, so
            // calling it changes state.
            for (int i = 0; i < activeHeroes.Count; i++)
            {
                if (CanAttack(activeHeroes[i], _stats.CosArc))
                {
                    _target = activeHeroes[i];
                    _owner.Direction = activeHeroes[i].WorldPosition - _owner.WorldPosition;
                    return true;
                }
            }

            return false;
        }

        public List<IHero> FindTargets()
        {
            return null;
        }

        public void Enter()
        {
            _currentCycleTime = 0f;
            _nextHitIndex = 0;
            _cooldownStartTime = _owner.Match.GetTimeSinceBattleStart();
            if(_target != null)
            {
                // Re-aimed here because the target may have moved since WantsExecute ran.
                _owner.Direction = _target.WorldPosition - _owner.WorldPosition;
            }
        }

        public void Simulate(float deltaTime)
        {
            _currentCycleTime += deltaTime;
            // The method returns as soon as the cycle ends, so no hit is checked in that frame.
            if (_currentCycleTime >= _stats.CycleLength)
            {
                _owner.GotoNextState();
                return;
            }

            if (_nextHitIndex < _stats.Hits.Count && _currentCycleTime > _stats.Hits[_nextHitIndex] * _stats.CycleLength)
            {
                _nextHitIndex++;
                List<IHero> activeHeroes = _owner.Match.ActiveHeroes;
                for (int i = 0; i < activeHeroes.Count; i++)
                {
                    // Hits pass a much stricter arc value than targeting, so only heroes near the
                    // facing direction remain; IsIntersecting then checks how far each is from the
                    // line.
                    if (CanAttack(activeHeroes[i], 0.9999f))
                    {
                        if (IsIntersecting(activeHeroes[i]))
                        {
                            // PreHit runs before OnHit for every hero struck.
                            activeHeroes[i].PreHit(_owner, _index, _stats, 0);
                            activeHeroes[i].OnHit(_owner, _index, _stats);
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

        protected bool IsIntersecting(IHero other)
        {
            // Projects the offset onto the facing direction; the difference between the projection
            // and the offset is the sideways gap from the beam line.
            Vector3D target = other.WorldPosition - _owner.WorldPosition;
            Vector3D perpendicular = target.Project(_owner.Direction);

            // Two units are added to the hero's radius, widening the beam.
            float collisionRadius = other.Stats.CollisionRadius + 2;
            Vector3D distance = (perpendicular - target);
            // Height is ignored, so only the horizontal gap counts.
            distance.Y = 0;
            bool isIntersecting = distance.LengthSquare < collisionRadius * collisionRadius;
            return isIntersecting;
        }

        private bool CanAttack(IHero other, float cosArc)
        {
            float rangeSquared = _stats.Range * _stats.Range;
            bool canTarget = _stats.TargetType == BattleTargetFilter.All ||
                             (other == _owner && _stats.TargetType == BattleTargetFilter.Self) ||
                             (other.PlayerIndex == _owner.PlayerIndex && _stats.TargetType == BattleTargetFilter.Ally) ||
                             (other.TeamIndex == _owner.TeamIndex && other.UniqueId != _owner.UniqueId && _stats.TargetType == BattleTargetFilter.Team) ||
                             (other.TeamIndex != _owner.TeamIndex && _stats.TargetType == BattleTargetFilter.Enemy);
            bool canTargetLane = other.Stats.NoLaneCheck || _stats.LaneFilterType == BattleTargetLaneFilter.All ||
                                 (other.LaneIndex == _owner.LaneIndex &&
                                  _stats.LaneFilterType == BattleTargetLaneFilter.Same) ||
                                 (other.LaneIndex != _owner.LaneIndex &&
                                  _stats.LaneFilterType == BattleTargetLaneFilter.Different);
            // A hero with invisibility is skipped only when its flags cover every bit of the
            // skill's Type; a partial overlap still allows targeting.
            bool canTargetIncognito = other.CurrentInvisibility == BattleAttackType.None || (other.CurrentInvisibility != BattleAttackType.None && (other.CurrentInvisibility & _stats.Type) != _stats.Type);
            // A cosArc of -1 turns the arc check off.
            bool canTargetInArc = cosArc == -1 || Domain.Vector3D.Dot(_owner.Direction, (other.WorldPosition - _owner.WorldPosition)) >= cosArc;
            // Subtracts both squared radii rather than the square of their sum. At distance 10
            // with radii 2 and 3 the value is 100 - 4 - 9 = 87: out of range for Range 9 (81), in
            // range for Range 10 (100).
            bool isInRange = (other.WorldPosition - _owner.WorldPosition).LengthSquare -
                             _owner.Stats.CollisionRadius * _owner.Stats.CollisionRadius -
                             other.Stats.CollisionRadius * other.Stats.CollisionRadius <= rangeSquared;
            return canTarget && canTargetLane && canTargetIncognito && canTargetInArc && isInRange && other.CurrentState != HeroStatus.Dead;
        }
    }
}
