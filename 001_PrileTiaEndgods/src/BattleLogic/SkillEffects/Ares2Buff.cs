/*
 * A damage-over-time effect. Setup binds it to its caster, and Apply picks the target, resets both
 * timers and raises the applied event. Each Simulate call then deals Stats.Damage to the target
 * every Interval until Duration has passed.
 */
using PrileTia.Endgods.BattleLogic.Heroes;
using PrileTia.Endgods.Domain.HeroInfo;
using PrileTia.Endgods.Log;

namespace PrileTia.Endgods.BattleLogic.SkillEffects
{
    class Ares2Buff : ISkillEffect 
    {
        readonly ILogger Logger = LoggerManager.GetCurrentLogger(); 
        IHero _owner;
        IHero _target;
        float _currentInterval;
        float _timePassed;
        byte _attackIndex;
        ushort _effectIndex;

        public SkillEffectStats Stats { get; private set; }
        public bool WantsRemove { get; set; }
        public int TeamIndex { get; set; }

        public void Setup(IHero owner, SkillEffectStats stats
            , byte attackIndex, ushort effectIndex)
        {
            _owner = owner;
            _attackIndex = attackIndex;
            _effectIndex = effectIndex;
            Stats = stats;
            TeamIndex = owner.TeamIndex;
        }

        public void Apply(IHero hero)
        {
            _target = hero;
            _currentInterval = 0;
            _timePassed = 0;
            _owner.Match.RaiseEffectAppliedEvent(_target.UniqueId
                , (ushort)_owner.Stats.HeroId, _attackIndex, _effectIndex, _owner.UniqueId);
        }

        public void Simulate(float deltaTime)
        {
            if (WantsRemove) return;
            _currentInterval += deltaTime;
            _timePassed += deltaTime;
            // The damage check still runs on the tick that passes Duration. With Duration 3,
            // Interval 1 and one-second ticks, hits land at 1, 2, 3 and 4 seconds before the early
            // return stops it.
            if (_timePassed > Stats.Duration)
            {
                WantsRemove = true;
            }
            if (_currentInterval >= Stats.Interval)
            {
                // Resetting to zero drops any overshoot, so uneven ticks stretch the gap between
                // hits.
                _currentInterval = 0;
                _target.OnHit(_owner, Stats.Damage);
            }
        }

        public void Remove()
        {
            _owner = null;
            Stats = null;
        }
    }
}
