/*
 * Changes a player's health, rather than a hero's, at timed hits in a cast cycle. Setup fixes
 * which player is hit, Enter starts the cooldown and the clock, and Simulate applies each hit time
 * once and leaves the state when CycleLength is reached.
 */
using PrileTia.Endgods.BattleLogic.Heroes;
using PrileTia.Endgods.BattleLogic.Skills.Base;
using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.Domain.HeroInfo;

namespace PrileTia.Endgods.BattleLogic.Skills {
    internal class PlayerHealthDamage : ISkill {
        private IHero _owner;
        private byte _index;
        private HeroSkillStats _stats;
        
        private float _currentCycleTime;
        private int _nextHitIndex;

        private float _cooldownStartTime;
        private Match _match;
        private int _targetPlayerIndex;

        public void Setup(byte index, HeroSkillStats stats, IHero owner) {
            _index = index;
            _stats = stats;
            _owner = owner;
            _match = owner.Match;
            _cooldownStartTime = float.MinValue;

            // Self targets the owner's player; any other target type uses the other index, so
            // owner 0 hits player 1 and owner 1 hits player 0.
            _targetPlayerIndex = stats.TargetType == BattleTargetFilter.Self ? owner.PlayerIndex : 1 - owner.PlayerIndex;
        }

        public bool CanExecute() {
            return _match.GetTimeSinceBattleStart() - _cooldownStartTime > _stats.Cooldown;
        }

        public bool WantsExecute() {
            return true;
        }

        public void Enter() {
            _cooldownStartTime = _match.GetTimeSinceBattleStart();

            _currentCycleTime = 0;
            _nextHitIndex = 0;
        }

        public void Simulate(float deltaTime) {
            _currentCycleTime += deltaTime;

            // Unlike the spawning skills, Hits here are seconds of cycle time, not fractions of
            // CycleLength.
            if (_nextHitIndex < _stats.Hits.Count && _currentCycleTime > _stats.Hits[_nextHitIndex]) {
                _nextHitIndex++;
                // Damage is added as it is, so its sign decides whether CurrentHealth goes up or
                // down.
                _owner.Match.Players[_targetPlayerIndex].CurrentHealth += _stats.Damage;
            }

            if (_currentCycleTime >= _stats.CycleLength) {
                _owner.GotoNextState();
            }
        }

        public void Exit() {
        }

        public void Destroy() {
            _owner = null;
            _stats = null;
        }
    }
}
