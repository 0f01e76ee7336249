/*
 * Skill effect that kills on Apply: it passes the target's negated current health to OnHit, raises
 * the effect-applied event through the owner's match and flags itself for removal at once, so
 * Simulate has nothing to do.
 */
using PrileTia.Endgods.BattleLogic.Heroes;
using PrileTia.Endgods.Domain.HeroInfo;

namespace PrileTia.Endgods.BattleLogic.SkillEffects
{
    public class InstantKill : ISkillEffect
    {
        private IHero _owner;
        private byte _attackIndex;
        private ushort _effectIndex;

        public SkillEffectStats Stats { get; private set; }
        public bool WantsRemove { get; set; }
        public int TeamIndex { get; set; }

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
            // The amount is the health read at this moment, negated: a hero at 250 health gets
            // -250.
            hero.OnHit(_owner, -hero.Health);
            _owner.Match.RaiseEffectAppliedEvent(hero.UniqueId, (ushort)_owner.Stats.HeroId, _attackIndex, _effectIndex, _owner.UniqueId);

            WantsRemove = true;
        }

        public void Simulate(float deltaTime)
        {
        }

        public void Remove()
        {
            _owner = null;
        }
    }
}
