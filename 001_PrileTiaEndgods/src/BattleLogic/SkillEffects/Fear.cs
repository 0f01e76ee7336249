/*
 * Slows the target, forces it into the Move state and stops it attacking until its lane position
 * reaches about zero, with no timer. Remove restores the exact speed multiplier saved in Apply.
 */
using PrileTia.Endgods.BattleLogic.Heroes;
using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.Domain.HeroInfo;

namespace PrileTia.Endgods.BattleLogic.SkillEffects
{
    public class Fear : ISkillEffect
    {
        IHero _target;
        IHero _owner;
        byte _attackIndex;
        ushort _effectIndex;
        
        float _expectedSpeedMul;

        public SkillEffectStats Stats { get; private set; }
        public bool WantsRemove { get; set; }
        public int TeamIndex {get; set; }

        public void Setup(IHero owner, SkillEffectStats stats,  byte attackIndex, ushort effectIndex)
        {
            _owner = owner;
            _attackIndex = attackIndex;
            _effectIndex = effectIndex;
            Stats = stats;
            TeamIndex = owner.TeamIndex;
        }

        public void Apply(IHero hero)
        {
            _target = hero;
            // Saved before scaling so Remove can restore it. Any speed change made by other
            // effects while this one is active is overwritten at that point.
            _expectedSpeedMul = _target.SpeedMultiplier;
            _target.SpeedMultiplier *= Stats.SpeedMultiplier;
            _target.ChangeState(HeroStatus.Move);
            _target.CanAttack = false;
            _owner.Match.RaiseEffectAppliedEvent(_target.UniqueId, (ushort)_owner.Stats.HeroId, _attackIndex , _effectIndex, _owner.UniqueId);
        }

        public void Simulate(float deltaTime)
        {
            // Re-evaluated every tick rather than latched, so it turns false again if the target's
            // lane position rises back above the threshold before removal.
            WantsRemove = _target.LanePosition <= 0.00001f;
        }

        public void Remove()
        {
            _target.SpeedMultiplier = _expectedSpeedMul;
            _target.CanAttack = true;
            Stats = null;
            _target = null;
        }
    }
}
