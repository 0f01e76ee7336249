/*
 * Death state that adds up tick time and flags the hero for removal once DeathDuration has passed;
 * every later tick sets the flag again.
 */
#region Import
using PrileTia.Endgods.BattleLogic.Heroes;
#endregion

namespace PrileTia.Endgods.BattleLogic.States
{
    public class Death : IState
    {
        private IHero _owner;
        private float _timePassed;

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
            _timePassed += deltaTime;
            if (_timePassed >= _owner.Stats.DeathDuration)
                _owner.WantsRemove = true;
        }
    }
}
