/*
 * State with no behaviour; the hero stays in it until other code, such as Possess, changes its
 * state.
 */
#region Import
using PrileTia.Endgods.BattleLogic.Heroes;
#endregion

namespace PrileTia.Endgods.BattleLogic.States
{
    public class Stun : IState
    {
        public void Setup(IHero owner)
        {
         
        }

        public void Enter()
        {

        }

        public void Exit()
        {
          
        }

        public void Simulate(float deltaTime)
        {

        }
    }
}
