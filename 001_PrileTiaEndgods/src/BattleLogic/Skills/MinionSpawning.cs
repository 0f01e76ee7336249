/*
 * Spawns a faction-dependent unit at set points within a timed cast cycle. Setup reads the stats,
 * scales the cycle by the owner's attack speed and turns Extra into MinionSpawningExtra.
 * CanExecute checks that the owner is alive, the cooldown has passed and uses remain. Enter starts
 * the cooldown and the cycle. Simulate advances the clock, fires each hit time once, and returns
 * control with GotoNextState when the cycle ends.
 */
using Newtonsoft.Json;

using PrileTia.Endgods.BattleLogic.Heroes;
using PrileTia.Endgods.BattleLogic.Skills.Base;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.Domain.HeroInfo;
using PrileTia.Endgods.Log;
using PrileTia.Endgods.UserType;


namespace PrileTia.Endgods.BattleLogic.Skills {
/// <summary>
/// Spawn ids read from the skill's Extra; Simulate picks HeavenSpawn or HellSpawn by the faction of
/// the owner's player.
/// </summary>
public class MinionSpawningExtra {
        public int HeavenSpawn = 0;
        public int HellSpawn = 0;
    }

    public class MinionSpawning : ISkill {
        private HeroSkillStats _stats;
        private IHero _owner;
        private Match _match;

        private float _cooldownStartTime;
        private float _currentCycleTime;

        private byte _index;
        private int _nextHitIndex;

        private float _cycleLenght;
        private int _useCount;

        private MinionSpawningExtra _extra;

        public void Setup(byte index, HeroSkillStats stats, IHero owner) {
            _index = index;
            _stats = stats;
            _owner = owner;
            _match = owner.Match;
            _cooldownStartTime = float.MinValue;
            // Faster attack speed shortens the cycle: CycleLength 2 with AttackSpeedMuliplier 2
            // gives 1 second, and the hit times scale with it.
            _cycleLenght = stats.CycleLength / owner.AttackSpeedMuliplier;

            
            // Extra is round-tripped through JSON so the object it holds becomes a typed
            // MinionSpawningExtra; fields missing from it keep their default of 0.
            if (_stats.Extra != null)
                _extra = JsonConvert.DeserializeObject<MinionSpawningExtra>(JsonConvert.SerializeObject(_stats.Extra));
            

        }

        public bool CanExecute() {
            // Starting _cooldownStartTime at float.MinValue lets the first check pass at once;
            // MaxUses 0 means there is no use limit.
            return _owner.CurrentState != HeroStatus.Dead && _owner.Health > 0 && _match.GetTimeSinceBattleStart() - _cooldownStartTime > _stats.Cooldown && (_stats.MaxUses == 0 || _useCount < _stats.MaxUses);
        }

        public virtual bool WantsExecute() {
            return true;
        }

        public void Enter() {
            _cooldownStartTime = _match.GetTimeSinceBattleStart();

            _currentCycleTime = 0;
            _nextHitIndex = 0;
            _useCount += 1;
        }

        public void Simulate(float deltaTime) {
            _currentCycleTime += deltaTime;

            if (_currentCycleTime >= _cycleLenght) {
                _owner.GotoNextState();
            }

            // Hit times are fractions of the scaled cycle, and _nextHitIndex makes each one fire
            // once. This runs after the end-of-cycle check, so a hit crossed in the final frame
            // still spawns.
            if (_nextHitIndex < _stats.Hits.Count && _currentCycleTime > _stats.Hits[_nextHitIndex] * _cycleLenght) {
                _nextHitIndex += 1;
                // The faction comes from the first chosen hero of the owner's player, not from the
                // owner; a faction other than HEAVEN or HELL spawns nothing.
                Faction faction = _match.GetPlayer(_owner.PlayerIndex).ChosenHeroes[0].Faction;
                if(_extra == null) {
                    // _extra is null when Extra was missing, and then nothing spawns.
                } else if(faction == Faction.HEAVEN) {
                    _match.SpawnById(_owner, _index, _stats.SpawnType, _extra.HeavenSpawn);
                } else if(faction == Faction.HELL) {
                    _match.SpawnById(_owner, _index, _stats.SpawnType, _extra.HellSpawn);
                }
            }
        }

        public void Exit() {
        }

        public void Destroy() {
            _owner = null;
            _stats = null;
            _match = null;
        }
    }
}
