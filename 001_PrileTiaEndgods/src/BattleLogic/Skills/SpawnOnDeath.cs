/*
 * Spawns units when the owner dies, driven by the owner's OnStateChange event subscribed in Setup.
 * The skill never asks to run as a state, and its Enter and Simulate do nothing.
 */
using System.Collections.Generic;
using PrileTia.Endgods.BattleLogic.Heroes;
using PrileTia.Endgods.BattleLogic.Skills.Base;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.Domain.HeroInfo;
using PrileTia.Endgods.Log;

namespace PrileTia.Endgods.BattleLogic.Skills {
    public class SpawnOnDeath : ISkill {
        private readonly ILogger Logger = LoggerManager.GetCurrentLogger();
        private HeroSkillStats _stats;
        private IHero _owner;
        private int _useCount;
        private byte _index;

        public void Setup(byte index, HeroSkillStats stats, IHero owner) {
            _stats = stats;
            _owner = owner;
            _index = index;

            _owner.OnStateChange += OwnerOnStateChange;
        }

        private void OwnerOnStateChange(HeroStatus heroStatus) {
            if (heroStatus == HeroStatus.Dead) {
                // MaxUses 0 means no limit; otherwise each death counts as one use.
                if (_stats.MaxUses == 0 || _useCount < _stats.MaxUses) {
                    _useCount += 1;
                    switch (_stats.LaneFilterType) {
                        // All spawns one unit in each lane, indices 0 to LaneCount - 1; any other
                        // filter spawns once with SpawnById's default lane.
                        case BattleTargetLaneFilter.All:
                            for (var i = 0; i < _owner.Match.Map.LaneCount; i++) {
                                _owner.Match.SpawnById(_owner, _index,
                                    _stats.SpawnType, _stats.SpawnId, i);
                            }

                            break;
                        default:
                            _owner.Match.SpawnById(_owner, _index,
                                _stats.SpawnType, _stats.SpawnId);
                            break;
                    }
                }
            }
        }

        public bool CanExecute() {
            return true;
        }


        /**
         * When to execute. 
         */
        public bool WantsExecute() {
            // Always false, so the death handler is the skill's only effect.
            return false;
        }

        public List<IHero> FindTargets() {
            return null;
        }

        public void Enter() {
        }

        public void Simulate(float deltaTime) {
        }

        public void Exit() {
        }

        public void Destroy() {
            _stats = null;
            _owner = null;
        }
    }
}
