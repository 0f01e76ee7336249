/*
 * Deals timed blows to the opposing player's health once a Zeus or Hades owner has no traps left,
 * then flags the owner for removal. Here, hit marks are compared with the cycle time in seconds,
 * not as fractions of CycleLength.
 */
using PrileTia.Endgods.BattleLogic.Heroes;
using PrileTia.Endgods.Domain.HeroInfo;
using PrileTia.Endgods.Log;

namespace PrileTia.Endgods.BattleLogic.Skills
{
    public class ZeusHealthDamage : ISkill
    {
        private IHero _owner;
        private byte _index;
        private HeroSkillStats _stats;
        private float _currentCycleTime;
        private int _nextHitIndex;
        private bool _hasExecuted;

        protected readonly ILogger Logger = LoggerManager.GetCurrentLogger();

        public void Setup(byte index, HeroSkillStats stats, IHero owner)
        {
            _index = index;
            _stats = stats;
            _owner = owner;
        }

        public bool CanExecute()
        {
            // The skill runs once only, because _hasExecuted is set when the cycle passes
            // CycleLength.
            return !_hasExecuted;
        }

        public bool WantsExecute()
        {
            // Owners of any other type never want to run this skill.
            if (_owner is Zeus)
            {
                var zeus = (Zeus) _owner;
                return zeus.ActiveTraps == 0 && zeus.IsReady;
            } 
            else if (_owner is Hades)
            {
                var hades = (Hades) _owner;
                return hades.RemainingTraps == 0 && hades.IsReady;
            }
            return false;
        }

        public System.Collections.Generic.List<IHero> FindTargets()
        {
            return null;
        }

        public void Enter()
        {
            // Only the timer is reset here; the hit index is not rewound.
            _currentCycleTime = 0;
        }

        public void Simulate(float deltaTime)
        {
            _currentCycleTime += deltaTime;
            if (_nextHitIndex < _stats.Hits.Count && _currentCycleTime > _stats.Hits[_nextHitIndex])
            {
                // get hit and deal damage
                _nextHitIndex++;
                // Damage is added, so a negative value lowers health. 1 - PlayerIndex maps player
                // 0 to 1 and player 1 to 0, and at most one hit lands per tick.
                _owner.Match.Players[1 - _owner.PlayerIndex].CurrentHealth += _stats.Damage;
            }

            if (_currentCycleTime > _stats.CycleLength)
            {
                _hasExecuted = true;
                _owner.WantsRemove = true;
            }
        }

        public void Exit()
        {
        }

        public void Destroy()
        {
            _owner = null;
            _stats = null;
        }
    }
}
