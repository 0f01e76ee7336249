/*
 * Internal contract for a hero skill: Setup with index, stats and owner, two execute checks, an
 * Enter, Simulate and Exit cycle, and Destroy.
 */
using PrileTia.Endgods.BattleLogic.Heroes;
using PrileTia.Endgods.Domain.HeroInfo;

namespace PrileTia.Endgods.BattleLogic.Skills
{
    internal interface ISkill
    {
        void Setup(byte index, HeroSkillStats stats, IHero owner);

        bool CanExecute();

        bool WantsExecute();

        void Enter();

        void Simulate(float deltaTime);

        void Exit();

        void Destroy();
    }
}
