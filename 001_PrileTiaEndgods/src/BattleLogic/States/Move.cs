/*
 * Move state: each tick advances the owner's lane position by Speed × SpeedMultiplier × tick
 * length (0.05 × 1 × 0.1 = 0.005), then calls GotoNextState so the owner re-evaluates its state
 * every tick.
 */
using PrileTia.Endgods.BattleLogic.Heroes;
using PrileTia.Endgods.Log;

namespace PrileTia.Endgods.BattleLogic.States
{
    class Move : IState
    {
        protected readonly ILogger Logger = LoggerManager.GetCurrentLogger();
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
            _owner.SetPosition(_owner.LanePosition + _owner.Speed * _owner.SpeedMultiplier * deltaTime);
            _owner.GotoNextState();
        }
    }
}
