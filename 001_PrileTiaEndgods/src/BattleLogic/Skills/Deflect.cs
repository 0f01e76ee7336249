/*
 * Deflect answers an incoming magical or Possess attack by sending it back at the attacker. Setup
 * subscribes to the owner's pre-hit and hit events. A pre-hit from another player arms the skill,
 * sets the owner's immunity, and records the attacker, the attack stats and the skill index.
 * WantsExecute then waits out a shortened eta, Enter starts a cycle adjusted by attack speed, and
 * at the cycle's end Simulate hits the attacker once with the recorded stats and restores the
 * owner's immunity. _isDeflecting keeps CanExecute false from Enter until the reflection lands.
 */
using System.Collections.Generic;
using PrileTia.Endgods.BattleLogic.Heroes;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.Domain.HeroInfo;
using PrileTia.Endgods.Log;
using Newtonsoft.Json;
using System.Linq;

namespace PrileTia.Endgods.BattleLogic.Skills
{
    /// <summary>
    /// Read from the skill's Extra data. A hero whose HeroId is listed takes the reflected hit with
    /// the deflecting owner given as its source.
    /// </summary>
    internal class DeflectExtraInfo
    {
        public int[] SpecialHeroId;
    }
    
    internal class Deflect : ISkill
    {
        private readonly ILogger Logger = LoggerManager.GetCurrentLogger();

        public void Setup(byte index, HeroSkillStats stats, IHero owner)
        {
            _index = index;
            _owner = owner;
            _stats = stats;
            _match = owner.Match;
            _owner.OnPreHitEvent += OwnerOnPreHitEvent;
            _owner.OnHitEvent += OwnerOnHitEvent;
            _cooldownStartTime = float.MinValue;
            // Extra is serialised and read back to turn whatever object it holds into
            // DeflectExtraInfo. With no Extra, _extra stays null and every reflection names the
            // attacker as its own source.
            if(_stats.Extra != null) _extra = JsonConvert.DeserializeObject<DeflectExtraInfo>(JsonConvert.SerializeObject(_stats.Extra));
        }
        private void OwnerOnPreHitEvent(IHero hero, IHero attacker, int index, HeroSkillStats heroSkillStats, float eta)
        {
            // Attacks from the same player and Unblockable attacks are ignored.
            if (attacker.PlayerIndex == hero.PlayerIndex || heroSkillStats.Type == BattleAttackType.Unblockable)
            {
                return;
            }

            // Only the Possess type, or a type carrying the Magical bit, goes further; Type is
            // tested as flags.
            if (heroSkillStats.Type != BattleAttackType.Possess && (heroSkillStats.Type & BattleAttackType.Magical) == 0)
            {
                return;
            }
            
            if (CanExecute() == false)
            {
                return;
            }

            // Immunity is set at pre-hit time, before the deflect runs, and lasts until Simulate
            // restores it.
            _owner.CurrentImmunity = BattleAttackType.Undetectable;
            _target = attacker;
            _srcStats = heroSkillStats;
            _srcIndex = (byte)index;
            // Another qualifying pre-hit before Enter overwrites the attacker, stats and eta,
            // since _isDeflecting is still false.
            _wantsExecute = true;
            // The wait is shortened by this skill's speed-adjusted cycle length so the reflection can finish
            // around the incoming hit's arrival. Example: eta 1.5 with CycleLength 0.5 waits 1.0.
            _eta = eta - _stats.CycleLength / _owner.AttackSpeedMuliplier;
            _etaCheckStartTime = _owner.Match.GetTimeSinceBattleStart();
            Logger.WarnFormat("Deflect Prehit {0}, eta {1}", heroSkillStats.Type, _eta);

            if (_owner is Perseus)
            {
                (_owner as Perseus).DeflecthEta = _eta;
                (_owner as Perseus).PendingDeflect = true;
            }
        }

        private void OwnerOnHitEvent(IHero hero, IHero attacker, int index, HeroSkillStats heroSkillStats)
        {
        }

        public bool CanExecute()
        {
            // Beyond the cooldown and the use limit (MaxUses 0 is unlimited), a stunned owner or
            // one already deflecting cannot arm the skill.
            return _match.GetTimeSinceBattleStart() - _cooldownStartTime > _stats.Cooldown &&
                   (_stats.MaxUses == 0 || _useCount < _stats.MaxUses) && _owner.CurrentState != HeroStatus.Stun &&
                   _isDeflecting == false;
        }

        public bool WantsExecute()
        {
            // The time since the pre-hit must reach _eta, so a negative _eta passes at once.
            var hasElapsedEnoughTime = _owner.Match.GetTimeSinceBattleStart() - _etaCheckStartTime >= _eta;
            return _wantsExecute && hasElapsedEnoughTime;
        }

        public List<IHero> FindTargets()
        {
            return null;
        }

        public void Enter()
        {
            if (_owner is Perseus)
            {
                (_owner as Perseus).PendingDeflect = false;
            }
            _deflected = false;
            _wantsExecute = false;
            _isDeflecting = true;
            _useCount++;
            // Dividing by AttackSpeedMuliplier shortens the cycle for faster heroes: CycleLength
            // 0.6 at multiplier 1.5 takes 0.4.
            _cycleLenght = _stats.CycleLength/_owner.AttackSpeedMuliplier;
            _cooldownStartTime = _match.GetTimeSinceBattleStart();
            _currentCycleTime = 0;
        }

        public void Simulate(float deltaTime)
        {
            _currentCycleTime += deltaTime;

            if (_currentCycleTime >= _cycleLenght)
            {
                // _deflected makes the reflection fire once, even if Simulate runs again after the
                // cycle has ended.
                if (_deflected == false)
                {
                    _deflected = true;
                    // The attacker receives its own attack. For a listed HeroId the owner is
                    // passed as the source; otherwise the attacker is its own source.
                    if (_extra != null && _extra.SpecialHeroId.Contains(_target.Stats.HeroId))
                        _target.OnHit(_owner, _srcIndex, _srcStats);
                    else
                        _target.OnHit(_target, _srcIndex, _srcStats);

                    _isDeflecting = false;
                    // Immunity reverts to the stat value unless the owner carries UrielImmunity,
                    // so that effect's immunity is not overwritten.
                    if ((_owner.AppliedSkillEffectTypes & BattleSkillEffectType.UrielImmunity) == 0) _owner.CurrentImmunity = _owner.Stats.Immunity;
                }

                _owner.GotoNextState();
            }
        }

        public void Exit() { }

        public void Destroy()
        {
            _stats = null;
            _owner = null;
            _match = null;
        }

        private byte _index;
        private float _cycleLenght;

        private IHero _owner;
        private HeroSkillStats _stats;
        private Match _match;

        private float _currentCycleTime;
        private float _cooldownStartTime;
        private int _useCount;

        private bool _wantsExecute;
        private IHero _target;
        private HeroSkillStats _srcStats;
        private byte _srcIndex;
        private bool _deflected;
        private float _eta;
        private float _etaCheckStartTime;

        private bool _isDeflecting;

        private DeflectExtraInfo _extra;
    }
}
