/*
 * Makes no change to the target. After Stats.Delay it raises the applied event once, and it asks
 * to be removed once more than Delay plus Duration has passed. Remove has nothing to undo.
 */
using PrileTia.Endgods.BattleLogic.Heroes;
using PrileTia.Endgods.Domain.HeroInfo;

namespace PrileTia.Endgods.BattleLogic.SkillEffects
{
    public class Placebo : ISkillEffect
    {
        private IHero   _owner;
        private float   _currentDuration;
        private byte    _attackIndex;
        private ushort  _effectIndex;
        /// <summary>
        /// Guards the event so it is raised once, not on every tick after the delay.
        /// </summary>
        private bool    _switched;
        private IHero   _target;
        public SkillEffectStats Stats       { get; private set; }
        public bool           WantsRemove { get; set; }
        public int            TeamIndex   { get; set; }

        public void Setup(IHero owner, SkillEffectStats stats,  byte attackIndex, ushort effectIndex)
        {
            _owner      = owner;
            _attackIndex = attackIndex;
            _effectIndex = effectIndex;

            Stats     = stats;
            TeamIndex = owner.TeamIndex;
        }

        public void Apply(IHero hero)
        {
            _target = hero;
        }


        public void Simulate(float deltaTime)
        {
            _currentDuration += deltaTime;
            if (_currentDuration >= Stats.Delay && !_switched)
            {
                _switched = true;
                _owner.Match.RaiseEffectAppliedEvent(_target.UniqueId, (ushort)_owner.Stats.HeroId, _attackIndex,
                                                     _effectIndex, _owner.UniqueId);


            }

            // The test is strictly greater, so with Delay 1 and Duration 2 the effect is still
            // kept at exactly 3 and removed on the first tick past it.
            if (_currentDuration > Stats.Duration + Stats.Delay)
                WantsRemove = true;
        }

        public void Remove()
        {

        }
    }
}
