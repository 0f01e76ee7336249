/*
 * Changes players' mana pools rather than hero health. Setup squares the range and leaves the
 * cooldown open, and CanExecute checks that cooldown. WantsExecute accepts a zero range outright,
 * or otherwise looks for an in-range Artifact among the match's active heroes. Enter starts the
 * cooldown and resets the cycle. Simulate waits one CycleLength, adds Damage to the chosen
 * players' mana, clamped between zero and InitialMana, and then moves the owner to its next state.
 */
using PrileTia.Endgods.BattleLogic.Heroes;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.Domain.HeroInfo;
using PrileTia.Endgods.Util;

namespace PrileTia.Endgods.BattleLogic.Skills
{
    public class PlayerManaDamage : ISkill
    {
        private IHero _owner;
        private HeroSkillStats _stats;
        private Match _match;

        private float _currentCycleTime;
        private int _nextHitIndex;
        private float _rangeSquared;
        private float _cooldownStartTime;

        public void Setup(byte index, HeroSkillStats stats, IHero owner)
        {
            _stats = stats;
            _owner = owner;
            _match = owner.Match;
            // Squared once so that IsValidTarget can compare squared distances without taking a
            // square root.
            _rangeSquared = stats.Range * stats.Range;
            // float.MinValue makes the elapsed time in CanExecute huge, so the first cast is not
            // held back by Cooldown.
            _cooldownStartTime = float.MinValue;
        }

        public bool CanExecute()
        {
            return _match.GetTimeSinceBattleStart() - _cooldownStartTime > _stats.Cooldown;
        }

        public bool WantsExecute()
        {
            // A range below 1e-05 counts as zero, and the skill then runs without needing any
            // target in reach.
            if (System.Math.Abs(_stats.Range) < 1e-05f)
                return true;
            for (var i = 0; i < _match.ActiveHeroes.Count; i++)
            {
                if (IsValidTarget(_match.ActiveHeroes[i]))
                    return true;
            }
            return false;
        }

        private bool IsValidTarget(IHero other)
        {
            // Only Artifact instances can pass; any other hero returns false.
            if (other is Artifact)
            {
                // && binds tighter than ||, so the leading Self test stands alone and lets any
                // Artifact pass. Ally and Team exclude the owner, and Enemy needs another team.
                var isValidTarget = _stats.TargetType == BattleTargetFilter.Self || other == _owner
                                    && _stats.TargetType == BattleTargetFilter.Self
                                    || other.PlayerIndex == _owner.PlayerIndex && other.UniqueId != _owner.UniqueId
                                    && _stats.TargetType == BattleTargetFilter.Ally
                                    || other.TeamIndex == _owner.TeamIndex && other.UniqueId != _owner.UniqueId
                                    && _stats.TargetType == BattleTargetFilter.Team
                                    || other.TeamIndex != _owner.TeamIndex
                                    && _stats.TargetType == BattleTargetFilter.Enemy;

                var isValidLane = _stats.LaneFilterType == BattleTargetLaneFilter.None
                                  || other.LaneIndex == _owner.LaneIndex
                                  && _stats.LaneFilterType == BattleTargetLaneFilter.Same
                                  || other.LaneIndex != _owner.LaneIndex
                                  && _stats.LaneFilterType == BattleTargetLaneFilter.Different;

                // Example: centres 5 apart with radii 1 and 2 give 25 - 1 - 4 = 20, which is
                // within a range of 5 (25).
                var hasValidDistance = (other.WorldPosition - _owner.WorldPosition).LengthSquare
                                       - (other.Stats.CollisionRadius * other.Stats.CollisionRadius)
                                       - (_owner.Stats.CollisionRadius * _owner.Stats.CollisionRadius) <= _rangeSquared;

                if (isValidTarget && isValidLane && hasValidDistance)
                    return true;
            }

            return false;
        }

        public System.Collections.Generic.List<IHero> FindTargets()
        {
            return null;
        }

        public void Enter()
        {
            // The cooldown is counted from the start of the cast, not its end.
            _cooldownStartTime = _match.GetTimeSinceBattleStart();
            _currentCycleTime = 0;
            _nextHitIndex = 0;
        }

        public void Simulate(float deltaTime)
        {
            _currentCycleTime += deltaTime;
            if (_currentCycleTime >= _stats.CycleLength)
            {
                // For a zero-range Ally skill, only the owner's own player gains Damage, once per
                // cycle.
                if (_stats.TargetType == BattleTargetFilter.Ally && System.Math.Abs(_stats.Range) < 1e-05f)
                {
                    var player = _match.Players[_owner.PlayerIndex];
                    player.CurrentMana = (player.CurrentMana + _stats.Damage).Clamp(0, player.InitialMana);
                }
                else if (_stats.TargetType == BattleTargetFilter.Enemy || _stats.TargetType == BattleTargetFilter.Ally)
                {
                    // Each valid target adds Damage to its player's pool, so two targets owned by
                    // one player change that pool twice. Self and Team filters change no mana
                    // here.
                    for (var i = 0; i < _match.ActiveHeroes.Count; i++)
                    {
                        if (IsValidTarget(_match.ActiveHeroes[i]))
                        {
                            var player = _match.Players[_match.ActiveHeroes[i].PlayerIndex];
                            player.CurrentMana = (player.CurrentMana + _stats.Damage).Clamp(0, player.InitialMana);
                        }
                    }
                }

                _owner.GotoNextState();
            }

            // Hit marks are fractions of CycleLength and only advance this counter. Example: mark
            // 0.5 with CycleLength 2 is passed once cycle time exceeds 1.
            if (_nextHitIndex < _stats.Hits.Count && _currentCycleTime > _stats.Hits[_nextHitIndex] * _stats.CycleLength)
            {
                _nextHitIndex++;
            }
        }

        public void Exit()
        {
        }

        public void Destroy()
        {
            _owner = null;
            _stats = null;
            _match = null;
        }
    }
}
