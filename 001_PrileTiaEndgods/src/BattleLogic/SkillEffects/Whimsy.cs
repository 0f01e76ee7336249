/*
 * Alters a hero for a time. After Stats.Delay it scales the target's move and attack speed, sets
 * its damage multiplier and stops it attacking. The effect ends once Stats.Duration has passed,
 * counted from Apply with the delay inside it. Remove undoes each change, but divides a multiplier
 * back only if it still holds the value recorded right after scaling.
 */
using System;
using PrileTia.Endgods.BattleLogic.Heroes;
using PrileTia.Endgods.Domain.HeroInfo;
using PrileTia.Endgods.Log;

namespace PrileTia.Endgods.BattleLogic.SkillEffects
{
    public class Whimsy : ISkillEffect
    {
        private IHero   _target;
        private float   _timePassed;

        private IHero   _owner;
        private byte    _attackIndex;
        private ushort  _effectIndex;
        public SkillEffectStats Stats       { get; private set; }
        public bool             WantsRemove { get; set; }
        public int              TeamIndex   { get; set; }

        private bool    _applied;
        private float   _expectedSpeedMul;

        private float _exprectedAttackSpeedMul;
        /// <summary>
        /// CanAttack as it was at Apply, restored by Remove.
        /// </summary>
        private bool  _canAttack;

        public void Setup(IHero owner, SkillEffectStats stats, byte attackIndex, ushort effectIndex)
        {

            _owner       = owner;
            _attackIndex = attackIndex;
            _effectIndex = effectIndex;

            Stats     = stats;
            TeamIndex = owner.TeamIndex;
        }

        public void Apply(IHero hero)
        {
            _target      = hero;
            _canAttack = _target.CanAttack;

            _timePassed = 0;
        }

        public void Simulate(float deltaTime)
        {
            _timePassed += deltaTime;
            if (_timePassed > Stats.Delay && !_applied)
            {
                _applied = true;
                _target.SpeedMultiplier *= Stats.SpeedMultiplier;
                // Assigned rather than multiplied, and Remove resets it to 1.0 instead of to an
                // earlier value.
                _target.DamageMultiplier = Stats.DamageMultiplier;
                _target.AttackSpeedMuliplier *= Stats.AttackSpeedMultiplier;
                _target.CanAttack        = false;

                _owner.Match.RaiseEffectAppliedEvent(_target.UniqueId, (ushort)_owner.Stats.HeroId, _attackIndex,
                                                     _effectIndex,  _owner.UniqueId);

                // Recorded after scaling so that Remove can tell whether anything else has changed
                // the multiplier since.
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
            // Speed 1.0 with Stats 0.5 leaves 0.5 here, which divides back to 1.0. If another
            // effect has changed the value since, it is left as it is.
            if (Math.Abs(_target.SpeedMultiplier - _expectedSpeedMul) < 0.00001f)
            {
                _target.SpeedMultiplier /= Stats.SpeedMultiplier;
            }

            if (Math.Abs(_target.AttackSpeedMuliplier - _exprectedAttackSpeedMul) < 0.00001f)
            {
                _target.AttackSpeedMuliplier /= Stats.AttackSpeedMultiplier;
            }

            _target.CanAttack = _canAttack;
            _target.DamageMultiplier = 1.0f;

            Stats = null;
        }
    }
}
