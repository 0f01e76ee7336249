/*
 * Declares a hero state with Setup for its owner, Enter, Exit and Simulate.
 */
using PrileTia.Endgods.BattleLogic.Heroes;

namespace PrileTia.Endgods.BattleLogic.States
{
    public interface IState
    {
        void Setup(IHero owner);

        void Enter();

        void Exit();

        void Simulate(float deltaTime);
    }
}
