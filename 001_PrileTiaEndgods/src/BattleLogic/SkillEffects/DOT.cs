/*
 * Damage-over-time skill effect. Setup records the caster, its stats and the attack and effect
 * indices. Apply binds the target, zeroes both timers and raises the applied event through the
 * owner's match. Each Simulate tick then adds elapsed time, hits the target for Stats.Damage every
 * Interval and sets WantsRemove once Duration is exceeded, after which further ticks return at
 * once.
 */
using PrileTia.Endgods.BattleLogic.Heroes;
using PrileTia.Endgods.Domain.HeroInfo;
using PrileTia.Endgods.Log;

namespace PrileTia.Endgods.BattleLogic.SkillEffects
{
    public class DOT: ISkillEffect
    {
        private readonly ILogger Logger = LoggerManager.GetCurrentLogger();

        private IHero _owner;
        private IHero _target;
        /// <summary>
        /// Time since the last hit, reset to zero on each hit, so an Interval of 0 hits on every
        /// tick.
        /// </summary>
        private float _currentInterval;
        private float _timePassed;
        private byte _attackIndex;
        private ushort _effectIndex;

        public SkillEffectStats Stats { get; private set; }
        public bool WantsRemove { get; set; }
        public int TeamIndex { get; set; }

        public void Setup(IHero owner, SkillEffectStats stats, byte attackIndex, ushort effectIndex)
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
            _currentInterval = 0f;
            _timePassed = 0f;

            _owner.Match.RaiseEffectAppliedEvent(_target.UniqueId, (ushort)_owner.Stats.HeroId, _attackIndex, _effectIndex, _owner.UniqueId);
        }

        public void Simulate(float deltaTime)
        {
            if (WantsRemove)
                return;

            _currentInterval += deltaTime;
            _timePassed += deltaTime;

            // The strict greater-than decides the last hit: with Interval 1, Duration 3 and 0.5 s
            // ticks the target is hit at 1, 2 and 3 s, and removal is flagged at 3.5 s without a
            // fourth hit.
            if (_timePassed > Stats.Duration)
            {
                WantsRemove = true;
            }

            if (_currentInterval >= Stats.Interval)
            {
                _currentInterval = 0f;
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
