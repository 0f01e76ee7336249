/*
 * Spawns a unit at the hit times of a cast cycle. It can pick a random lane, and it can link the
 * spawn so the owner is marked for removal when a spawned hero dies. Setup reads Extra if present,
 * and CanExecute limits total uses and enforces the cooldown. Enter counts a use and starts the
 * cycle. Simulate spawns once per hit time and leaves the state at cycle end.
 */
using System;
using Newtonsoft.Json;
using PrileTia.Endgods.BattleLogic.Heroes;
using PrileTia.Endgods.BattleLogic.Skills.Base;
using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.Domain.HeroInfo;

namespace PrileTia.Endgods.BattleLogic.Skills {
    internal class SpawnOnSpawnExtraInfo {
        public bool Linked = false;
        public bool RandomLane = false;
    }

    public class SpawnOnSpawn : ISkill {
        private byte _index;
        private HeroSkillStats _stats;
        private IHero _owner;
        private float _currentCycleTime;
        private int _useCount;
        private SpawnOnSpawnExtraInfo _extra;
        private float _cooldownStartTime;

        private int _nextHitIndex = 0;

        public void Setup(byte index, HeroSkillStats stats, IHero owner) {
            _index = index;
            _stats = stats;
            _owner = owner;

            if (_stats.Extra != null)
                _extra = JsonConvert.DeserializeObject<SpawnOnSpawnExtraInfo>(JsonConvert.SerializeObject(stats.Extra));

            _cooldownStartTime = float.MinValue;
        }

        public bool CanExecute() {
            // There is no unlimited case: MaxUses 0 never lets the skill run.
            return _useCount < _stats.MaxUses &&
                   _owner.Match.GetTimeSinceBattleStart() - _cooldownStartTime > _stats.Cooldown;
        }

        public bool WantsExecute() {
            return true;
        }

        public System.Collections.Generic.List<IHero> FindTargets() {
            return null;
        }

        public void Enter() {
            _useCount++;
            _currentCycleTime = 0;
            // The cooldown runs from the cycle's end: Cooldown 3, CycleLength 2 and Enter at 10
            // make the skill ready after 15.
            _cooldownStartTime = _owner.Match.GetTimeSinceBattleStart() + _stats.CycleLength;
            _nextHitIndex = 0;
        }

        public void Simulate(float deltaTime) {
            _currentCycleTime += deltaTime;

            if (_currentCycleTime >= _stats.CycleLength) {
                _owner.GotoNextState();
            }

            if (_nextHitIndex < _stats.Hits.Count && _currentCycleTime > _stats.Hits[_nextHitIndex] * _stats.CycleLength) {
                _nextHitIndex += 1;
                SpawnObject(); 
            }
        }

private void SpawnObject() {
            var rnd = new Random();

            // RandomLane picks any lane from 0 to LaneCount - 1; otherwise the owner's lane is
            // used, which is also the case when Extra is absent.
            var lane = _extra != null && _extra.RandomLane ? rnd.Next(0, _owner.Match.Map.LaneCount) : _owner.LaneIndex;
            var spawnedObject = _owner.Match.SpawnById(_owner, _index, _stats.SpawnType, _stats.SpawnId, lane);

            // Linked changes only a Hero spawn, which is cast to IHero and watched. Projectile and
            // Trap are ignored, and any other spawn type throws ArgumentOutOfRangeException.
            if (_extra != null && _extra.Linked) {
                switch (_stats.SpawnType) {
                    case BattleSpawnType.Projectile:
                        break;
                    case BattleSpawnType.Trap:
                        break;
                    case BattleSpawnType.Hero:
                        var hero = (IHero) spawnedObject;
                        hero.OnStateChange += OnChildHeroStateChange;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        private void OnChildHeroStateChange(HeroStatus heroStatus) {
            // The death of a linked child hero flags the owner for removal.
            if (heroStatus == HeroStatus.Dead)
                _owner.WantsRemove = true;
        }

        public void Exit() {
        }

        public void Destroy() {
            _owner = null;
            _stats = null;
        }
    }
}
