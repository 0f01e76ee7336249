/*
 * Deals damage to one hero over time and, if that hero dies while the effect is attached, spawns a
 * hero for the owner's player where it fell. Setup copies the owner's match, player, lane and path
 * and reads optional spawn settings. Apply binds the target and subscribes to its state changes.
 * Simulate deals damage at fixed intervals until the duration passes. The death handler and Remove
 * each unsubscribe.
 */
using PrileTia.Endgods.BattleLogic.Heroes;
using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.Domain.HeroInfo;
using PrileTia.Endgods.Log;
using Newtonsoft.Json;

namespace PrileTia.Endgods.BattleLogic.SkillEffects
{
    public class ZombieDOT : ISkillEffect
    {
        private readonly ILogger Logger = LoggerManager.GetCurrentLogger();
        private IHero _owner;
        private IHero _target;
        private float _currentInterval;
        private float _timePassed;
        private byte _attackIndex;
        private ushort _effectIndex;
        private Match _match;
        private HeroSkillStats _skillStats;
        /// <summary>
        /// Stays null when the skill has no Extra data, which turns the death spawn off.
        /// </summary>
        private ZombieDOTInfo SpawnInfo;

        private int _playerIndex;
        private int _laneIndex;
        private Domain.Battle.PathInfo _currentPath;

        public SkillEffectStats Stats { get; private set; }
        public bool WantsRemove { get; set; }
        public int TeamIndex { get; set; }

        public void Setup(IHero owner, SkillEffectStats stats, byte attackIndex, ushort effectIndex)
        {
            _owner = owner;
            _match = owner.Match;
            _skillStats = owner.Stats.Skills[attackIndex];
            _attackIndex = attackIndex;
            _effectIndex = effectIndex;
            Stats = stats;
            TeamIndex = owner.TeamIndex;

            _playerIndex = _owner.PlayerIndex;
            _laneIndex = _owner.LaneIndex;
            _currentPath = owner.CurrentPath;

            if (_skillStats.Extra != null)
            {
                // Extra is serialized and read back as JSON to turn whatever object it holds into
                // a typed ZombieDOTInfo.
                SpawnInfo = JsonConvert.DeserializeObject<ZombieDOTInfo>(JsonConvert.SerializeObject(_skillStats.Extra));
            }
        }

        public void Apply(IHero hero)
        {
            _target = hero;
            _currentInterval = 0;
            _timePassed = 0;
            _owner.Match.RaiseEffectAppliedEvent(_target.UniqueId, (ushort) _owner.Stats.HeroId, _attackIndex,
                _effectIndex, _owner.UniqueId);
            // The handler stays subscribed until the target dies or Remove runs.
            _target.OnStateChange += OnSpawnHeroOnDeath;
        }

        public void Simulate(float deltaTime)
        {
            if(WantsRemove) return;

            _currentInterval += deltaTime;
            _timePassed += deltaTime;
            // Expiry only sets the removal flag. The interval check below still runs in this
            // frame, so a last hit can land on the frame the duration is passed.
            if (_timePassed > Stats.Duration)
            {
                WantsRemove = true;
            }

            if(_currentInterval >= Stats.Interval)
            {
                // Setting the timer to zero, rather than subtracting the interval, drops leftover
                // time. With Interval 1 and frames of 0.4, damage lands at 1.2 and the next count
                // starts from 0.
                _currentInterval = 0;
                _target.OnHit(_owner, Stats.Damage);
            }
        }

        private void OnSpawnHeroOnDeath(HeroStatus stats)
        {
            if (stats == HeroStatus.Dead && SpawnInfo != null)
            {
                // Turns the dead target's world position into a fraction along the path copied in
                // Setup, so the spawned hero appears where the target fell.
                float percentage = _target != null ? _currentPath.GetPercentageWithPosition(_target.WorldPosition, 0.01f) : 0;

                IHero hero;
                switch (SpawnInfo.SpawnType)
                {
                    case BattleSpawnType.Hero:
                        // Only the Hero spawn type creates anything; other types spawn nothing.
                        hero = _match.SpawnHeroById(_playerIndex, SpawnInfo.SpawnId, _laneIndex);
                        hero.SetPosition(percentage);
                        break;
                    default:
                        break;
                }

                // Unsubscribing here limits the spawn to one per effect, even if the target
                // reports Dead again.
                _target.OnStateChange -= OnSpawnHeroOnDeath;
            }
        }

        public void Remove()
        {
            if (_target != null)
            {
                _target.OnStateChange -= OnSpawnHeroOnDeath;
            }
            _owner = null;
            Stats = null;
        }
    }
}
