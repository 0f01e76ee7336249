/*
 * Holds a hero stunned like a plain stun, with extra ways to end early. Apply subscribes to state
 * and player-index changes on both the target and the owner. If the target leaves the stun for
 * anything but death, the next Simulate call stuns it again. The stun ends at Delay plus Duration
 * after it starts, when owner and target come to share a player index, or when the owner dies.
 * Knockback and Pull skip moving any hero whose AppliedSkillEffectTypes carries the TrollStun
 * flag.
 */
using PrileTia.Endgods.BattleLogic.Heroes;
using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.Domain.HeroInfo;
using PrileTia.Endgods.Log;


namespace PrileTia.Endgods.BattleLogic.SkillEffects
{
    /// <summary>
    /// Plain data holder pairing a spawn type with a spawn id.
    /// </summary>
    public class ZombieDOTInfo
    {
        public BattleSpawnType SpawnType;
        public int SpawnId;
    }
    
    public class TrollStun : ISkillEffect
    {
        private readonly ILogger Logger = LoggerManager.GetCurrentLogger();
        private          IHero                   _target;
        private          float                   _timePassed;
        private          bool                    _switched;
        private          IHero                   _owner;
        private          byte                    _attackIndex;
        private          ushort                  _effectIndex;
        private          bool                    _isAppliedStunAgain;
        public SkillEffectStats                  Stats       { get; private set; }
        public bool                              WantsRemove { get; set; }
        public int                               TeamIndex   { get; set; }

       
        public void Setup(IHero owner, SkillEffectStats stats, byte attackIndex, ushort effectIndex)
        {
            _owner       = owner;
            _attackIndex = attackIndex;
            _effectIndex = effectIndex;

            Stats     = stats;
            TeamIndex = owner.TeamIndex;

        }

     

        public void Apply(IHero hero)
        {
            _target                   =  hero;
            _target.OnStateChange     += OnTargetChangeState;
            _target.OnPlayerIndexChanged += OnTargetPlayerIndexChanged;
            _owner.OnPlayerIndexChanged  += OnOwnerPlayerIndexChanged;
            _owner.OnStateChange         += OwnerOnStateChange;
        }

        /// <summary>
        /// On the owner's death the target is released at once: its handlers are removed, it moves
        /// on from the stun and the reference is cleared. Later Simulate calls then neither stun it
        /// nor touch it.
        /// </summary>
        private void OwnerOnStateChange(HeroStatus heroStatus)
        {
            if (heroStatus == HeroStatus.Dead)
            {
                WantsRemove = true;
                if (_target != null)
                {
                    _target.OnStateChange         -= OnTargetChangeState;
                    _target.OnPlayerIndexChanged  -= OnTargetPlayerIndexChanged;
                    _target.GotoNextState();
                    _target = null;
                }

                _isAppliedStunAgain = false;
            }
        }

        public void OnTargetChangeState(HeroStatus herostats)
        {
            if (herostats != HeroStatus.Stun && herostats != HeroStatus.Dead)
                _isAppliedStunAgain = true;
        }

        public void OnOwnerPlayerIndexChanged()
        {
            // Both player-index handlers use the same test, so the stun lifts whichever side's
            // index changed, for example when one of them is switched to the other's player.
            if (_owner.PlayerIndex == _target.PlayerIndex)
            {
                WantsRemove = true;
                _target.GotoNextState();
                _isAppliedStunAgain = false;
            }
        }

        public void OnTargetPlayerIndexChanged()
        {
            if (_owner.PlayerIndex == _target.PlayerIndex)
            {
                WantsRemove = true;
                _target.GotoNextState();
                _isAppliedStunAgain = false;
            }
        }

        public void Simulate(float deltaTime)
        {
            _timePassed += deltaTime;
            // The null check keeps a stun from starting once the owner's death has released the
            // target.
            if (_timePassed >= Stats.Delay && _switched == false && _target != null)
            {
                _switched = true;
                _target.ChangeState(HeroStatus.Stun);
                _owner.Match.RaiseEffectAppliedEvent(_target.UniqueId, (ushort) _owner.Stats.HeroId, _attackIndex,
                                                     _effectIndex, _owner.UniqueId);

                // As in Stun, the clock restarts here, so the stun lasts Delay plus Duration from
                // this point.
                _timePassed = 0;
            }

            if (_isAppliedStunAgain && _target != null)
            {
                _target.ChangeState(HeroStatus.Stun);
                _isAppliedStunAgain = false;
            }

            if (_timePassed >= Stats.Duration + Stats.Delay)
            {
                WantsRemove = true;
                // The owner's death may already have set the target to null while the
                // effect is still being simulated.
                _target?.GotoNextState();
            }
        }

        public void Remove()
        {
            if (_target != null)
            {
                _target.OnStateChange         -= OnTargetChangeState;
                _target.OnPlayerIndexChanged  -= OnTargetPlayerIndexChanged;
            }

            // Owner handlers are removed only here. The target handlers may already be gone after
            // the owner's death, in which case _target is null.
            if (_owner != null)
            {
                _owner.OnPlayerIndexChanged   -= OnOwnerPlayerIndexChanged;
                _owner.OnStateChange          -= OwnerOnStateChange;
            }

            Stats = null;
        }
    }
}
