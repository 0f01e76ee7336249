/*
 * Implements a skill in which the owner seizes the nearest enemy it may attack, then stays stunned
 * and undetectable until that enemy dies. WantsExecute warns the first valid enemy through PreHit,
 * Enter resets the timer, and Simulate picks the closest valid enemy by squared distance once the
 * cycle reaches the first hit time. A successful OnHit subscribes to the target's state changes,
 * applies owner-side effects and stuns the owner. TargetOnStateChange later drops the hide-mesh
 * effect, restores invisibility and moves the owner to where the target was. CanAttack is the
 * filter shared by the warning and the real selection.
 */
#region Import
using System.Collections.Generic;
using PrileTia.Endgods.BattleLogic.Heroes;
using PrileTia.Endgods.BattleLogic.SkillEffects;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.Domain.HeroInfo;

#endregion

namespace PrileTia.Endgods.BattleLogic.Skills
{
    public class Possess : ISkill
    {

        #region Class Member
        private byte _index;
        private IHero _owner;
        private HeroSkillStats _stats;
        private Match _match;
        /// <summary>
        /// Range squared once in Setup, so the round-shape check in CanAttack can compare squared
        /// lengths without a square root.
        /// </summary>
        private float _rangeSquared;
        private float _currentCycleTime;
        /// <summary>
        /// float.MinValue makes the first CanExecute pass whatever the Cooldown is.
        /// </summary>
        private float _cooldownStartTime;
        private int _useCount = 0;
        private int _nextHitIndex = 0;
        /// <summary>
        /// Set by Simulate and read again in TargetOnStateChange to place the owner at the target's
        /// last position.
        /// </summary>
        private IHero _target = null;
        /// <summary>
        /// Kept so the hide-mesh effect can be flagged for removal when the possessed target dies.
        /// </summary>
        private ISkillEffect _hideMeshEffect;
        #endregion

        #region Public Methods

        public void Setup(byte index, HeroSkillStats stats, IHero owner)
        {
            _index = index;
            _owner = owner;
            _stats = stats;
            _match = owner.Match;
            _rangeSquared = stats.Range*stats.Range;
            _cooldownStartTime = float.MinValue;
        }
        public bool CanExecute()
        {
            // Ready when more than Cooldown seconds have passed since the last use and uses
            // remain; a MaxUses of 0 means no limit.
            return (_match.GetTimeSinceBattleStart() - _cooldownStartTime > _stats.Cooldown && (_stats.MaxUses == 0 || _useCount < _stats.MaxUses));
        }

        public bool WantsExecute()
        {
            for (var i = 0; i < _match.ActiveHeroes.Count; i++)
            {
                var other = _match.ActiveHeroes[i];
                if (CanAttack(other))
                {
                    // Warns only the first valid enemy in ActiveHeroes, with an expected time of
                    // CycleLength times the first hit fraction; Simulate may later choose a
                    // different, closer enemy.
                    other.PreHit(_owner, _index, _stats, _stats.CycleLength * _stats.Hits[0]);
                    return true;
                }
            }

            return false;
        }

        private bool CanAttack(IHero other)
        {
            var isOpponent = other.TeamIndex != _owner.TeamIndex;
            var isEnemyTarget = isOpponent && _stats.TargetType == BattleTargetFilter.Enemy;
            // && binds tighter than ||, so NoLaneCheck accepts any lane; otherwise the lanes must
            // match and the lane filter must be Same.
            var sameLaneOrNotApplicable = other.Stats.NoLaneCheck || other.LaneIndex == _owner.LaneIndex && _stats.LaneFilterType == BattleTargetLaneFilter.Same;
            // The hero is skipped only when its invisibility covers every bit of this skill's
            // attack type.
            var notAffectedByAttakType = other.CurrentInvisibility == 0 || (other.CurrentInvisibility & _stats.Type) != _stats.Type;
            var inRange=false;
            if (other.Stats.ShapeType == HeroShapeType.Rectangle)
            {
                var distance = _owner.WorldPosition - other.WorldPosition;
                // For rectangles the offset is split along the target's facing (less
                // CollisionRadius) and across it (less HalfWidth); the first must be within Range
                // inclusive, the second strictly below it.
                var x = System.Math.Abs(distance.ScalarProject(other.Direction)) - other.Stats.CollisionRadius;
                var v = Vector3D.CrossProduct(other.Direction, new Vector3D(0, 1, 0)).Unit();
                var y = System.Math.Abs(distance.ScalarProject(v)) - other.Stats.HalfWidth;
                inRange = x <= _stats.Range && y < _stats.Range;
            }
            else
            {
                // Squared centre distance minus both squared radii, compared with Range squared:
                // centres 4 apart, radii 1 and 1, range 3 gives 16 - 1 - 1 = 14 > 9, so out of
                // range.
                var distance = (other.WorldPosition - _owner.WorldPosition).LengthSquare - (_owner.Stats.CollisionRadius * _owner.Stats.CollisionRadius) -
                               (other.Stats.CollisionRadius * other.Stats.CollisionRadius);
                inRange = distance <= _rangeSquared;
            }
            
            // A CosArc of -1 means every direction counts. The offset is normalised, so distance
            // does not scale this dot product.
            var inArc = _stats.CosArc == -1 || Vector3D.Dot(_owner.Direction, (other.WorldPosition - _owner.WorldPosition).Unit())  >= _stats.CosArc;
            // Excludes heroes whose effect invisibility covers Possess or that already have a
            // Possess effect applied.
            var noPossess = ((other.CurrentEffectInvisibility & BattleSkillEffectType.Possess) != BattleSkillEffectType.Possess
                && ((other.AppliedSkillEffectTypes & BattleSkillEffectType.Possess) != BattleSkillEffectType.Possess));
          
            return noPossess && isEnemyTarget && sameLaneOrNotApplicable && notAffectedByAttakType && inArc && inRange &&
                    other.CurrentState != HeroStatus.Dead;
        }

        public List<IHero> FindTargets()
        {
            return null;
        }

        public void Enter()
        {
            _nextHitIndex = 0;
            _currentCycleTime = 0;
        }

        public void Simulate(float deltaTime)
        {
            _currentCycleTime += deltaTime;

            // Hits entries are fractions of CycleLength: with CycleLength 2 and Hits[0] 0.5 the
            // hit fires on the first tick past 1 second; advancing _nextHitIndex lets each entry
            // fire once.
            if (_nextHitIndex < _stats.Hits.Count && _currentCycleTime > _stats.Hits[_nextHitIndex] * _stats.CycleLength)
            {
                _nextHitIndex++;
                _target = null;
                // Squared distances keep the same order as real distances, so the nearest hero
                // still wins.
                var lowestDistance = float.MaxValue;
                for (var i = 0; i < _match.ActiveHeroes.Count; i++)
                {
                    var other = _match.ActiveHeroes[i];
                    if (CanAttack(other))
                    {
                        var distance = (other.WorldPosition - _owner.WorldPosition).LengthSquare;
                        if (distance < lowestDistance)
                        {
                            lowestDistance = distance;
                            _target = other;
                        }
                    }
                }

                if (_target != null)
                {
                    var hit = _target.OnHit(_owner, _index, _stats);
                    if (hit)
                    {
                        // This subscription is what lets the target's death end the owner's stun.
                        _target.OnStateChange = _target.OnStateChange + TargetOnStateChange;
                        for (ushort i = 0; i < _stats.Effects.Count; i++)
                        {
                            var skillInitStats = _stats.Effects[i];
                            // Only effects marked ApplyToOwner are applied here, and all of them
                            // go to the owner itself.
                            if (!skillInitStats.ApplyToOwner)
                            {
                                continue;
                            }
                            ISkillEffect effect = _owner.ApplySkillEffect(_owner, _index, i, skillInitStats);
                            if (effect != null && effect.Stats.Type == BattleSkillEffectType.WraithHideMesh) _hideMeshEffect = effect;
                        }
                    }

                    // A use is counted even when OnHit returns false; the stun follows only a hit.
                    _useCount++;
                    _cooldownStartTime = _match.GetTimeSinceBattleStart();
                    if (hit)
                    {
                        // The Stun state does nothing by itself, so the owner waits there until
                        // TargetOnStateChange calls GotoNextState.
                        _owner.CurrentInvisibility = BattleAttackType.Undetectable;
                        _owner.ChangeState(HeroStatus.Stun);
                    }
                    else
                    {
                        _owner.GotoNextState();
                    }
                }
                else
                {
                    // No valid target at hit time: the skill ends without counting a use or
                    // starting the cooldown.
                    _owner.GotoNextState();
                }
            }
        }

        private void TargetOnStateChange(HeroStatus heroStatus)
        {
            if (heroStatus == HeroStatus.Dead)
            {
                if (_hideMeshEffect != null) _hideMeshEffect.WantsRemove = true;
                _owner.CurrentInvisibility = _owner.Stats.Invisibility;
                // The owner lands on its own path at the percentage nearest the target's last
                // world position.
                _owner.SetPosition(_owner.CurrentPath.GetPercentageWithPosition(_target.WorldPosition, 0.01f));
                _owner.GotoNextState();
            }
        }

        public void Exit()
        {
            
        }
        public void Destroy()
        {
            _stats = null;
            _owner = null;
            _match = null;
        }
   
        #endregion

    }
}
