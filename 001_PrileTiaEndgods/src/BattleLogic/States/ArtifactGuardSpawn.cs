/*
 * Spawn state that places its hero level with the first friendly artifact on its own lane, then
 * advances after SpawnDuration. Setup maps the artifact's position onto the opposing player's path
 * on that lane, turns that into a world point, and maps it back onto the owner's path, both times
 * as reversed percentages; Enter applies the stored position.
 */
#region Import
using System.Linq;
using PrileTia.Endgods.BattleLogic.Heroes;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Domain.Battle;
#endregion

namespace PrileTia.Endgods.BattleLogic.States
{
    
    public class ArtifactGuardSpawn : IState
    {
        private float _lanePos;
        private Vector3D _worldPos;
        private IHero _owner;
        private float _timePassed;
        private float _startTime;

        public void Setup(IHero owner)
        {
            _owner = owner;
            // The other player's index is 1 - PlayerIndex, so players are numbered 0 and 1.
            var otherPath = owner.Match.Map.Paths.FirstOrDefault(p => p.LaneIndex == owner.LaneIndex && p.PlayerIndex == 1 - owner.PlayerIndex);
            var heros = owner.Match.ActiveHeroes;
            foreach (var hero in heros)
            {
                if (hero.LaneIndex == owner.LaneIndex && hero.PlayerIndex == owner.PlayerIndex && hero is Artifact)
                {
                    var otherPathPercentage = otherPath.GetPercentageWithPositionReversed(hero.WorldPosition, 0.01f);
                    // Without a matching artifact these stay at their defaults, so Enter places
                    // the owner at lane position 0.
                    _lanePos = owner.CurrentPath.GetPercentageWithPositionReversed(otherPath.GetPositionByPercentage(otherPathPercentage),0.01f);
                    _worldPos = owner.CurrentPath.GetPositionByPercentage(_lanePos);
                    break;
                }    
            }
            
            // Timing starts here in Setup, not in Enter.
            _startTime = _owner.Match.GetTimeSinceBattleStartWithPause();
        }

        public void Enter()
        {
            _owner.LanePosition = _lanePos;
            _owner.WorldPosition = _worldPos;
            _owner.IsDirty = true;
        }

        public void Exit()
        {
            
        }

        public void Simulate(float deltaTime)
        {
            _timePassed = _owner.Match.GetTimeSinceBattleStartWithPause() -_startTime;
            if (_timePassed >= _owner.Stats.SpawnDuration)
                _owner.GotoNextState();
        }
    }
}
