/*
 * Periodic skill that moves mana between players. Enter stamps the cooldown start and resets the
 * cycle, and each Simulate tick advances it. At each hit point listed in the stats, it walks the
 * match's active heroes; for every valid target it changes that hero's player's mana by Damage and
 * raises the owner's player's mana by the absolute Damage. Valid targets are Artifact heroes that
 * pass the target filter, lane filter and range test. The owner leaves the state once the cycle
 * length is reached.
 */
using System;
using PrileTia.Endgods.BattleLogic.Heroes;
using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.Domain.HeroInfo;
using PrileTia.Endgods.Domain.Script;
using PrileTia.Endgods.Util;

namespace PrileTia.Endgods.BattleLogic.Skills
{
    /// <summary>
    /// 德古拉2技能
    /// 周期性技能
    /// 周期内的施放点，按伤害值改变范围内目标所属玩家的魔法，自身玩家加相同数值的魔法
    /// </summary>
    public class Dracula2Mana : ISkill
    {
        private IHero _owner;
        private HeroSkillStats _stats;
        private Match _match;

        private float _currentCycleTime;
        private int _nextHitIndex;

        /// <summary>
        /// Range is squared once in Setup so the distance test can compare squared lengths without
        /// a square root.
        /// </summary>
        private float _rangeSquared;
        private float _cooldownStartTime;

        public void Setup(byte index, HeroSkillStats stats, IHero owner)
        {
            _owner = owner;
            _stats = stats;

            _match = owner.Match;
            _rangeSquared = stats.Range * stats.Range;
        }

        public bool CanExecute()
        {
            // Cooldown counts from the time stamped by Enter. The field starts at zero, so the
            // first use waits until more than Cooldown seconds have passed since battle start.
            return _match.GetTimeSinceBattleStart() - _cooldownStartTime > _stats.Cooldown;
        }

        public bool WantsExecute()
        {
            int count = _match.ActiveHeroes.Count;

            for (int j = 0; j < count; j++)
            {
                if (IsValidTarget(_match.ActiveHeroes[j]))
                    return true;
            }

            return false;
        }

        public void Enter()
        {
            _cooldownStartTime = _match.GetTimeSinceBattleStart();

            _currentCycleTime = 0f;
            _nextHitIndex = 0;
        }

        private bool IsValidTarget(IHero other)
        {
            // Only Artifact heroes can be targets, whatever the target filter says.
            if (!(other is Artifact))
                return false;

            bool type = _stats.TargetType == BattleTargetFilter.All ||
                        other == _owner && _stats.TargetType == BattleTargetFilter.Self ||
                        !(other.PlayerIndex != _owner.PlayerIndex ||
                          other.UniqueId == _owner.UniqueId ||
                          _stats.TargetType != BattleTargetFilter.Ally) ||
                        !(other.TeamIndex != _owner.TeamIndex ||
                          other.UniqueId == _owner.UniqueId ||
                          _stats.TargetType != BattleTargetFilter.Team) ||
                        other.TeamIndex != _owner.TeamIndex && _stats.TargetType == BattleTargetFilter.Enemy;
            bool lane = _stats.LaneFilterType == BattleTargetLaneFilter.All ||
                        other.LaneIndex == _owner.LaneIndex && _stats.LaneFilterType == BattleTargetLaneFilter.Same ||
                        other.LaneIndex != _owner.LaneIndex && _stats.LaneFilterType == BattleTargetLaneFilter.Different;

            // The squared radii of both heroes are subtracted from the squared centre distance
            // before comparing with the squared range; e.g. distance 5 with radii 1 and 2 gives 25
            // - 1 - 4 = 20, which passes for Range 5 (25).
            bool distance = (other.WorldPosition - _owner.WorldPosition).LengthSquare -
                            other.Stats.CollisionRadius * other.Stats.CollisionRadius -
                            _owner.Stats.CollisionRadius * _owner.Stats.CollisionRadius <= _rangeSquared;

            if (type && lane && distance)
                return true;

            return false;
        }

        public void Simulate(float deltaTime)
        {
            _currentCycleTime += deltaTime;

            // Reaching the cycle length ends the state, and the else means no hit fires on that
            // same tick.
            if (_currentCycleTime >= _stats.CycleLength)
            {
                _owner.GotoNextState();
            }
            else if (_nextHitIndex < _stats.Hits.Count &&
                     _currentCycleTime > _stats.Hits[_nextHitIndex] * _stats.CycleLength)
            {
                _nextHitIndex++;

                int validTargets = _match.ActiveHeroes.Count;
                for (int j = 0; j < validTargets; j++)
                {
                    if (IsValidTarget(_match.ActiveHeroes[j]))
                    {
                        var targetPlayer = _match.Players[_match.ActiveHeroes[j].PlayerIndex];
                        // Damage is added to the target player's mana, so a negative Damage drains
                        // it, and the result is clamped to 0..InitialMana; e.g. mana 3 with Damage
                        // -5 gives 0.
                        var deductedValue = Utilities.Clamp(targetPlayer.CurrentMana + _stats.Damage, 0,
                            targetPlayer.InitialMana);
                        targetPlayer.CurrentMana = deductedValue;

                        // The owner's player gains |Damage| once per valid target, clamped to
                        // InitialMana, however much the target actually lost.
                        var ownerPlayer = _match.Players[_owner.PlayerIndex];
                        var addedValue = Utilities.Clamp(ownerPlayer.CurrentMana + Math.Abs(_stats.Damage), 0,
                            ownerPlayer.InitialMana);
                        ownerPlayer.CurrentMana = addedValue;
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
