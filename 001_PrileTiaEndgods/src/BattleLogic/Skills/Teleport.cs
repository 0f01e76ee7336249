/*
 * Implements a reactive skill that moves the owner next to the hero that is about to hit or hits
 * it. Setup subscribes to the owner's PreHit and Hit events; when either fires and the skill is
 * ready, OwnerOnHitEvent makes the owner undetectable and effect-immune, chooses a lane and a
 * target lane position, raises _wantsExecute and advances the owner's state. Enter then counts the
 * use and starts the cooldown, and Simulate performs the jump at the hit time and restores base
 * immunities when the cycle ends. Destroy removes both subscriptions.
 */
#region Import
using System.Collections.Generic;
using PrileTia.Endgods.BattleLogic.Heroes;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Domain.Battle;
using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.Domain.HeroInfo;
using PrileTia.Endgods.Log;
#endregion

namespace PrileTia.Endgods.BattleLogic.Skills
{
    public class Teleport : ISkill
    {
        private readonly ILogger Logger = LoggerManager.GetCurrentLogger();
        #region Class Member
        private byte _index;
        private IHero _owner;
        private HeroSkillStats _stats;
        private Match _match;
        private float _currentCycleTime;
        private float _cooldownStartTime;
        private int _useCount = 0;
        private bool _wantsExecute;
        private int _nextHitIndex = 0;
        private IHero _attacker;
        private float _oldLanePos;
        private float _targetLanePos;
        private Vector3D _oldWorldPos;
        /// <summary>
        /// True from the trigger until the jump in Simulate, so further hit events are ignored
        /// meanwhile.
        /// </summary>
        private bool _isTeleporting;

        #endregion

        #region Public Methods

        public void Setup(byte index, HeroSkillStats stats, IHero owner)
        {
            _index = index;
            _owner = owner;
            _stats = stats;
            _match = owner.Match;
            _owner.OnPreHitEvent = _owner.OnPreHitEvent + OwnerOnPreHitEvent;
            _owner.OnHitEvent = _owner.OnHitEvent + OwnerOnHitEvent;
            _cooldownStartTime = float.MinValue;
        }

        private void OwnerOnPreHitEvent(IHero hero, IHero attacker, int i, HeroSkillStats stats, float eta)
        {
            // A warning of an incoming hit triggers the same reaction as the hit itself; eta is
            // not used.
            OwnerOnHitEvent(hero, attacker, i, stats);
        }

        private void OwnerOnHitEvent(IHero hero, IHero attacker, int i, HeroSkillStats stats)
        {
            // Checked before any change, so a hit during cooldown or an ongoing teleport leaves
            // the owner untouched.
            if (!CanExecute() || _isTeleporting) return;
            Logger.DebugFormat("Teleport OwnerOnOnHitEvent {0}, {1}",CanExecute(),_isTeleporting);
            _isTeleporting = true;
   
            _owner.CurrentImmunity = BattleAttackType.Undetectable;
            _owner.CurrentEffectInvisibility = BattleSkillEffectType.All;
            PathInfo targetLane = null;
            // Switches lanes only when the attacker is on another lane and its LaneIndex differs
            // from the map's LaneCount; otherwise the current path is kept.
            if (_owner.LaneIndex != attacker.LaneIndex && attacker.LaneIndex != _owner.Match.Map.LaneCount)
            {
                foreach (var path in _match.Map.Paths)
                {
                    // Takes the first path of the owner's player on the attacker's lane.
                    if (path.PlayerIndex == _owner.PlayerIndex && path.LaneIndex == attacker.LaneIndex)
                    {
                        targetLane = path;
                        break;
                    }
                }
            }
            else
            {
                targetLane = _owner.CurrentPath;
            }
            // No matching path: immunities revert to base stats and the trigger is dropped without
            // using the skill.
            if (targetLane == null)
            {
                _owner.CurrentImmunity = _owner.Stats.Immunity;
                _owner.CurrentEffectInvisibility = _owner.Stats.EffectImmunity;
                _isTeleporting = false;
                return;
            }

            _attacker = attacker;
            _oldLanePos = _owner.LanePosition;
            _oldWorldPos = _owner.WorldPosition;
            // Destination is the attacker's position as a fraction of the chosen path, shifted by
            // ChargeSpeed; for example 0.6 + 0.05 gives 0.65.
            _targetLanePos = targetLane.GetPercentageWithPosition(attacker.WorldPosition, 0.01f) + _stats.ChargeSpeed;
            _wantsExecute = true;
            _owner.GotoNextState();
        }


        public bool CanExecute()
        {
            return (_match.GetTimeSinceBattleStart() - _cooldownStartTime > _stats.Cooldown && (_stats.MaxUses == 0 || _useCount < _stats.MaxUses));
        }

        public bool WantsExecute()
        {
            return _wantsExecute;
        }

        public List<IHero> FindTargets()
        {
            return null;
        }

        public void Enter()
        {
            Logger.DebugFormat("Teleport Enter {0}, {1}",_useCount,_isTeleporting);
            // The use and the cooldown are counted here on Enter, not at the trigger.
            _useCount++;
            _cooldownStartTime = _match.GetTimeSinceBattleStart();
            _wantsExecute = false;
            _currentCycleTime = 0;
            _nextHitIndex = 0;
        }

        public void Simulate(float deltaTime)
        {
            _currentCycleTime += deltaTime;
            // Base immunities return once the cycle is complete; this check comes before the jump,
            // so one late tick can do both.
            if (_currentCycleTime >= _stats.CycleLength)
            {
                _owner.CurrentImmunity = _owner.Stats.Immunity;
                _owner.CurrentEffectInvisibility = _owner.Stats.EffectImmunity;
                Logger.DebugFormat("Teleport gotonextstate {0}, {1}",_owner.CurrentImmunity,_isTeleporting);
                _owner.GotoNextState();
            }
            if (_nextHitIndex < _stats.Hits.Count && _currentCycleTime > _stats.Hits[_nextHitIndex] * _stats.CycleLength)
            {
                Logger.DebugFormat("Teleport done teleportation ");
                _nextHitIndex++;
                var lane = _owner.LaneIndex;
                // The same LaneCount rule as the trigger decides whether the owner takes the
                // attacker's lane.
                if (_attacker.LaneIndex != _owner.Match.Map.LaneCount) lane = _attacker.LaneIndex;
                _owner.SetPosition(_targetLanePos,lane);
                _isTeleporting = false;
                // A positive SpawnId leaves a hero at the world position the owner teleported
                // from.
                if (_stats.SpawnId > 0)
                {
                    _match.SpawnHeroById(_owner.PlayerIndex, _stats.SpawnId, _owner.LaneIndex, false,
                        0, _oldWorldPos);
                }
            }
        }

        public void Exit()
        {
        }

        public void Destroy()
        {
            // Unsubscribing must come before the owner reference is cleared, since the owner is
            // needed to reach its events.
            _owner.OnPreHitEvent = _owner.OnPreHitEvent - OwnerOnPreHitEvent;
            _owner.OnHitEvent = _owner.OnHitEvent - OwnerOnHitEvent;
            _stats = null;
            _owner = null;
            _match = null;
        }

        #endregion

    }
}
