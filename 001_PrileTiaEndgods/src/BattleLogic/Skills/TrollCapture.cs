/*
 * Lets the owner seize one hero and hold it until the owner dies, the captive dies, either hero
 * changes player, or the skill exits. Enter picks the first active hero that passes CanAttack and
 * hits it once. It then sets CurrentEffectInvisibility to All on both heroes and subscribes to the
 * captive's death and player-index events; with no match, the owner moves straight to its next
 * state. While a captive is held, CanExecute is false and every hit on the owner is passed on to
 * the captive. ReleaseCaptive undoes the hold by restoring each hero's EffectImmunity and
 * advancing the captive's state.
 */
using PrileTia.Endgods.BattleLogic.Heroes;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.Domain.HeroInfo;
using PrileTia.Endgods.Log;

namespace PrileTia.Endgods.BattleLogic.Skills
{
    public class TrollCapture : ISkill
    {
        private byte _index;
        private HeroSkillStats _stats;
        private IHero _owner;
        /// <summary>
        /// The held hero, or null when nothing is held; CanExecute allows a new capture only while
        /// this is null.
        /// </summary>
        private IHero _captive;

        protected readonly ILogger Logger = LoggerManager.GetCurrentLogger();

        public void Setup(byte index, HeroSkillStats stats, IHero owner)
        {
            _index = index;
            _stats = stats;
            _owner = owner;
            // Hit forwarding and owner-death handling are subscribed once here, whereas the
            // owner's player-index handler is added in each Enter.
            _owner.OnHitEvent += OwnerOnHitEvent;
            
            _owner.OnStateChange += OwnerOnStateChange;
        }

        private void OwnerOnStateChange(HeroStatus heroStatus)
        {
            if (heroStatus == HeroStatus.Dead)
            {
                // Unsubscribes before releasing, so this handler acts only on the first Dead
                // state.
                _owner.OnStateChange -= OwnerOnStateChange;
                ReleaseCaptive();
            }
        }

        private void OwnerOnPlayerIndexChanged()
        {
            // If the owner now belongs to the captive's player, the hold ends and the owner moves
            // on.
            if (_captive != null && _owner.PlayerIndex == _captive.PlayerIndex)
            {
                ReleaseCaptive();
                _owner.GotoNextState();
            }
        }

        public bool CanExecute()
        {
            return _captive == null;
        }

        public bool WantsExecute()
        {
            var heroes = _owner.Match.ActiveHeroes;
            for (var i = 0; i < heroes.Count; i++)
            {
                var other = heroes[i];
                if (CanAttack(other))
                    return true;
            }
            return false;
        }
        
        private void ReleaseCaptive()
        {
            // A captive at zero or less health is left untouched here, and _captive keeps pointing
            // at it.
            if (_captive != null && _captive.Health >  0)
            {
                _captive.OnStateChange -= CaptiveOnStateChange;
                _captive.OnPlayerIndexChanged -= CaptiveOnPlayerIndexChanged;
                _captive.GotoNextState();
                // Both heroes get back their base EffectImmunity in place of the All mask set in
                // Enter.
                _captive.CurrentEffectInvisibility = _captive.Stats.EffectImmunity;
                _captive = null;
                _owner.CurrentEffectInvisibility = _owner.Stats.EffectImmunity;
            }
        }

        private bool CanAttack(IHero other)
        {
            var rangeSquared = _stats.Range * _stats.Range;
            
            // && binds tighter than ||. Unlike the Team case, Ally has no UniqueId check, so an
            // Ally filter also matches the owner itself.
            var isValidTarget = (other == _owner
                                 && _stats.TargetType == BattleTargetFilter.Self
                                 || other.PlayerIndex == _owner.PlayerIndex 
                                 && _stats.TargetType == BattleTargetFilter.Ally
                                 || other.TeamIndex == _owner.TeamIndex && other.UniqueId != _owner.UniqueId
                                 && _stats.TargetType == BattleTargetFilter.Team
                                 || other.TeamIndex != _owner.TeamIndex
                                 && _stats.TargetType == BattleTargetFilter.Enemy);

            // NoLaneCheck on the other hero skips the lane filter entirely.
            var isValidLane = other.Stats.NoLaneCheck
                              || _stats.LaneFilterType == BattleTargetLaneFilter.None
                              || other.LaneIndex == _owner.LaneIndex
                              && _stats.LaneFilterType == BattleTargetLaneFilter.Same
                              || other.LaneIndex != _owner.LaneIndex
                              && _stats.LaneFilterType == BattleTargetLaneFilter.Different;
            
            // Type is treated as a bit mask, and the target is hidden only when its invisibility
            // has every bit of Type set. Example: Type 0b0100 against invisibility 0b0110 gives
            // 0b0100, so the target is skipped; against 0b0010 it is kept.
            var ignoresInvisibility = other.CurrentInvisibility == 0
                                      || other.CurrentInvisibility != 0 
                                                && (other.CurrentInvisibility & _stats.Type) != _stats.Type;

            bool hasValidDistance;
            // Rectangles measure distance along the other hero's facing, less CollisionRadius, and
            // across it, less HalfWidth, each against the plain Range. Example: an offset of 5
            // ahead with radius 2 gives 3, which passes for a Range of 3.
            if (other.Stats.ShapeType == HeroShapeType.Rectangle)
            {
                Vector3D diff = _owner.WorldPosition - other.WorldPosition;
                float forwardDistance = System.Math.Abs(diff.ScalarProject(other.Direction)) - other.Stats.CollisionRadius;
                var rightDirection = Vector3D.CrossProduct(other.Direction, new Vector3D(0, 1, 0)).Unit();
                float rightDistance = System.Math.Abs(diff.ScalarProject(rightDirection)) - other.Stats.HalfWidth;
                hasValidDistance = forwardDistance <= _stats.Range && rightDistance < _stats.Range;
            }
            else
            {
                // Circles compare the squared centre distance minus both squared radii with the
                // squared range.
                float distance = (other.WorldPosition - _owner.WorldPosition).LengthSquare
                                 - _owner.Stats.CollisionRadius * _owner.Stats.CollisionRadius
                                 - other.Stats.CollisionRadius * other.Stats.CollisionRadius;
                hasValidDistance = distance <= rangeSquared;
            }

            // A CosArc of -1 means no arc limit. The offset is normalised, so the dot product does
            // not grow with distance.
            var isWithinArc = _stats.CosArc == -1
                              || Vector3D.Dot(_owner.Direction, (other.WorldPosition - _owner.WorldPosition).Unit()) 
                              >= _stats.CosArc;

            // Dead heroes are rejected here, together with the geometry results.
            return isValidTarget && isValidLane && ignoresInvisibility && hasValidDistance && isWithinArc && other.CurrentState != HeroStatus.Dead;
        }
        
        public System.Collections.Generic.List<IHero> FindTargets()
        {
            return null;
        }

        public void Enter()
        {
            if (_owner == null)
                return;
            
            // This subscription is added on every Enter, so the owner's player changes are only
            // watched from the first cast on.
            _owner.OnPlayerIndexChanged += OwnerOnPlayerIndexChanged;
            
            var heroes = _owner.Match.ActiveHeroes;
            // Takes the first attackable non-null hero in ActiveHeroes order, with no sorting by
            // distance or priority.
            for (var i = 0; i < heroes.Count; i++)
            {
                var other = heroes[i];
                if (other == null)
                    continue;

                if (!CanAttack(other)) continue;
                
                _captive = other;
                break;
            }

            if (_captive != null)
            {
                // The captive is pre-hit with a zero duration and hit once. Both heroes then get
                // the All effect mask, which ReleaseCaptive later restores.
                _captive.PreHit(_owner, _index, _stats, 0);
                _captive.OnHit(_owner, _index, _stats);
                _captive.CurrentEffectInvisibility = BattleSkillEffectType.All;
                _captive.OnStateChange += CaptiveOnStateChange;
                _captive.OnPlayerIndexChanged += CaptiveOnPlayerIndexChanged;
                _owner.CurrentEffectInvisibility = BattleSkillEffectType.All;
            }
            else
            {
                // With no target, the cast ends at once and no captive events are subscribed.
                _owner.GotoNextState();
            }
        }

        private void CaptiveOnPlayerIndexChanged()
        {
            // The captive has switched to the owner's player, so the owner moves on first and then
            // the hold is released.
            if (_captive.PlayerIndex == _owner.PlayerIndex)
            {
                _owner.GotoNextState();
                ReleaseCaptive();
            }
        }

        private void CaptiveOnStateChange(HeroStatus heroStatus)
        {
            if (heroStatus == HeroStatus.Dead)
            {
                // _captive is cleared directly here rather than through ReleaseCaptive, which
                // requires positive health.
                _captive.OnStateChange -= CaptiveOnStateChange;
                _captive.OnPlayerIndexChanged -= CaptiveOnPlayerIndexChanged;
                _captive = null;
                // The owner's immunity is restored and its state advanced only while the owner is
                // still alive.
                if (_owner.Health > 0)
                {
                    _owner.CurrentEffectInvisibility = _owner.Stats.EffectImmunity;
                    _owner.GotoNextState();
                }
            }
        }

        private void OwnerOnHitEvent(IHero hero, IHero attacker, int i, HeroSkillStats stats)
        {
            if (_captive != null)
            {
                // Passes the attacker and its skill's Damage to the captive for every hit the
                // owner receives while holding it.
                _captive.OnHit(attacker, stats.Damage);
            }
        }

        public void Simulate(float deltaTime)
        {
            
        }

        public void Exit()
        {
            // Logs the owner's id and health on each exit before releasing the captive.
            Logger.Warn("Troll Capture exit ID " + _owner.UniqueId + ", hp " + _owner.Health);
            ReleaseCaptive();
        }

        public void Destroy()
        {
            _stats = null;
            _owner = null;
        }
    }
}
