/*
 * Makes the target immune for Stats.Duration. Apply raises its immunity to Unblockable, hides it
 * from every skill effect type, calls RemoveSkillEffects with the target's own team index and
 * raises the applied event. Remove restores both values from the target's stats.
 */
using PrileTia.Endgods.BattleLogic.Heroes;
using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.Domain.HeroInfo;

namespace PrileTia.Endgods.BattleLogic.SkillEffects
{
    public class Immunity : ISkillEffect
    {
        float _timePassed;
        IHero _target;
        BattleAttackType _oldImmunity;
        IHero _owner;
        byte _attackIndex;
        ushort _effectIndex;

        public SkillEffectStats Stats { get; private set; }
        public bool WantsRemove { get; set; }
        public int TeamIndex {get; set; }

        public void Setup(IHero owner, SkillEffectStats stats, byte attackIndex, ushort effectIndex)
        {
            Stats = stats;
            _owner = owner;
            _attackIndex = attackIndex;
            _effectIndex = effectIndex;
            TeamIndex = owner.TeamIndex;
        }

        public void Apply(IHero hero)
        {
            _target = hero;
            // The base immunity from the hero's stats is saved, not its current one, so Remove
            // puts back the stats value even if something else had changed CurrentImmunity before.
            _oldImmunity = _target.Stats.Immunity;
            _target.CurrentImmunity = BattleAttackType.Unblockable;
            _target.CurrentEffectInvisibility = BattleSkillEffectType.All;
            _target.RemoveSkillEffects(_target.TeamIndex);
            _owner.Match.RaiseEffectAppliedEvent(hero.UniqueId, (ushort)_owner.Stats.HeroId, _attackIndex, _effectIndex, _owner.UniqueId);
        }

        public void Simulate(float deltaTime)
        {
            // Apply never resets _timePassed, so reapplying the same instance would not restart
            // its duration.
            _timePassed += deltaTime;
            if (_timePassed >= Stats.Duration)
            {
                WantsRemove = true;
            }
        }

        public void Remove()
        {
            _target.CurrentImmunity = _oldImmunity;
            _target.CurrentEffectInvisibility = _target.Stats.EffectImmunity;
            _target = null;
            Stats = null;
        }
    }
}
