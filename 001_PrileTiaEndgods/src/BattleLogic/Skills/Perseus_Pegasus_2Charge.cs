/*
 * Charges the owner forward along its lane path until it reaches the end, with its immunity and
 * invisibility set to Undetectable for the duration. Nothing stops it early: WantsExecute always
 * agrees and FindTargets returns null. Enter saves the old flags and Exit restores them.
 */
using System.Collections.Generic;
using PrileTia.Endgods.BattleLogic.Heroes;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.Domain.HeroInfo;
using PrileTia.Endgods.Util;

namespace PrileTia.Endgods.BattleLogic.Skills
{
    public class Perseus_Pegasus_2Charge : ISkill
    {
        private IHero _owner;

        private HeroSkillStats _stats;
        private float _chargeSpeed;
        private float _currentCycleTime;
        private float _rangeSquared;
        private byte _index;

        private BattleAttackType _oldImmunity;
        private BattleAttackType _oldInvisibility;
        private int _useCount;
        List<IHero> _ignoreList = new List<IHero>();

        public void Setup(byte index, HeroSkillStats stats, IHero owner)
        {
            _index = index;
            _stats = stats;
            _owner = owner;
            // Lane fraction per second: ChargeSpeed 6 on a path of length 30 gives 0.2, a full
            // lane in 5 seconds at SpeedMultiplier 1.
            _chargeSpeed = stats.ChargeSpeed / owner.CurrentPath.Length;
            _rangeSquared = stats.Range * _stats.Range;
        }

        public bool CanExecute()
        {
            // A first charge is allowed even when MaxUses is 0.
            return _useCount == 0 || _useCount < _stats.MaxUses;
        }

        public bool WantsExecute()
        {
            return true;
        }

        public List<IHero> FindTargets()
        {
            return null;
        }

        public void Enter()
        {
            _oldImmunity = _owner.CurrentImmunity;
            _oldInvisibility = _owner.CurrentInvisibility;
            _owner.CurrentImmunity = BattleAttackType.Undetectable;
            _owner.CurrentInvisibility = BattleAttackType.Undetectable;
            // Counted on entry, before any movement happens.
            _useCount++;
        }

        public void Simulate(float deltaTime)
        {
            _currentCycleTime += deltaTime;
            // Advances by speed times speed multiplier times elapsed time; reaching 0.99999 ends
            // the charge.
            _owner.SetPosition(_owner.LanePosition + _chargeSpeed * _owner.SpeedMultiplier * deltaTime);
            if (_owner.LanePosition >= 0.99999f)
            {
                _owner.GotoNextState();
            }

        }

        public void Exit()
        {
            // Puts back the values saved in Enter.
            _owner.CurrentImmunity = _oldImmunity;
            _owner.CurrentInvisibility = _oldInvisibility;
        }

        public void Destroy()
        {
            _stats = null;
            _owner = null;
        }

        
    }
}
