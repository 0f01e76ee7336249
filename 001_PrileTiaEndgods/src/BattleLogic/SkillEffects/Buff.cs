/*
 * A timed stat modifier that takes effect only after Stats.Delay. It then scales the target's
 * speed and attack speed, sets its damage multiplier, raises the applied event and records the
 * resulting multipliers. Duration is counted from Apply, with the delay included.
 */
using System;
using PrileTia.Endgods.BattleLogic.Heroes;
using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.Domain.HeroInfo;

namespace PrileTia.Endgods.BattleLogic.SkillEffects
{
    public class Buff : ISkillEffect
    {
        IHero _target;
        float _timePassed;
        IHero _owner;
        byte _attackIndex;
        ushort _effectIndex;
        bool _applied;
        float _expectedSpeedMul;
        float _exprectedAttackSpeedMul;
        public SkillEffectStats Stats { get; private set; }
        public bool WantsRemove { get; set; }
        public int TeamIndex {get; set; }
        
        public void Setup(IHero owner, SkillEffectStats stats, byte attackIndex, ushort effectIndex)
        {
            _owner = owner;
            _attackIndex = attackIndex;
            _effectIndex=  effectIndex;
            Stats = stats;
            TeamIndex = owner.TeamIndex;
        }

        public void Apply(IHero hero)
        {
            _target = hero;
            _timePassed = 0;
        }

        public void Simulate(float deltaTime)
        {
            _timePassed += deltaTime;
            // The _applied flag makes the change happen only once. The strict comparison means a
            // Delay of 0 applies on the first tick with a positive deltaTime.
            if (_timePassed > Stats.Delay && !_applied)
            {
                _applied = true;
                _target.SpeedMultiplier *= Stats.SpeedMultiplier;
                _target.DamageMultiplier = Stats.DamageMultiplier;
                _target.AttackSpeedMuliplier *= Stats.AttackSpeedMultiplier;
                _owner.Match.RaiseEffectAppliedEvent(_target.UniqueId, (ushort)_owner.Stats.HeroId, _attackIndex, _effectIndex, _owner.UniqueId);
                _expectedSpeedMul = _target.SpeedMultiplier;
                _exprectedAttackSpeedMul = _target.AttackSpeedMuliplier;
            }

            if (_timePassed >= Stats.Duration)
            {
                WantsRemove = true;
            }
        }

        public void Remove()
        {
            // The multiplier is divided back out only if it still equals the value recorded after
            // applying. Speed 1 × 0.5 gives 0.5, and if it is still 0.5 here it returns to 1. If
            // another effect changed it in the meantime, it is left alone.
            if (Math.Abs(_target.SpeedMultiplier - _expectedSpeedMul) < 0.00001f)
            {
                _target.SpeedMultiplier /= Stats.SpeedMultiplier;
            }

            if (Math.Abs(_target.AttackSpeedMuliplier - _exprectedAttackSpeedMul) < 0.00001f)
            {
                _target.AttackSpeedMuliplier /= Stats.AttackSpeedMultiplier;
            }

            // Unlike the speeds, the damage multiplier is assigned rather than scaled, and it is
            // always reset to 1 here.
            _target.DamageMultiplier = 1.0f;
            Stats = null;
        }
    }
}
