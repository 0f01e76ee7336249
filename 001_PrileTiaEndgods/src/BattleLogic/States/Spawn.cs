/*
 * Generic spawn state that waits SpawnDuration on the match clock and then advances.
 */
#region Import
using PrileTia.Endgods.BattleLogic.Heroes;
using PrileTia.Endgods.BattleLogic.SkillEffects;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.Log;
#endregion

namespace PrileTia.Endgods.BattleLogic.States
{
    public class Spawn : IState
    {
        private IHero _owner;
        private float _timePassed;
        private float _startTime;

        public void Setup(IHero owner)
        {
            _owner = owner;
        }

        public void Enter()
        {
            // Start time is taken in Enter, so the wait counts from entering the state rather than
            // from Setup.
            _startTime = _owner.Match.GetTimeSinceBattleStartWithPause();
        }

        public void Exit()
        {
         
        }

        public void Simulate(float deltaTime)
        {
            _timePassed = _owner.Match.GetTimeSinceBattleStartWithPause() - _startTime;
            if (_timePassed >= _owner.Stats.SpawnDuration)
                _owner.GotoNextState();
        }
    }
}
