/*
 * Chomp finds the nearest hero that passes its targeting checks, strikes it at the cycle fractions
 * listed in Hits, and holds it as a captive. Setup stores the stats and the owner. CanExecute and
 * WantsExecute decide whether a use may start. Enter spends a use, starts the cooldown and picks a
 * first captive, then Simulate picks again and strikes at each hit time before moving the owner to
 * its next state. CanAttack holds every targeting rule and is shared by all three selection loops,
 * and while _captive is set no new use can start.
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
    public class Chomp : ISkill
    {
        public void Setup(byte index, HeroSkillStats stats, IHero owner)
        {
            _index = index;
            _owner = owner;
            _stats = stats;

            // Squared once so the circle test can compare squared lengths; Range 3 gives 9.
            _rangeSquare = stats.Range * stats.Range;
            // Starting at float.MinValue makes the elapsed-time term huge, so Cooldown never
            // blocks the first use.
            _cooldownStartTime = float.MinValue;
        }

        /// <summary>
        /// A use needs no captive held, a use left and the cooldown elapsed. MaxUses 0 means
        /// unlimited, and with MaxUses 2 the third call returns false. The cooldown test is strict:
        /// with Cooldown 5 started at 10, time 15 fails and 15.1 passes.
        /// </summary>
        public bool CanExecute()
        {
            return _captive == null &&
                   (_stats.MaxUses == 0 || _useCount < _stats.MaxUses) &&
                   _owner.Match.GetTimeSinceBattleStart() - _cooldownStartTime > _stats.Cooldown;
        }

        /// <summary>
        /// True as soon as one active hero passes CanAttack; Enter later picks the nearest.
        /// </summary>
        public bool WantsExecute()
        {
            var heroes = _owner.Match.ActiveHeroes;
            for (var j = 0; j < heroes.Count; j++)
            {
                var target = heroes[j];

                if(CanAttack(target))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Every filter must pass: target type, lane, visibility, range, facing arc and the
        /// InstantKill effect check.
        /// </summary>
        private bool CanAttack(IHero other)
        {
            var canTargetType = (_stats.TargetType == BattleTargetFilter.All) || (other == _owner && _stats.TargetType == BattleTargetFilter.Self)
                                                         || (other.PlayerIndex == _owner.PlayerIndex &&
                                                             _stats.TargetType == BattleTargetFilter.Ally)
                                                         || (other.TeamIndex == _owner.TeamIndex &&
                                                             other.UniqueId != _owner.UniqueId &&
                                                             _stats.TargetType == BattleTargetFilter.Team)
                                                         || (other.TeamIndex != _owner.TeamIndex &&
                                                             _stats.TargetType == BattleTargetFilter.Enemy);

            // A target whose stats set NoLaneCheck passes whatever LaneFilterType says.
            var canLaneTarget = other.Stats.NoLaneCheck || ((_stats.LaneFilterType == BattleTargetLaneFilter.All) || (other.LaneIndex == _owner.LaneIndex &&
                                                                _stats.LaneFilterType == BattleTargetLaneFilter.Same)
                                                            || (other.LaneIndex != _owner.LaneIndex &&
                                                                _stats.LaneFilterType == BattleTargetLaneFilter.Different));

            // An Unblockable attack always passes. Otherwise the target is hidden only when its
            // CurrentInvisibility holds every bit of the attack type, so flags that share only
            // some bits still let the hit through.
            var canBeHit = _stats.Type == BattleAttackType.Unblockable || other.CurrentInvisibility == 0
                                                                       || other.CurrentInvisibility != 0 &&
                                                                       (other.CurrentInvisibility & _stats.Type) != _stats.Type;

            var isInRange = false;
            // A rectangle is measured along the target's facing less CollisionRadius, and across
            // it less HalfWidth. Example: 5 along the facing with CollisionRadius 2 leaves 3,
            // which passes for Range 3; the side gap must be strictly below Range.
            if (other.Stats.ShapeType == HeroShapeType.Rectangle)
            {
                var deltaPosition = _owner.WorldPosition - other.WorldPosition;
                var longDistance = Math.Abs(deltaPosition.ScalarProject(other.Direction)) - other.Stats.CollisionRadius;
                var sideDir = Vector3D.CrossProduct(other.Direction, new Vector3D(0, 1)).Unit();
                var sideDistance = Math.Abs(deltaPosition.ScalarProject(sideDir)) - other.Stats.HalfWidth;
                isInRange = longDistance <= _stats.Range && sideDistance < _stats.Range;
            }
            else
            {
                // For circles the squared centre distance is reduced by each radius squared, then
                // compared with the squared range. Example: centres 4 apart with radii 1 and 1
                // give 16 − 1 − 1 = 14, above 9 for Range 3, so the target is out of range.
                var distance = (other.WorldPosition - _owner.WorldPosition).LengthSquare - _owner.Stats.CollisionRadius * _owner.Stats.CollisionRadius - other.Stats.CollisionRadius * other.Stats.CollisionRadius;
                isInRange = distance <= _rangeSquare;
            }


                                                                  
            // A CosArc of -1 disables the facing test. The offset is normalised, so the dot
            // product does not depend on distance.
            var isCosArc = _stats.CosArc == -1 ||
                           Vector3D.Dot(_owner.Direction, (other.WorldPosition - _owner.WorldPosition).Unit()) >= _stats.CosArc;

            // Heroes whose effect invisibility carries the InstantKill bit are never chosen.
            var canRecieveInstantKill = (other.CurrentEffectInvisibility & BattleSkillEffectType.InstantKill) == 0;

            return canTargetType && canLaneTarget && canBeHit && isInRange && isCosArc && canRecieveInstantKill;
        }

        public List<IHero> FindTargets()
        {
            return null;
        }

        /// <summary>
        /// Enter must run before Simulate: it resets the cycle clock and hit index, spends a use
        /// and starts the cooldown from the current battle time.
        /// </summary>
        public void Enter()
        {
            _currentCycleTime = 0;
            _nextHitIndex = 0;
            _useCount++;
            _cooldownStartTime = _owner.Match.GetTimeSinceBattleStart();
            
            // The nearest hero is measured by squared centre distance among those passing
            // CanAttack, and on a tie the earlier hero in ActiveHeroes is kept. If none pass,
            // _captive stays null.
            var rangeSq = float.MaxValue;
            var heroes = _owner.Match.ActiveHeroes;
            for (var j = 0; j < heroes.Count; j++)
            {
                var target = heroes[j];
                if (CanAttack(target))
                {
                    var currentRangeSq = (target.WorldPosition - _owner.WorldPosition).LengthSquare;
                    if (currentRangeSq < rangeSq)
                    {
                        rangeSq = currentRangeSq;
                        _captive = target;
                        // The eta given to PreHit is the first hit's time: CycleLength 2 with
                        // Hits[0] 0.25 gives 0.5.
                        _captive.PreHit(_owner, _index, _stats, (_stats.CycleLength * _stats.Hits[0]));
                    }
                }
            }
        }

        public void Simulate(float deltaTime)
        {
            _currentCycleTime += deltaTime;
            // Hits holds fractions of CycleLength and the test is strict, so CycleLength 2 with
            // Hits [0.25, 0.75] strikes once the clock passes 0.5 and again past 1.5. At most one
            // hit fires per call.
            if (_nextHitIndex < _stats.Hits.Count && _currentCycleTime > _stats.Hits[_nextHitIndex] * _stats.CycleLength)
            {
                _nextHitIndex++;
                // The captive is cleared and chosen again, so each hit goes to whichever valid
                // hero is nearest at that moment.
                _captive = null;
                var rangeSq = float.MaxValue;
                var heroes = _owner.Match.ActiveHeroes;
                for (var j = 0; j < heroes.Count; j++)
                {
                    var target = heroes[j];
                    if (CanAttack(target))
                    {
                        var currentRangeSq = (target.WorldPosition - _owner.WorldPosition).LengthSquare;
                        if (currentRangeSq < rangeSq)
                        {
                            rangeSq = currentRangeSq;
                            _captive = target;
                            _captive.PreHit(_owner, _index, _stats, (_stats.CycleLength * _stats.Hits[0]));
                        }
                    }
                }

                if (_captive != null)
                {
                    LoggerManager.GetCurrentLogger().DebugFormat("Oni Chomp has captive: {0}", _captive.UniqueId);
                    // The hit lands only if the captive's CurrentImmunity lacks some bit of the
                    // attack type; the spawn below runs either way.
                    if ((_captive.CurrentImmunity & _stats.Type) != _stats.Type)
                    {
                        _captive.OnHit(_owner, _index, _stats);
                        _captive.CurrentInvisibility = BattleAttackType.Undetectable;
                        // The captive is marked Undetectable, and this skill listens to its state
                        // changes so that its death clears _captive.
                        _captive.OnStateChange += TargetOnStateChange;
                    }

                    // SpawnId 0 means no minion; otherwise the minion is placed at the owner's
                    // lane position.
                    if (_stats.SpawnId != 0)
                    {
                        var minion = (IHero) _owner.Match.SpawnById(_owner, _index, _stats.SpawnType, _stats.SpawnId, -1, null, new Vector3D());
                        minion.LanePosition = _owner.LanePosition;
                    }
                }
            }

            // This check comes after the hit test, so a hit due in the final frame still fires
            // before the owner moves on.
            if (_currentCycleTime >= _stats.CycleLength)
            {
                _owner.GotoNextState();
            }
        }

        /// <summary>
        /// The captive's death frees the skill, so CanExecute can pass again.
        /// </summary>
        private void TargetOnStateChange(HeroStatus heroStatus)
        {
            if (heroStatus == HeroStatus.Dead)
            {
                _captive = null;
            }
        }

        public void Exit() { }

        public void Destroy() { }

        private byte _index;

        private IHero _owner;
        private HeroSkillStats _stats;

        private IHero _captive;

        private float _rangeSquare;
        private float _currentCycleTime;
        private float _cooldownStartTime;
        private int _useCount;
        private int _nextHitIndex;
    }
}
