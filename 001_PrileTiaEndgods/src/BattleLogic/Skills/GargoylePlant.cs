/*
 * Plant skill that waits until its owner is first hit or reaches the end of its lane. After that,
 * at each hit time in its cycle, it strikes every active hero that passes its filters and range
 * test. Setup hooks the owner's hit event, and the first hit unhooks it and sets _shouldAttack;
 * WantsExecute also sets that flag once LanePosition reaches about 1. Enter counts a use and
 * rewinds the cycle, and Simulate fires the hits.
 */
using System;
using System.Collections.Generic;
using PrileTia.Endgods.BattleLogic.Heroes;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.Domain.HeroInfo;

namespace PrileTia.Endgods.BattleLogic.Skills
{
    public class GargoylePlant : ISkill
    {
        private byte _index;
        private HeroSkillStats _stats;
        private IHero _owner;
        private float _rangeSquared;
        private float _currentCycleTime;
        private int _nextHitIndex;
        /// <summary>
        /// Counted in Enter and checked against _stats.MaxUses in CanExecute.
        /// </summary>
        private byte _useCount;
        /// <summary>
        /// Set to true by the first owner hit or by reaching the lane end; nothing in this class
        /// sets it back to false, so once set the skill keeps wanting to run until CanExecute
        /// refuses.
        /// </summary>
        private bool _shouldAttack;


        public void Setup(byte index, HeroSkillStats stats, IHero owner)
        {
            _index = index;
            _stats = stats;
            _owner = owner;
            _rangeSquared = _stats.Range * _stats.Range;
            _owner.OnHitEvent += OnHitEvent;
        }

        private void OnHitEvent(IHero hero, IHero owner, int hit, HeroSkillStats skillStats)
        {
            // Unsubscribes on the first hit, so later hits do nothing more here; the flag already
            // holds.
            _owner.OnHitEvent -= OnHitEvent;
            _shouldAttack = true;
        }

        public bool CanExecute()
        {
            return !_owner.WantsRemove && _useCount < _stats.MaxUses;
        }

        public bool WantsExecute()
        {
            if (_owner.LanePosition >= .99999f)
                _shouldAttack = true;
            
            return _shouldAttack;
        }

        private bool IsValidTarget(IHero other, float range)
        {
            // Ally here matches every hero of the owner's player, the owner included, while Team
            // excludes the owner by UniqueId.
            var teamFilter = _stats.TargetType == BattleTargetFilter.All ||
                             (_stats.TargetType == BattleTargetFilter.Self && other == _owner) ||
                             (_stats.TargetType == BattleTargetFilter.Ally && other.PlayerIndex == _owner.PlayerIndex) ||
                             (_stats.TargetType == BattleTargetFilter.Team && other.TeamIndex == _owner.TeamIndex &&
                              other.UniqueId != _owner.UniqueId) ||
                             (_stats.TargetType == BattleTargetFilter.Enemy && other.TeamIndex != _owner.TeamIndex);
            var laneFilter =
                _stats.LaneFilterType == BattleTargetLaneFilter.All ||
                (_stats.LaneFilterType == BattleTargetLaneFilter.Same && other.LaneIndex == _owner.LaneIndex) ||
                (_stats.LaneFilterType == BattleTargetLaneFilter.Different &&
                 other.LaneIndex != _owner.LaneIndex);
            
            // A hidden target is still valid unless its invisibility flags contain every flag of
            // this skill's attack type.
            var invisibleFilter = other.CurrentInvisibility == 0 ||
                          other.CurrentInvisibility != 0 &&
                          !((other.CurrentInvisibility & _stats.Type) ==
                            _stats.Type);

          

            // The range passed in is already squared. Example: centres 5 apart, both collision
            // radii 1 and Range 5 give 25 - 1 - 1 = 23 <= 25, so the hero is in range.
            var rangeFilter = (other.WorldPosition - _owner.WorldPosition).LengthSquare - _owner.Stats.CollisionRadius * _owner.Stats.CollisionRadius - other.Stats.CollisionRadius * other.Stats.CollisionRadius<= range;

            return teamFilter && laneFilter && invisibleFilter && rangeFilter;
        }

        public List<IHero> FindTargets()
        {
            return null;
        }

        public void Enter()
        {
            _useCount++;
            _currentCycleTime = 0;
            _nextHitIndex = 0;
        }

        public void Simulate(float deltaTime)
        {
            _currentCycleTime += deltaTime;
            // At most one hit fires per step. Example: CycleLength 2 and Hits [0.5] fire on the
            // first step where the elapsed time passes 1.0.
            if (_nextHitIndex < _stats.Hits.Count &&
                _currentCycleTime > _stats.Hits[_nextHitIndex] * _stats.CycleLength)
            {
                _nextHitIndex++;
                var rangeSquared = _stats.Range * _stats.Range;

                var targets = _owner.Match.ActiveHeroes;
                for (int i = 0; i < targets.Count; i++)
                {
                    // Every active hero that passes the filters is hit, with no limit on count and
                    // no sorting; PreHit gets a zero lead time because the hit lands at once.
                    if (IsValidTarget(targets[i], rangeSquared))
                    {
                        targets[i].PreHit(_owner, _index, _stats, 0f);
                        targets[i].OnHit(_owner, _index, _stats);

                        // Only effects flagged ApplyToOwner are used here, and they go to the
                        // owner once per valid target, so three targets apply each such effect
                        // three times.
                        for (ushort effect = 0; effect < _stats.Effects.Count; effect++)
                        {
                            var effectStats = _stats.Effects[effect];
                            if (!effectStats.ApplyToOwner)
                                continue;
                            _owner.ApplySkillEffect(_owner, _index, effect, effectStats);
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
