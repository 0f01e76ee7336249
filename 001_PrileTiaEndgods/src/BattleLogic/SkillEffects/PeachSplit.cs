/*
 * Takes half of the target's current health in a single hit at Apply and raises the applied event;
 * Simulate does nothing.
 */
using PrileTia.Endgods.BattleLogic.Heroes;
using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.Domain.HeroInfo;
using PrileTia.Endgods.Log;

namespace PrileTia.Endgods.BattleLogic.SkillEffects
{
    public class PeachSplit : ISkillEffect
    {
        private IHero   _owner;
        private byte    _attackIndex;
        private ushort  _effectIndex;
        public SkillEffectStats Stats { get; private set; }
        /// <summary>
        /// Always reports true and ignores writes, so nothing keeps the effect alive past Apply.
        /// </summary>
        public bool WantsRemove { get { return true; } set { } }
        public int TeamIndex { get; set; }

        public void Setup(IHero owner, SkillEffectStats stats, byte attackIndex, ushort effectIndex)
        {
            _owner     = owner;
            _attackIndex = attackIndex;
            _effectIndex = effectIndex;

            Stats     = stats;
            TeamIndex = owner.TeamIndex;
        }

        public void Apply(IHero hero)
        {
            // Half of current health, rounded up, is passed as a negative amount: Health 75 gives
            // 37.5, its ceiling is 38, so OnHit receives -38.
            hero.OnHit(_owner, -UnityEngine.Mathf.CeilToInt(hero.Health / 2f));
            _owner.Match.RaiseEffectAppliedEvent(hero.UniqueId, (ushort) _owner.Stats.HeroId, _attackIndex,
                                                 _effectIndex,  _owner.UniqueId);
        }

        public void Simulate(float deltaTime)
        {

        }

        public void Remove()
        {
            _owner = null;
        }
    }
}
