/*
 * State that asks for the owner's next state on every tick, so it passes straight through.
 */
#region Import
using PrileTia.Endgods.BattleLogic.Heroes;
#endregion

namespace PrileTia.Endgods.BattleLogic.States
{
    public class Idle : IState
    {
        private IHero _owner;

        public void Setup(IHero owner)
        {
            _owner = owner;
        }

        public void Enter()
        {

        }

        public void Exit()
        {
          
        }

        public void Simulate(float deltaTime)
        {
            _owner.GotoNextState();
        }
    }
}
