/*
 * Runs a melee skill that picks the highest-ranked valid target, lands hits at set fractions of an
 * attack cycle, and on every Nth hit moves mana from the target's player to the owner's player.
 * Setup runs once; after that WantsExecute picks and stores a target, Enter starts the cycle and
 * warns that target of the coming hit, and Simulate advances time each tick. FindTarget and
 * IsValidTarget share one filter covering team, lane, visibility, removal, cone and range. That
 * filter is used both to pick a target and to recheck it at each cycle boundary.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using PrileTia.Endgods.BattleLogic.Heroes;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.Domain.HeroInfo;
using PrileTia.Endgods.Util;

namespace PrileTia.Endgods.BattleLogic.Skills
{
    public class Bloodhowler2Melee : ISkill
    {
        private HeroSkillStats _stats;
        private IHero _owner;
        private Match _match;

        private float _rangeSquared;
        private float _cooldownStartTime;
        private float _currentCycleTime;
        /// <summary>
        /// Slot index of this skill on the owner, passed unchanged to PreHit and OnHit.
        /// </summary>
        private byte _index;

        private IHero _currentTarget;
        /// <summary>
        /// Last target that PreHit was sent to, so Enter does not warn the same hero twice in a
        /// row.
        /// </summary>
        private IHero _newTarget;
        /// <summary>
        /// Position in _stats.Hits of the next hit still due in the current cycle.
        /// </summary>
        private int _nextHitIndex;
        private float _cycleLength;
        private Bloodhowler2MeleeExtra _extra;
        private float _coolDown;
        /// <summary>
        /// Counts hits across cycles and across Enter calls; it is reset only when a mana steal
        /// fires.
        /// </summary>
        private int _manaStealHitCount = 0;

        public void Setup(byte index, HeroSkillStats stats, IHero owner)
        {
            _index = index;
            _stats = stats;
            _owner = owner;
            _match = owner.Match;
            // Stored squared so the circle range check in IsValidTarget needs no square root.
            _rangeSquared = _stats.Range * _stats.Range;
            // Starting at float.MinValue makes the elapsed time huge, so the first CanExecute
            // passes the cooldown test.
            _cooldownStartTime = float.MinValue;
            _sorter.Owner = owner;
            _sorter.Cond = BattleSortCondition.PriorityDistance;
            // Attack speed shortens the cycle: a CycleLength of 1.2 with a multiplier of 1.5 gives
            // 0.8 seconds.
            _cycleLength = stats.CycleLength / owner.AttackSpeedMuliplier;
            _coolDown = _stats.Cooldown;
            if (_stats.Extra != null)
            {
                // Round-trips Extra through JSON to turn the loosely typed stats value into the
                // typed extra; when Extra is null, _extra stays null and Simulate steals no mana.
                _extra = JsonConvert.DeserializeObject<Bloodhowler2MeleeExtra>(JsonConvert.SerializeObject(_stats.Extra));
            }
        }
        
        public bool CanExecute()
        {
            // The elapsed-time test is strict: with a cooldown of 3 started at time 10, the skill
            // is allowed only once battle time is past 13.
            var result = _owner.CurrentState != HeroStatus.Dead && _owner.Health > 0 &&
                         _match.GetTimeSinceBattleStart() - _cooldownStartTime > _coolDown;
            return result;
        }

        public virtual bool WantsExecute()
        {
            // Has a side effect: a found target replaces _currentTarget even before Enter runs.
            IHero target = FindTarget();
            if (target != null)
            {
                _currentTarget = target;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Setup gives the sorter the owner and the PriorityDistance condition, so the first
        /// element after sorting is the preferred target.
        /// </summary>
        private readonly HeroSort _sorter = new HeroSort();

        private IHero FindTarget()
        {
            List<IHero> availableTargets = new List<IHero>();
            List<IHero> heroes = _match.ActiveHeroes;
            for (int i = 0; i < heroes.Count; ++i)
            {
                IHero other = heroes[i];
                if (IsValidTarget(other))
                {
                    availableTargets.Add(other);
                }
            }

            availableTargets.Sort(_sorter);

            // Returns null when no hero passes IsValidTarget, which Simulate treats as the signal
            // to leave the skill.
            return availableTargets.Count > 0 ? availableTargets[0] : null;
        }

        private bool IsValidTarget(IHero other)
        {
            // None accepts anyone, Self only the owner, Ally the owner's player's other heroes,
            // Team the owner's team except itself, and Enemy any hero on another team.
            var isValidTargetType = _stats.TargetType == BattleTargetFilter.None ||
                                     (
                                         (other == _owner && _stats.TargetType == BattleTargetFilter.Self) ||
                                         (
                                             other.PlayerIndex == _owner.PlayerIndex &&
                                             other.UniqueId != _owner.UniqueId &&
                                             _stats.TargetType == BattleTargetFilter.Ally
                                         ) ||
                                         (
                                             other.TeamIndex == _owner.TeamIndex &&
                                             other.UniqueId != _owner.UniqueId &&
                                             _stats.TargetType == BattleTargetFilter.Team
                                         ) ||
                                         (
                                             other.TeamIndex != _owner.TeamIndex &&
                                             _stats.TargetType == BattleTargetFilter.Enemy
                                         )
                                     );

            // A target whose stats set NoLaneCheck passes whatever lane filter the skill has.
            bool isValidLaneType = other.Stats.NoLaneCheck || _stats.LaneFilterType == BattleTargetLaneFilter.None ||
                                   (
                                       (other.LaneIndex == _owner.LaneIndex && _stats.LaneFilterType == BattleTargetLaneFilter.Same) ||
                                       (other.LaneIndex != _owner.LaneIndex && _stats.LaneFilterType == BattleTargetLaneFilter.Different)
                                   );

            // Invisibility and attack type are bit flags: an uninvisible target is visible to
            // every type but Artifact, and an invisible one is hidden only if its flags cover
            // every bit of the skill's type.
            bool isVisible = (other.CurrentInvisibility == 0 && _stats.Type != BattleAttackType.Artifact) ||
                         (other.CurrentInvisibility != 0 && (other.CurrentInvisibility & _stats.Type) != _stats.Type);

            if (isValidTargetType &&
                isValidLaneType &&
                isVisible &&
                !other.WantsRemove)
            {
                // CosArc of -1 means no cone limit; the cosine is scaled by the offset length so the
                // dot product with the raw offset is compared without dividing.
                Vector3D offset = other.WorldPosition - _owner.WorldPosition;
                bool angleCheck = _stats.CosArc == -1 ||
                                 Vector3D.Dot(_owner.Direction, offset) >= _stats.CosArc * (float)Math.Sqrt(offset.LengthSquare);
                bool distanceCheck = false;

                // For rectangles, the distance is measured separately along the target's facing
                // and across it, minus the collision radius and the half width.
                if (other.Stats.ShapeType == HeroShapeType.Rectangle)
                {
                    Vector3D relativePosition = _owner.WorldPosition - other.WorldPosition;
                    float distanceFromFront =
                        Math.Abs(relativePosition.ScalarProject(other.Direction)) - other.Stats.CollisionRadius;
                    // Crossing the facing with the up axis gives the horizontal sideways direction
                    // of the rectangle.
                    Vector3D perpendicular = Vector3D.CrossProduct(other.Direction, new Vector3D(0, 1, 0)).Unit();
                    float distanceFromSide = Math.Abs(relativePosition.ScalarProject(perpendicular)) - other.Stats.HalfWidth;

                    distanceCheck = distanceFromFront <= _stats.Range && distanceFromSide < _stats.Range;
                }
                else
                {
                    // Subtracts squared radii, not radii: distance 5, radii 1 and 2 give 25 - 1 -
                    // 4 = 20, which fails a range of 4 (16).
                    float xSquare = ((other.WorldPosition - _owner.WorldPosition).LengthSquare - _owner.Stats.CollisionRadius * _owner.Stats.CollisionRadius) -
                           other.Stats.CollisionRadius * other.Stats.CollisionRadius;
                    distanceCheck = xSquare <= _rangeSquared;
                }

                return angleCheck && distanceCheck;
            }

            return false;
        }

        public void Enter()
        {
            // The cooldown is measured from the moment the skill is entered, not from when it
            // ends.
            _cooldownStartTime = _owner.Match.GetTimeSinceBattleStart();
            _currentCycleTime = 0;
            _nextHitIndex = 0;
            _coolDown = 0;
            // The warning time uses the base CycleLength, not the attack-speed-scaled
            // _cycleLength, times the first hit fraction.
            var timeTillHit = _stats.CycleLength;
            // Recomputed on every entry so changes to the attack speed multiplier apply from the
            // next cycle.
            _cycleLength = _stats.CycleLength / _owner.AttackSpeedMuliplier;
            if (_stats.Hits.Count > 0) timeTillHit *= _stats.Hits[0];
            if (_currentTarget != null && !_currentTarget.Equals(_newTarget))
            {
                _currentTarget.PreHit(_owner, _index, _stats, timeTillHit);
                _newTarget = _currentTarget;
            }
        }

        public void Simulate(float deltaTime)
        {
            _currentCycleTime += deltaTime;

            // At each cycle boundary the target is kept if still valid, otherwise replaced, and
            // the hit sequence restarts.
            if (_currentCycleTime >= _cycleLength)
            {
                if (_currentTarget == null ||
                    !IsValidTarget(_currentTarget))
                {
                    IHero newTarget = FindTarget();
                    if (newTarget == null)
                    {
                        // With no valid target left the owner moves on; returning here skips any
                        // hit this tick.
                        _owner.GotoNextState();
                        return;
                    }

                    _currentTarget = newTarget;
                }

                _nextHitIndex = 0;
                _currentCycleTime = 0;
            }

            // Hits holds cycle fractions: with an 0.8 second cycle and Hits [0.5], the hit lands
            // once time passes 0.4; at most one hit fires per tick.
            if (_currentTarget != null && _nextHitIndex < _stats.Hits.Count &&
                _currentCycleTime > _stats.Hits[_nextHitIndex] * _cycleLength)
            {
                _nextHitIndex++;
                _currentTarget.OnHit(_owner, _index, _stats);
                 _manaStealHitCount++;
                // With a ManaStealInterval of 3 the steal fires on hits 3, 6, 9 and so on; without
                // Extra the counter still rises but nothing is stolen.
                if (_extra != null && _manaStealHitCount >= _extra.ManaStealInterval)
                {
                    _manaStealHitCount = 0;
                    var ownerPlayer = _owner.Match.Players[_owner.PlayerIndex];
                    // The owner's mana can rise up to InitialMana but never drop below its current
                    // value here.
                    ownerPlayer.CurrentMana = Utilities.Clamp(ownerPlayer.CurrentMana + _extra.ManaStealAmount,
                        ownerPlayer.CurrentMana, ownerPlayer.InitialMana);
                    Player targetPlayer = _owner.Match.Players[_currentTarget.PlayerIndex];
                    // The stolen amount is taken from the player who owns the hit hero, and that
                    // player's mana cannot go below 0.
                    targetPlayer.CurrentMana = Utilities.Clamp(targetPlayer.CurrentMana - _extra.ManaStealAmount, 0,
                        targetPlayer.InitialMana);
                }
                
            }
        }

        public void Exit()
        {
        }

        public void Destroy()
        {
            // Drops references so the skill holds no owner, stats or match after teardown.
            _owner = null;
            _stats = null;
            _match = null;
        }
    }
}
