/*
 * Declares a skill effect. Setup binds it to an owner hero, stats, and attack and effect indices.
 * Apply takes a target hero, Simulate steps it, and Remove ends it; WantsRemove is settable.
 */
using PrileTia.Endgods.BattleLogic.Heroes;
using PrileTia.Endgods.Domain.HeroInfo;

namespace PrileTia.Endgods.BattleLogic.SkillEffects
{
    public interface ISkillEffect
    {
        #region Info

        SkillEffectStats Stats { get; }

        bool WantsRemove { get; set; }

        int TeamIndex { get; set; }

        #endregion

        #region Methods

        void Setup(IHero owner, SkillEffectStats stats, byte attackIndex, ushort effectIndex);

        void Apply(IHero hero);

        void Simulate(float deltaTime);

        void Remove();

        #endregion
    }
}
