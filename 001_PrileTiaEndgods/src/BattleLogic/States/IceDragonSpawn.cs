/*
 * Spawn state that shifts its hero along its path by an offset from the stats' Extra data, then
 * advances after SpawnDuration measured from Enter.
 */
#region Import
using Newtonsoft.Json;
using PrileTia.Endgods.BattleLogic.Heroes;
#endregion

namespace PrileTia.Endgods.BattleLogic.States
{

    /// <summary>
    /// Typed shape of Extra for this state; LanePosition is added to the hero's lane position, not
    /// used as an absolute value.
    /// </summary>
    public class IceDragonSpawnExTraInfo
    {
        public float LanePosition;
    }
    public class IceDragonSpawn : IState
    {
        private IHero _owner;
        private float _timePassed;
        private float _startTime;
        private IceDragonSpawnExTraInfo _extra;
        private float _lanePosOffset;
        public void Setup(IHero owner)
        {
            _owner = owner;
            if (_owner.Stats.Extra != null)
            {
                // Serialising Extra and reading it back converts whatever object it holds into
                // this typed class; with no Extra the offset stays 0.
                _extra = JsonConvert.DeserializeObject<IceDragonSpawnExTraInfo>(JsonConvert.SerializeObject(_owner.Stats.Extra));
                _lanePosOffset = _extra.LanePosition;
            }
            _owner.LanePosition += _lanePosOffset;
            _owner.WorldPosition = _owner.CurrentPath.GetPositionByPercentage(_owner.LanePosition);
            _owner.SetPosition(_owner.LanePosition);
        }

        public void Enter()
        {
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
