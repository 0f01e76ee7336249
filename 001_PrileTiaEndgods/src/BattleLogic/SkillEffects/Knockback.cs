/*
 * Delays a knockback. After Stats.Delay the target is made Unblockable and an applied event is
 * raised. Once Delay plus Duration have passed, the target is pushed back along its lane and its
 * earlier immunity is put back. Setup, then Apply, then repeated Simulate calls drive it, and
 * Remove only drops the stats.
 */
using PrileTia.Endgods.BattleLogic.Heroes;
using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.Domain.HeroInfo;
using PrileTia.Endgods.Log;

namespace PrileTia.Endgods.BattleLogic.SkillEffects
{
    public class Knockback : ISkillEffect
    {
        private float _timePassed;
        private bool  _switched;

        private IHero             _target;
        /// <summary>
        /// Immunity the target had at the switch, written back when the knockback lands.
        /// </summary>
        private BattleAttackType _oldImmunity;
        private IHero             _owner;
        private byte              _attackIndex;
        private ushort            _effectIndex;
        public SkillEffectStats Stats       { get; private set; }
        public bool           WantsRemove { get; set; }
        public int            TeamIndex   { get; set; }

        public void Setup(IHero owner, SkillEffectStats stats, byte attackIndex, ushort effectIndex)
        {
            _owner      = owner;
            _attackIndex = attackIndex;
            _effectIndex = effectIndex;

            Stats     = stats;
            TeamIndex = owner.TeamIndex;
        }

        public void Apply(IHero hero)
        {
            _target      = hero;
        }

        public void Simulate(float deltaTime)
        {
            _timePassed += deltaTime;
            if (_timePassed >= Stats.Delay && !_switched)
            {
                _switched     = true;
                // Saved before it is overwritten, so a value set by another effect is restored
                // rather than lost.
                _oldImmunity = _target.CurrentImmunity;
                _target.CurrentImmunity = BattleAttackType.Unblockable;
                
                _owner.Match.RaiseEffectAppliedEvent(_target.UniqueId, (ushort)_owner.Stats.HeroId,         _attackIndex, _effectIndex, _owner.UniqueId);
            }

            if (_timePassed >= Stats.Duration + Stats.Delay)
            {
                if (_target != null)
                {
                    // Heroes carrying the TrollStun flag are not moved, but they still get their
                    // immunity back.
                    if ((_target.AppliedSkillEffectTypes & BattleSkillEffectType.TrollStun) == 0)
                        _target.SetPosition(_target.LanePosition - Stats.Damage / 1000f);
                    _target.CurrentImmunity = _oldImmunity;
                }

                WantsRemove = true;
            }
        }

        public void Remove()
        {
            Stats = null;
        }
    }
}
