/*
 * Simulates one battle unit on a lane path: Init reads its stats, picks its path and builds its
 * spawn, move, attack, idle, death and stun states by reflection, and Simulate then advances the
 * active state and any applied skill effects each tick. GotoNextState picks the next state by
 * priority and ChangeState swaps it in, exits the old one and reports the change to the Match.
 * OnHit and PreHit take incoming hits, apply damage and effects, and time the deflect countdown. A
 * flag mask of applied effect types is kept in step with the effect list, so one effect of each
 * type is held at a time.
 */
using PrileTia.Endgods.BattleLogic.SkillEffects;
using System;
using System.Collections.Generic;

using PrileTia.Endgods.Log;
using UnityEngine;
using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.BattleLogic.States;
using PrileTia.Endgods.Domain.Battle;
using PrileTia.Endgods.Domain.HeroInfo;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Util;

namespace PrileTia.Endgods.BattleLogic.Heroes
{
    public class Perseus : IHero
    {
        /// <summary>
        /// Prefix joined with the stats' class names to find state types by reflection, so those
        /// names must be short type names inside this namespace.
        /// </summary>
        public const string StateNamespace = "PrileTia.Endgods.BattleLogic.States.";
        /// <summary>
        /// Prefix joined with SkillEffectStats.ClassName in ApplySkillEffect to find the effect
        /// type.
        /// </summary>
        public const string SkillEffectNamespace = "PrileTia.Endgods.BattleLogic.SkillEffects.";
        private readonly ILogger Logger = LoggerManager.GetCurrentLogger();
        /// <summary>
        /// Effects now acting on this unit; each entry's Stats.Type bits are also set in
        /// _appliedSkillEffectTypes.
        /// </summary>
        private readonly List<ISkillEffect> _activeEffects = new List<ISkillEffect>();

        /// <summary>
        /// Null when the matching stats class name is empty or not found, except death, which falls
        /// back to States.Death, and stun, which always exists.
        /// </summary>
        private IState _spawnState, _deathState, _idleState, _moveState, _attackState, _stunState;

        /// <summary>
        /// Union of the types of all effects in _activeEffects; every add and remove path sets or
        /// clears the bits together with the list.
        /// </summary>
        private BattleSkillEffectType _appliedSkillEffectTypes;

        private float _currentLifetime; // 当前生存时间
        public float DeflecthEta; // 弹反计时
        public bool PendingDeflect; // 弹反标记
        private float _remainingEta;  // 剩余弹反时间

        // 属性
        public HeroStats Stats { get; private set; }
        public int TeamIndex { get; set; }
        public int PlayerIndex { get; set; }
        public int LaneIndex { get; set; }
        public float Speed { get; set; }
        public int Health { get; set; }
        public bool WantsRemove { get; set; }
        public ushort UniqueId { get; private set; }
        public Match Match { get; private set; }
        public IState ActiveState { get; private set; }
        public HeroStatus CurrentState { get; set; }
        public Vector3D WorldPosition { get; set; }
        public Vector3D Direction { get; set; }
        public float LanePosition { get; set; }
        public PathInfo CurrentPath { get; private set; }
        public bool IsDirty { get; set; }
        public BattleAttackType CurrentImmunity { get; set; }
        public BattleAttackType CurrentInvisibility { get; set; }
        public BattleSkillEffectType CurrentEffectInvisibility { get; set; }
        public float DamageMultiplier { get; set; }
        public bool CanAttack { get; set; }
        public float SpeedMultiplier { get; set; }
        public float AttackSpeedMuliplier { get; set; }
        public Action<IHero, IHero, int, HeroSkillStats> OnHitEvent { get; set; }
        // 攻击者、受击者、攻击码
        public Action<IHero, IHero, int, HeroSkillStats, float> OnPreHitEvent { get; set; }
        public Action<HeroStatus> OnStateChange { get; set; }
        public Action OnPlayerIndexChanged { get; set; }

        public BattleSkillEffectType AppliedSkillEffectTypes
        {
            get
            {
                return this._appliedSkillEffectTypes;
            }
        }

        /// <summary>
        /// Only stores the stats; Init must run before Simulate, since Match, the path and the
        /// states are set there.
        /// </summary>
        public Perseus(HeroStats stats)
        {
            Stats = stats;
        }

        public void Simulate(float deltaTime)
        {
            // With no spawn state, Init leaves the status at None, so the first tick picks a real
            // state here.
            if (CurrentState == HeroStatus.None)
                GotoNextState();
                
            this._currentLifetime += deltaTime;
            
            // A LifeTime of 0 means no time limit.
            if (this.Stats.LifeTime != 0f && this._currentLifetime >= this.Stats.LifeTime)
            {
                this.WantsRemove = true;
            }
                
            if (this.WantsRemove)
            {
                return;
            }

            // PreHit resets the countdown to DeflecthEta; when it runs out the unit leaves its
            // current state through GotoNextState.
            if (this.PendingDeflect)
            {
                _remainingEta -= deltaTime;
                if (_remainingEta <= 0f)
                {
                    Logger.WarnFormat("Perseus going to Deflect");
                    PendingDeflect = false;
                    GotoNextState();
                }
            }
            
            this.ActiveState.Simulate(deltaTime);
            
            // Every effect is ticked before any is removed, so an effect that ends this tick still
            // gets its last Simulate.
            for (var i = 0; i < this._activeEffects.Count; ++i)
            {
                this._activeEffects[i].Simulate(deltaTime);
            }
            
            // The type bits are cleared and Remove is called here, but the list entries are
            // dropped only by RemoveAll below, so the indices stay valid during this loop.
            for (var i = 0; i < this._activeEffects.Count; ++i)
            {
                if (this._activeEffects[i].WantsRemove)
                {
                    var type = this._activeEffects[i].Stats.Type;
                    this._appliedSkillEffectTypes &= ~type;
                    this._activeEffects[i].Remove();
                    
                    this.Match.RaiseEffectRemovedEvent(this, type);
                }
            }
            
            this._activeEffects.RemoveAll(efffect => efffect.WantsRemove);
            
            // A stunned unit at zero health stays stunned unless the stun comes from a TrollStun
            // or OniChomp effect, in which case it dies at once.
            if (this.Health <= 0 && CurrentState != HeroStatus.Dead)
            {
                // 应对牛魔、水怪技能移出死亡时的特殊处理
                if (CurrentState == HeroStatus.Stun)
                {
                    if ((this._appliedSkillEffectTypes & BattleSkillEffectType.TrollStun) != 0
                        || (this._appliedSkillEffectTypes & BattleSkillEffectType.OniChomp) != 0)
                    { 
                        ChangeState(HeroStatus.Dead);
                    }
                }
                else
                {
                    ChangeState(HeroStatus.Dead);
                }
            }
        }

        public void RaisePlayerIndexChanged()
        {
            IsDirty = true;
            if (OnPlayerIndexChanged != null)
                OnPlayerIndexChanged();
        }

        public void Init(ushort uniqueId, int teamIndex, int playerIndex, int laneIndex, Match match, IHero owner = null)
        {
            Logger.Info("Hero Init: "+uniqueId);
            UniqueId = uniqueId;
            TeamIndex = teamIndex;
            PlayerIndex = playerIndex;
            this.Match = match;
            //prev lane index default to -1 so SetPosition(0f, laneIndex) works
            LaneIndex = -1;
            if (owner == null)
            {
                SetPosition(0, laneIndex);
            }
            else
            {
                // A unit spawned by another starts at the owner's lane fraction plus the offset,
                // e.g. 0.3 + 0.05 = 0.35, clamped later to 0..1.
                SetPosition(owner.LanePosition + this.Stats.SpawnOffsetFromOwner, laneIndex);
            }

            IsDirty = true;
            
            Health = Stats.Health;

            foreach (var path in match.Map.Paths)
            {
                if (path.PlayerIndex == playerIndex && path.LaneIndex == laneIndex)
                {
                    CurrentPath = path;
                    // Converts the stat speed to lane fraction per unit, e.g. Stats.Speed 5 on a
                    // path of length 50 gives 0.1.
                    Speed = Stats.Speed/path.Length;
                }
            }

            CurrentInvisibility = Stats.Invisibility;
            CurrentImmunity = Stats.Immunity;
            CurrentEffectInvisibility = Stats.EffectImmunity;
            CanAttack = true;
            DamageMultiplier = 1f;
            SpeedMultiplier = 1f;
            AttackSpeedMuliplier = 1f;

            Type spawnType = string.IsNullOrEmpty(Stats.SpawnClass)
                ? null
                : Type.GetType(StateNamespace + Stats.SpawnClass);
            _spawnState = spawnType != null ? (IState) Activator.CreateInstance(spawnType) : null;

            Type moveType = string.IsNullOrEmpty(Stats.MoveClass)
                ? null
                : Type.GetType(StateNamespace + Stats.MoveClass);
            _moveState = moveType != null ? (IState) Activator.CreateInstance(moveType) : null;

            Type attackType = string.IsNullOrEmpty(Stats.AttackClass)
                ? null
                : Type.GetType(StateNamespace + Stats.AttackClass);
            _attackState = attackType != null ? (IState) Activator.CreateInstance(attackType) : null;

            Type idleType = string.IsNullOrEmpty(Stats.IdleClass)
                ? null
                : Type.GetType(StateNamespace + Stats.IdleClass);
            _idleState = idleType != null ? (IState) Activator.CreateInstance(idleType) : null;
            Type deathType = string.IsNullOrEmpty(Stats.DeathClass)
                ? null
                : Type.GetType(StateNamespace + Stats.DeathClass);
            _deathState = deathType != null ? (IState) Activator.CreateInstance(deathType) : new States.Death();

            // Every state gets Setup before any Enter; only the spawn state is entered here, and
            // the rest are entered by ChangeState.
            _stunState = new States.Stun();
            _stunState.Setup(this);

            if (_moveState != null)
                _moveState.Setup(this);

            if (_attackState != null)
                _attackState.Setup(this);

            if (_idleState != null)
                _idleState.Setup(this);

            if (_deathState != null)
                _deathState.Setup(this);

            if (_spawnState != null)
            {
                _spawnState.Setup(this);
                _spawnState.Enter();
                CurrentState = HeroStatus.Spawn;
                ActiveState = _spawnState;
            }
            else
            {
                // ActiveState stays null here until Simulate calls GotoNextState.
                CurrentState = HeroStatus.None;
            }
        }

        public void Destroy()
        {
            for (var i = 0; i < this._activeEffects.Count; ++i)
            {
                if (this._activeEffects[i].WantsRemove)
                {
                    this._appliedSkillEffectTypes &= ~this._activeEffects[i].Stats.Type;
                    this._activeEffects[i].Remove();
                }
            }
        }

        /// <summary>
        /// Priority order: attack if Scan finds a target, move while not at the lane end, idle
        /// while alive, then death, and with no death state the unit asks to be removed.
        /// </summary>
        public void GotoNextState()
        {
            if (CanAttack && _attackState != null && (_attackState as Attack).Scan())
            {
                ChangeState(HeroStatus.Attacking);
            }
            else if (_moveState != null && LanePosition < 1f)
            {
                ChangeState(HeroStatus.Move);
            }
            else if (_idleState != null && Health > 0)
            {
                ChangeState(HeroStatus.Idle);
            }
            else if (_deathState != null)
            {
                ChangeState(HeroStatus.Dead);
            }
            else WantsRemove = true;
        }

        public void ChangeState(HeroStatus nextState)
        {
            // The old state always exits first, even when the same status is entered again.
            if (ActiveState != null) ActiveState.Exit();
            // Only a real status change is broadcast, but Attacking and Dead force it, so each new
            // attack or death is always reported.
            bool changeServerState = CurrentState != nextState;
            byte attackIndex = 0;
            CurrentState = nextState;
            IsDirty = true;
            switch (nextState)
            {
                case HeroStatus.Spawn:
                    if (_spawnState != null)
                        ActiveState = _spawnState;
                    break;

                case HeroStatus.Idle:
                    if (_idleState != null)
                        ActiveState = _idleState;
                    break;

                case HeroStatus.Move:
                    if (_moveState != null)
                        ActiveState = _moveState;
                    break;

                case HeroStatus.Attacking:
                    ActiveState = _attackState;
                    // The attack's SkillIndex is sent with the state event so listeners know which
                    // skill started.
                    attackIndex = ((Attack) _attackState).SkillIndex;
                    changeServerState = true;
                    break;

                case HeroStatus.Dead:
                    changeServerState = true;
                    if (_deathState != null)
                        ActiveState = _deathState;
                    else WantsRemove = true;
                    break;
                case HeroStatus.Stun:
                    ActiveState = _stunState;
                    break;
                default:
                    // Any other status, such as None, is resolved by GotoNextState, which calls
                    // back into ChangeState; return skips the Enter below.
                    GotoNextState();
                    return;
            }

            if (changeServerState)
            {
                if (OnStateChange != null)
                    OnStateChange(nextState);
                Match.RaiseHeroStateChangeEvent(UniqueId, nextState, attackIndex, LanePosition, Direction);
            }
            ActiveState.Enter();
        }

        public void OnHit(IHero attacker, int damage)
        {
            // The damage is added to Health, so a negative value lowers it and a positive one
            // heals, and the result stays within 0 and Stats.Health.
            Health = Utilities.Clamp((int) (Health + damage*attacker.DamageMultiplier), 0, this.Stats.Health);
            Match.RaiseHeroHitEvent(UniqueId, damage, null, 0, false);
            IsDirty = true;
        }

        // 被攻击
        public bool OnHit(IHero attacker, byte attackIndex, HeroSkillStats stats)
        {
            // Listeners hear about the hit before the immunity check, so blocked hits reach them
            // too.
            if (OnHitEvent != null)
                OnHitEvent(this, attacker, attackIndex, stats);

            // 出于无敌状态
            if (CurrentImmunity != BattleAttackType.None && (CurrentImmunity & stats.Type) == stats.Type)
            {
                Match.RaiseHeroHitEvent(UniqueId, 0, attacker, attackIndex, true);
                return false;
            }
            // 扣血
            Health = Utilities.Clamp((int) (Health + stats.Damage*attacker.DamageMultiplier), 0, this.Stats.Health);
            Match.RaiseHeroHitEvent(UniqueId, (int) (stats.Damage*attacker.DamageMultiplier), attacker, attackIndex, false);
            // 攻击效果
            for (ushort i = 0; i < stats.Effects.Count; ++i)
            {
                var effectStats = stats.Effects[i];
                // Effects whose type bits are all applied already, and effects meant for the
                // attacker's owner, are skipped; ApplySkillEffect also rejects any partial
                // overlap.
                if ((this._appliedSkillEffectTypes & effectStats.Type) == effectStats.Type || effectStats.ApplyToOwner)
                {
                    continue;
                }

                ApplySkillEffect(attacker, attackIndex, i, effectStats);
            }
            IsDirty = true;
            return true;
        }

        public ISkillEffect ApplySkillEffect(IHero attacker, byte attackIndex, ushort effectIndex, SkillEffectStats effectStats )
        {
            // Any shared bit with an applied effect rejects the new one, so only one effect per
            // type is held.
            if ((this._appliedSkillEffectTypes & effectStats.Type) != 0) return null;
            // 出于无敌状态
            if ((CurrentEffectInvisibility & effectStats.Type) == effectStats.Type)
            {
                return null;
            }
            // The bit is set before the effect is created and applied, so the mask and the list
            // both change together on this path.
            this._appliedSkillEffectTypes |= effectStats.Type;
            // 执行攻击效果
            var type = Type.GetType(SkillEffectNamespace + effectStats.ClassName);
            var skillEffect = (ISkillEffect)Activator.CreateInstance(type);
            // Setup must come before Apply so the effect knows its attacker, stats and indices
            // when it acts on this unit.
            skillEffect.Setup(attacker, effectStats, attackIndex, effectIndex);
            skillEffect.Apply(this);
            this._activeEffects.Add(skillEffect);
            return skillEffect;
        }
        
        // 去除非指定阵营的效果
        public void RemoveSkillEffects(int keepEffectsFromTeamIndex)
        {
            var changed = false;
            for (var i = 0; i < this._activeEffects.Count; ++i)
            {
                var skillEffect = this._activeEffects[i];
                // A negative team index keeps nothing and strips every effect; otherwise only
                // effects from that team remain.
                if (keepEffectsFromTeamIndex < 0 || skillEffect.TeamIndex != keepEffectsFromTeamIndex)
                {
                    var type = this._activeEffects[i].Stats.Type;
                    this._appliedSkillEffectTypes &= ~type;
                    skillEffect.Remove();
                    
                    this.Match.RaiseEffectRemovedEvent(this, type);
                    
                    // Removing at i and stepping i back keeps the next entry from being skipped.
                    this._activeEffects.RemoveAt(i);
                    --i;
                    
                    changed = true;
                }
            }

            if (changed)
            {
                // Another state is chosen after any removal, so a unit held by a removed effect
                // such as a stun can act again.
                GotoNextState();
            }
        }
        
        // 去除指定效果
        public void RemoveSkillEffects(BattleSkillEffectType type)
        {
            var changed = false;
            for (var i = 0; i < this._activeEffects.Count; ++i)
            {
                // Matches the exact type value, not any shared bit, so an effect whose type
                // combines several flags is kept.
                if (this._activeEffects[i].Stats.Type == type)
                {
                    var skillEffect = this._activeEffects[i];
                    var effecttype = this._activeEffects[i].Stats.Type;
                    this._appliedSkillEffectTypes &= ~effecttype;
                    skillEffect.Remove();

                    this.Match.RaiseEffectRemovedEvent(this, effecttype);

                    this._activeEffects.RemoveAt(i);
                    --i;

                    changed = true;
                }
            }

            if (changed)
            {
                GotoNextState();
            }
        }
        
        public void SetPosition(float lanePos)
        {
            IsDirty = true;
            // LanePosition is a fraction of the path between 0 and 1.
            LanePosition = Utilities.Clamp(lanePos, 0, 1f);
            WorldPosition = CurrentPath.GetPositionByPercentage(LanePosition);
            // The facing is the unit vector from here toward the point a tenth of the path further
            // on.
            Direction = (CurrentPath.GetPositionByPercentage(LanePosition + 0.1f) - WorldPosition).Unit();
        }

        public void SetPosition(float lanePos, int laneIndex, bool force = false)
        {
            // Path and speed are looked up again only when the lane changes or force is set; Init
            // sets LaneIndex to -1 first so this always runs there.
            if (laneIndex != LaneIndex || force)
            {
                LaneIndex = laneIndex;
                foreach (var path in Match.Map.Paths)
                {
                    if (path.PlayerIndex == PlayerIndex && path.LaneIndex == LaneIndex)
                    {
                        CurrentPath = path;
                        break;
                    }
                }
                // The speed is recomputed against the new path's length, since a lane fraction per
                // unit depends on it.
                Speed = Stats.Speed/CurrentPath.Length;
            }
            SetPosition(lanePos);
        }

        // 播放英雄动作时 调用 预受击事件
        public void PreHit(IHero attacker, byte attackIndex, HeroSkillStats stats, float eta)
        {
            if (OnPreHitEvent != null)
                OnPreHitEvent(this, attacker, attackIndex, stats, eta);

            // Only restarts the deflect countdown; Simulate counts it down only while
            // PendingDeflect is set.
            _remainingEta = DeflecthEta;
        }
    }
}
