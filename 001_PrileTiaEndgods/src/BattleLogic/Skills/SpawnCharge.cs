/*
 * Moves the owner along its lane at a fixed speed while spawning a unit at regular intervals.
 * Setup turns the charge speed into lane fraction per second. Each frame, Simulate spawns when the
 * interval is due, checks for the cycle end, and then advances LanePosition through SetPosition.
 * The cycle restarts while the cooldown allows it and the end of the lane has not been reached.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using PrileTia.Endgods.BattleLogic.Heroes;
using PrileTia.Endgods.BattleLogic.Skills.Base;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Domain.Enum;

using PrileTia.Endgods.Domain.HeroInfo;

namespace PrileTia.Endgods.BattleLogic.Skills {
    internal class SpawnChargeExtraInfo {
        public float SpawnInterval = 0.0f;
    }

    public class SpawnCharge : ISkill {
        private SpawnChargeExtraInfo _extra;
        private byte _index;
        private HeroSkillStats _stats;
        private IHero _owner;
        private float _timePassed;

        private float _timeSinceLastSpawn;
        private float _chargeSpeed;

        private float _cooldownStartTime;

        public void Setup(byte index, HeroSkillStats stats, IHero owner) {
            _index = index;
            _stats = stats;
            _owner = owner;

            _extra = JsonConvert.DeserializeObject<SpawnChargeExtraInfo>(JsonConvert.SerializeObject(stats.Extra));
            // LanePosition is a 0 to 1 fraction, so the speed is divided by path length:
            // ChargeSpeed 10 on a path of length 50 gives 0.2 per second, which is five seconds
            // end to end.
            _chargeSpeed = stats.ChargeSpeed / owner.CurrentPath.Length;
            _cooldownStartTime = float.MinValue;
        }

        public bool CanExecute() {
            // A position of .99999 or more counts as the end of the lane.
            var notAtFinalDestination = _owner.LanePosition < .99999f;
            return _owner.Match.GetTimeSinceBattleStart() - _cooldownStartTime > _stats.Cooldown && notAtFinalDestination;
        }

        public bool WantsExecute() {
            return true;
        }

        public List<IHero> FindTargets() {
            return null;
        }

        public void Enter() {
            _cooldownStartTime = _owner.Match.GetTimeSinceBattleStart();
            _timePassed = 0;
            _timeSinceLastSpawn = 0;
        }

        public void Simulate(float deltaTime) {
            _timePassed += deltaTime;

            // Spawn
            _timeSinceLastSpawn += deltaTime;
            // Resetting to 0 drops any overshoot, so spawns come at least SpawnInterval apart and
            // only on frame boundaries; an interval of 0 spawns every frame.
            if (_timeSinceLastSpawn >= _extra.SpawnInterval) {
                _timeSinceLastSpawn = 0;
                _owner.Match.SpawnById(_owner, _index, _stats.SpawnType, _stats.SpawnId,
                    _owner.LaneIndex);
            }

            // Enter reset the cooldown at the cycle start, so a restart needs the elapsed cycle to
            // exceed Cooldown: Cooldown 1 with CycleLength 2 restarts, while Cooldown 3 leaves the
            // state.
            if (_timePassed >= _stats.CycleLength) {
                if (CanExecute()) {
                    Enter();
                } else {
                    _owner.GotoNextState();
                }
            }

            _owner.SetPosition(_owner.LanePosition + _chargeSpeed * deltaTime);
        }

        public void Exit() {
        }

        public void Destroy() {
        }
    }
}
