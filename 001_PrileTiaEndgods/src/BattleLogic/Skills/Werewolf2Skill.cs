/*
 * Runs an attack mode in three phases: a transform delay, a repeating hit cycle on one target, and
 * a reverse transform delay before the owner goes to its next state. WantsExecute picks the first
 * valid target in HeroSort's PriorityDistance order and stores it in _currentTarget, which Enter
 * then pre-hits and watches for death. Simulate deals hits at the Hits fractions of a cycle scaled
 * by attack speed, and can optionally heal the owner and move mana between players. When the
 * target dies, or no new target is found, the reverse delay runs and the cooldown starts once it
 * ends.
 */
using PrileTia.Endgods.BattleLogic.Heroes;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.Domain.HeroInfo;
using PrileTia.Endgods.Util;
using Newtonsoft.Json;

namespace PrileTia.Endgods.BattleLogic.Skills
{
    /// <summary>
    /// Optional settings read from HeroSkillStats.Extra. The field defaults apply when Extra is
    /// null or a field is absent from it.
    /// </summary>
    public class WerewolfSkillExtraInfo
    {
        public bool LifeSteal = false;
        public bool ManaSteal = false;
        public int ManaStealAmount = 0;
        /// <summary>
        /// Seconds counted down in Simulate before the first cycle starts; ReverseTranformDelay is
        /// counted down before the owner leaves the skill.
        /// </summary>
        public float TranformDelay = 0f;
        public float ReverseTranformDelay = 0f;
    }
    public class Werewolf2Skill : ISkill
    {
        private HeroSkillStats _stats;
        private IHero _owner;
        private Match _match;
        private readonly HeroSort _sorter = new HeroSort();

        private float _rangeSquared;
        private float _cooldownStartTime;
        private float _currentCycleTime;
        private byte _index;
        private IHero _currentTarget;
        /// <summary>
        /// The hero currently carrying the OnTargetChangeState subscription. Enter compares it with
        /// _currentTarget so the handler is not attached twice.
        /// </summary>
        private IHero _newTarget;
        private int _nextHitIndex;
        /// <summary>
        /// CycleLength divided by the owner's attack speed multiplier. It is recomputed in Enter so
        /// that speed changes between casts take effect.
        /// </summary>
        private float _cycleLength;
        private WerewolfSkillExtraInfo _extra;

        private bool _lifeSteal;
        /// <summary>
        /// The cooldown CanExecute actually checks. Enter sets it to 0 and only the target's death
        /// sets it back to Cooldown, so a cast that ends without a kill leaves no cooldown.
        /// </summary>
        private float _coolDown;
        private bool _manaSteal;
        private int _manaStealAmount;

        private float _currentTransformDelay;
        private float _currentReverseTransformDelay;

        public void Setup(byte index, HeroSkillStats stats, IHero owner)
        {
            _index = index;
            _stats = stats;
            _owner = owner;
            _match = owner.Match;
            _rangeSquared = _stats.Range * _stats.Range;
            _cooldownStartTime = float.MinValue;

            _sorter.Owner = owner;
            _sorter.Cond = BattleSortCondition.PriorityDistance;
            // Example: CycleLength 2 with a multiplier of 1.25 gives a 1.6 second cycle.
            _cycleLength = stats.CycleLength / owner.AttackSpeedMuliplier;
            
            _coolDown = _stats.Cooldown;
            if (_stats.Extra != null)
            {
                // Round-trips through JSON to turn the untyped Extra value into the typed class.
                // If Extra is null, the defaults of WerewolfSkillExtraInfo are used instead.
                _extra = JsonConvert.DeserializeObject<WerewolfSkillExtraInfo>(JsonConvert.SerializeObject(_stats.Extra));
                _lifeSteal = _extra.LifeSteal;
                _manaSteal = _extra.ManaSteal;
                // _manaStealAmount and _extra.ManaStealAmount hold the same number. Simulate uses
                // the first for the owner's gain and the second for the target's loss.
                _manaStealAmount = _extra.ManaStealAmount;
            }
            else
            {
                _extra = new WerewolfSkillExtraInfo();
            }
        }

        public bool CanExecute()
        {
            // Besides the cooldown, the skill cannot start while the owner is dead or has zero
            // health.
            return _owner.CurrentState != HeroStatus.Dead
                   && _owner.Health > 0
                   && _match.GetTimeSinceBattleStart() - _cooldownStartTime > _coolDown;
        }

        public virtual bool WantsExecute()
        {
            var target = FindTarget();
            if (target != null)
            {
                // The found target is stored as a side effect, and Enter relies on WantsExecute
                // having run first.
                _currentTarget = target;
                return true;
            }
            return false;
        }

        private IHero FindTarget()
        {
            // A new list is built on each call, sorted, and its first element taken; an empty list
            // gives null.
            var heroes = new System.Collections.Generic.List<IHero>();
            foreach (var other in _match.ActiveHeroes)
            {
                if (IsValidTarget(other))
                {
                    heroes.Add(other);
                }
            }
            heroes.Sort(_sorter);
            return heroes.Count > 0 ? heroes[0] : null;
        }

        private bool IsValidTarget(IHero other)
        {
            bool isValidTarget =(other == _owner
                && _stats.TargetType == BattleTargetFilter.Self
                || other.PlayerIndex == _owner.PlayerIndex && other.UniqueId != _owner.UniqueId
                && _stats.TargetType == BattleTargetFilter.Ally
                || other.TeamIndex == _owner.TeamIndex && other.UniqueId != _owner.UniqueId
                && _stats.TargetType == BattleTargetFilter.Team
                || other.TeamIndex != _owner.TeamIndex
                && _stats.TargetType == BattleTargetFilter.Enemy);

            bool isValidLane = other.Stats.NoLaneCheck ||
                               (_stats.LaneFilterType == BattleTargetLaneFilter.None
                               || other.LaneIndex == _owner.LaneIndex
                               && _stats.LaneFilterType == BattleTargetLaneFilter.Same
                               || other.LaneIndex != _owner.LaneIndex
                               && _stats.LaneFilterType == BattleTargetLaneFilter.Different);

            // An Artifact-type skill needs the target to carry some invisibility bits. Any skill
            // is blocked when the target's invisibility covers every bit of its Type.
            var ignoresInvisibility = other.CurrentInvisibility == 0 && _stats.Type != BattleAttackType.Artifact
                                      || other.CurrentInvisibility != 0 
                                                && (other.CurrentInvisibility & _stats.Type) != _stats.Type;
            if (!isValidTarget || !isValidLane || !ignoresInvisibility || other.WantsRemove)
                return false;

            // Example: CosArc 0.5 accepts targets within 60 degrees of the owner's facing, and -1
            // accepts any direction.
            bool isWithinArc = _stats.CosArc == -1
                || Vector3D.Dot(_owner.Direction, (other.WorldPosition - _owner.WorldPosition).Unit()) 
                >= _stats.CosArc;

            bool hasValidDistance = false;

            // Rectangles use the other hero's facing and the horizontal axis across it, both
            // against the unsquared Range; circles compare squared values.
            if (other.Stats.ShapeType == HeroShapeType.Rectangle)
            {
                Vector3D diff = _owner.WorldPosition - other.WorldPosition;
                float forwardDistance = System.Math.Abs(diff.ScalarProject(other.Direction)) - other.Stats.CollisionRadius;
                Vector3D rightDirection = Vector3D.CrossProduct(other.Direction, new Vector3D(0, 1, 0)).Unit();
                float rightDistance = System.Math.Abs(diff.ScalarProject(rightDirection)) - other.Stats.HalfWidth;
                hasValidDistance = forwardDistance <= _stats.Range && rightDistance < _stats.Range;
            }
            else
            {
                float distance = (other.WorldPosition - _owner.WorldPosition).LengthSquare
                                 - _owner.Stats.CollisionRadius * _owner.Stats.CollisionRadius
                                 - other.Stats.CollisionRadius * other.Stats.CollisionRadius;
                hasValidDistance = distance <= _rangeSquared;
            }

            return isWithinArc && hasValidDistance;
        }

        public void Enter()
        {
            // Every entry restarts the transform delay and clears _coolDown.
            _currentTransformDelay = _extra.TranformDelay;
            _currentCycleTime = 0;
            _nextHitIndex = 0;
            _coolDown = 0;

            // The PreHit duration is the unscaled time to the first hit plus the transform delay.
            // Example: CycleLength 2, Hits[0] 0.25 and TranformDelay 0.5 give 2 × 0.25 + 0.5 =
            // 1.0.
            var duration = _stats.CycleLength;
            _cycleLength = _stats.CycleLength / _owner.AttackSpeedMuliplier;
            if (_stats.Hits.Count > 0)
                duration *= _stats.Hits[0];
            duration += _currentTransformDelay;
            
            // Skips re-subscribing and PreHit when the target is the same one already subscribed,
            // so the death handler is not attached twice.
            if (_currentTarget != null && !_currentTarget.Equals(_newTarget))
            {
                if (_newTarget != null)
                    _newTarget.OnStateChange -= OnTargetChangeState;
                _currentTarget.PreHit(_owner, _index, _stats, duration);
                _currentTarget.OnStateChange += OnTargetChangeState;
                _newTarget = _currentTarget;
            }
        }

        public void Simulate(float deltaTime)
        {
            // Only one phase runs per tick, so the tick that ends the transform delay does not
            // advance the cycle.
            if (_currentTransformDelay > 0)
            {
                _currentTransformDelay -= deltaTime;
            }
            else if (_currentReverseTransformDelay > 0)
            {
                _currentReverseTransformDelay -= deltaTime;
                if (_currentReverseTransformDelay <= 0)
                {
                    // The cooldown is measured from the end of the reverse transform, not from
                    // Enter.
                    _cooldownStartTime = _owner.Match.GetTimeSinceBattleStart();
                    _owner.GotoNextState();
                }
            }
            else
            {
                _currentCycleTime += deltaTime;
                if (_currentCycleTime >= _cycleLength)
                {
                    // At each cycle end the target is checked again, and it is replaced by the
                    // best valid hero if it no longer qualifies.
                    if (_currentTarget == null || !IsValidTarget(_currentTarget))
                    {
                        var target = FindTarget();
                        if (target == null)
                        {
                            // When no target is found, the reverse delay starts, or the skill ends
                            // at once if that delay is zero or less.
                            _currentReverseTransformDelay = _extra.ReverseTranformDelay;
                            if (_currentReverseTransformDelay <= 0)
                            {
                                _cooldownStartTime = _owner.Match.GetTimeSinceBattleStart();
                                _owner.GotoNextState();
                            }
                            return;
                        }

                        // Moves the death subscription from the old target to the new one and
                        // keeps _newTarget in step.
                        if (_currentTarget != null)
                        {
                            _currentTarget.OnStateChange -= OnTargetChangeState;
                        }

                        _currentTarget = target;
                        _currentTarget.OnStateChange += OnTargetChangeState;
                        _newTarget = target;
                    }

                    // Resetting both counters starts a new cycle, so the hit marks repeat every
                    // cycle.
                    _nextHitIndex = 0;
                    _currentCycleTime = 0;
                }

                // Hit marks are fractions of the scaled cycle, and at most one mark is handled per
                // tick. Example: mark 0.5 with a 1.6 second cycle hits once cycle time exceeds
                // 0.8.
                if (_currentTarget != null && _nextHitIndex < _stats.Hits.Count 
                        && _currentCycleTime > _stats.Hits[_nextHitIndex] * _cycleLength)
                {
                    // get hit and deal damage
                    _nextHitIndex++;
                    _currentTarget.OnHit(_owner, _index, _stats);
                    if (_lifeSteal)
                    {
                        // Heals by the magnitude of Damage, so a negative Damage also heals; the
                        // result is capped at the owner's base Health.
                        _owner.Health = (_owner.Health + System.Math.Abs(_stats.Damage)).Clamp(0, _owner.Stats.Health);
                    }

                    if (_manaSteal)
                    {
                        var owner = _owner.Match.Players[_owner.PlayerIndex];
                        // The lower clamp bound is the current mana, so this step never lowers it.
                        // Example: 8 mana, InitialMana 10 and an amount of 5 give 10.
                        owner.CurrentMana = (owner.CurrentMana + _manaStealAmount).Clamp(owner.CurrentMana, owner.InitialMana);

                        var target = _owner.Match.Players[_currentTarget.PlayerIndex];
                        // The target's player loses the amount, floored at zero.
                        target.CurrentMana = (target.CurrentMana - _extra.ManaStealAmount).Clamp(0, target.InitialMana);
                    }

                }
            }
        }

        private void OnTargetChangeState(HeroStatus heroStatus)
        {
            if (heroStatus == HeroStatus.Dead)
            {
                _coolDown = _stats.Cooldown;
                // Transform back to normal
                _currentReverseTransformDelay = _extra.ReverseTranformDelay;
                _currentTarget.OnStateChange -= OnTargetChangeState;
                // If ReverseTranformDelay is zero or less, Simulate keeps cycling with no target
                // and looks for a new one at the next cycle end.
                _currentTarget = null;
            }
        }

        public void Exit()
        {
        }

        public void Destroy()
        {
            if (_currentTarget != null)
            {
                _currentTarget.OnStateChange -= OnTargetChangeState;
            }
            _owner = null;
            _stats = null;
            _match = null;
        }
    }
}
