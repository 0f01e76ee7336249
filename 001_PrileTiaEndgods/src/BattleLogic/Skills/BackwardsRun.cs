/*
 * Skill that runs the owner backwards along its lane to the position of its own player's Artifact
 * in the same lane, then passes control to the next state.
 */
using System.Collections.Generic;
using PrileTia.Endgods.BattleLogic.Heroes;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.Domain.HeroInfo;
using PrileTia.Endgods.Log;

namespace PrileTia.Endgods.BattleLogic.Skills
{
    public class BackwardsRun : ISkill
    {
        private IHero _owner;
        private HeroSkillStats _stats;
        private float _chargeSpeed;
        private float _targetPos;

        public void Setup(byte index, HeroSkillStats stats, IHero owner)
        {
            _owner = owner;
            _stats = stats;
            // ChargeSpeed is in world units per second. Dividing by the path length gives a lane
            // fraction per second, e.g. 10 over a length of 100 is 0.1.
            _chargeSpeed = stats.ChargeSpeed / owner.CurrentPath.Length;

            var artifact = owner.Match.ActiveHeroes.Find(h => h is Artifact && h.LaneIndex == owner.LaneIndex && h.PlayerIndex == owner.PlayerIndex);
            // The target fraction is fixed here; later movement of the Artifact is not followed.
            _targetPos = owner.CurrentPath.GetPercentageWithPositionReversed(artifact.WorldPosition, 0.01f);
        }

        public bool CanExecute()
        {
            return true;
        }

        public bool WantsExecute()
        {
            return _owner.LanePosition > _targetPos;
        }

        public List<IHero> FindTargets()
        {
            return null;
        }

        public void Enter()
        {
        }

        public void Simulate(float deltaTime)
        {
            // The last step can pass below the target; the next frame sees this and ends the
            // state.
            if (_owner.LanePosition <= _targetPos)
            {
                _owner.GotoNextState();
            }
            else
                _owner.SetPosition(_owner.LanePosition - _chargeSpeed * deltaTime);
        }

        public void Exit()
        {
        }

        public void Destroy()
        {
            _owner = null;
            _stats = null;
        }
    }
}
