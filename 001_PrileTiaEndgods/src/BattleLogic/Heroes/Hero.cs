using System;
using System.Collections.Generic;
using PrileTia.Endgods.BattleLogic.SkillEffects;
using PrileTia.Endgods.BattleLogic.States;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Domain.Battle;
using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.Domain.HeroInfo;
using PrileTia.Endgods.Util;

namespace PrileTia.Endgods.BattleLogic.Heroes
{
    /// <summary>
    /// The generic hero, used for every unit whose stats name no HeroClass. Its states are built
    /// by name from the stats (spawn, move, attack, idle, death) and it walks its lane, attacks
    /// what its skills find and dies at zero health. Special heroes derive from it and override
    /// the virtual members.
    /// </summary>
    public class Hero : IHero
    {
        public const string StateNamespace = "PrileTia.Endgods.BattleLogic.States.";
        public const string SkillEffectNamespace = "PrileTia.Endgods.BattleLogic.SkillEffects.";

        private IState _spawnState;
        private IState _deathState;
        private IState _idleState;
        private IState _moveState;
        private IState _attackState;
        private IState _stunState;

        private BattleSkillEffectType _appliedSkillEffectTypes;

        private float _currentLifetime;

        private readonly List<ISkillEffect> _activeEffects = new List<ISkillEffect>();

        public Hero(HeroStats stats)
        {
            Stats = stats;
        }

        #region Info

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
        public Action<IHero, IHero, int, HeroSkillStats, float> OnPreHitEvent { get; set; }
        public Action<HeroStatus> OnStateChange { get; set; }
        public Action OnPlayerIndexChanged { get; set; }

        public BattleSkillEffectType AppliedSkillEffectTypes
        {
            get { return _appliedSkillEffectTypes; }
        }

        #endregion

        #region Lifecycle

        /// <summary>
        /// Sets the hero on its lane at full health and builds its states. The spawn state, when
        /// there is one, is entered here; otherwise the hero stays in None and picks its first
        /// state on the first Simulate.
        /// </summary>
        public virtual void Init(ushort uniqueId, int teamIndex, int playerIndex, int laneIndex, Match match, IHero owner = null)
        {
            UniqueId = uniqueId;
            TeamIndex = teamIndex;
            PlayerIndex = playerIndex;
            Match = match;

            // -1 matches no lane, so SetPosition always looks up the path and the speed.
            LaneIndex = -1;

            if (owner == null)
            {
                SetPosition(0.0f, laneIndex);
            }
            else
            {
                // A hero spawned by another starts at the owner's lane position plus its offset.
                SetPosition(owner.LanePosition + Stats.SpawnOffsetFromOwner, laneIndex);
            }

            IsDirty = true;

            Health = Stats.Health;

            CurrentInvisibility = Stats.Invisibility;
            CurrentImmunity = Stats.Immunity;
            CurrentEffectInvisibility = Stats.EffectImmunity;
            CanAttack = true;
            DamageMultiplier = 1.0f;
            SpeedMultiplier = 1.0f;
            AttackSpeedMuliplier = 1.0f;

            // An empty or unknown class name leaves the state out. Death falls back to the plain
            // Death state and stun is always the plain Stun state.
            _spawnState = CreateState(Stats.SpawnClass);
            _moveState = CreateState(Stats.MoveClass);
            _attackState = CreateState(Stats.AttackClass);
            _idleState = CreateState(Stats.IdleClass);
            _deathState = CreateState(Stats.DeathClass) ?? new Death();

            _stunState = new States.Stun();
            _stunState.Setup(this);

            if (_moveState != null)
                _moveState.Setup(this);

            if (_attackState != null)
                _attackState.Setup(this);

            if (_idleState != null)
                _idleState.Setup(this);

            _deathState.Setup(this);

            // Spawning is entered directly, so no state change event is raised for it.
            if (_spawnState != null)
            {
                _spawnState.Setup(this);
                _spawnState.Enter();
                CurrentState = HeroStatus.Spawn;
                ActiveState = _spawnState;
            }
            else
            {
                CurrentState = HeroStatus.None;
            }
        }

        /// <summary>
        /// One tick: the lifetime check, the active state, then the skill effects. Death is
        /// checked last, so damage from this tick's effects still kills the hero now.
        /// </summary>
        public virtual void Simulate(float deltaTime)
        {
            if (CurrentState == HeroStatus.None)
                GotoNextState();

            _currentLifetime += deltaTime;

            // A LifeTime of zero means the hero never expires.
            if (Stats.LifeTime != 0.0f && _currentLifetime >= Stats.LifeTime)
                WantsRemove = true;

            if (WantsRemove)
                return;

            ActiveState.Simulate(deltaTime);

            for (var i = 0; i < _activeEffects.Count; i++)
            {
                _activeEffects[i].Simulate(deltaTime);
            }

            // Finished effects are taken off after every effect has run, so the loop above keeps
            // its indices.
            for (var i = 0; i < _activeEffects.Count; i++)
            {
                if (_activeEffects[i].WantsRemove)
                {
                    var type = _activeEffects[i].Stats.Type;
                    _appliedSkillEffectTypes &= ~type;
                    _activeEffects[i].Remove();

                    Match.RaiseEffectRemovedEvent(this, type);
                }
            }

            _activeEffects.RemoveAll(effect => effect.WantsRemove);

            if (Health <= 0 && CurrentState != HeroStatus.Dead)
            {
                ChangeState(HeroStatus.Dead);
            }
        }

        /// <summary>
        /// Cleans up effects that had already finished; running ones are left alone.
        /// </summary>
        public virtual void Destroy()
        {
            for (var i = 0; i < _activeEffects.Count; i++)
            {
                if (_activeEffects[i].WantsRemove)
                {
                    _appliedSkillEffectTypes &= ~_activeEffects[i].Stats.Type;
                    _activeEffects[i].Remove();
                }
            }
        }

        public virtual void RaisePlayerIndexChanged()
        {
            IsDirty = true;

            if (OnPlayerIndexChanged != null)
                OnPlayerIndexChanged();
        }

        #endregion

        #region States

        /// <summary>
        /// Picks the next state in priority order: attack when a skill wants to act, move until
        /// the end of the lane, idle while alive, then death.
        /// </summary>
        public virtual void GotoNextState()
        {
            // Every attack class derives from Attack.
            if (CanAttack && _attackState != null && ((Attack)_attackState).Scan())
            {
                ChangeState(HeroStatus.Attacking);
            }
            else if (_moveState != null && LanePosition < 1.0f)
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
            else
                WantsRemove = true;
        }

        /// <summary>
        /// The event goes out when the status changes, and always for Attacking and Dead, so
        /// every new attack and death is reported. A status with no state of its own hands the
        /// choice to GotoNextState.
        /// </summary>
        public virtual void ChangeState(HeroStatus nextState)
        {
            if (ActiveState != null)
                ActiveState.Exit();

            var raiseEvent = CurrentState != nextState;
            byte skillIndex = 0;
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
                    skillIndex = ((Attack)_attackState).SkillIndex;
                    raiseEvent = true;
                    break;

                case HeroStatus.Dead:
                    raiseEvent = true;

                    if (_deathState != null)
                        ActiveState = _deathState;
                    else
                        WantsRemove = true;
                    break;

                case HeroStatus.Stun:
                    ActiveState = _stunState;
                    break;

                default:
                    GotoNextState();
                    return;
            }

            if (raiseEvent)
            {
                if (OnStateChange != null)
                    OnStateChange(nextState);

                Match.RaiseHeroStateChangeEvent(UniqueId, nextState, skillIndex, LanePosition, Direction);
            }

            ActiveState.Enter();
        }

        private static IState CreateState(string className)
        {
            var type = string.IsNullOrEmpty(className) ? null : Type.GetType(StateNamespace + className);

            return type == null ? null : (IState)Activator.CreateInstance(type);
        }

        #endregion

        #region Hits and effects

        public virtual void PreHit(IHero attacker, byte attackIndex, HeroSkillStats stats, float eta = 0f)
        {
            if (OnPreHitEvent != null)
                OnPreHitEvent(this, attacker, attackIndex, stats, eta);
        }

        /// <summary>
        /// Damage is added to Health, so a negative value hurts and a positive one heals, scaled
        /// by the attacker's multiplier and kept within 0 and the maximum.
        /// </summary>
        public virtual void OnHit(IHero attacker, int damage)
        {
            Health = Utilities.Clamp((int)(Health + damage * attacker.DamageMultiplier), 0, Stats.Health);

            Match.RaiseHeroHitEvent(UniqueId, damage, null, 0, false);
            IsDirty = true;
        }

        /// <summary>
        /// A skill hit. The hero is immune only when its immunity covers every bit of the attack
        /// type; an immune hit is still reported, with no damage. The skill's effects that are
        /// not meant for the attacker's side are applied after the damage.
        /// </summary>
        public virtual bool OnHit(IHero attacker, byte attackIndex, HeroSkillStats stats)
        {
            if (OnHitEvent != null)
                OnHitEvent(this, attacker, attackIndex, stats);

            if (CurrentImmunity != BattleAttackType.None && (CurrentImmunity & stats.Type) == stats.Type)
            {
                Match.RaiseHeroHitEvent(UniqueId, 0, attacker, attackIndex, true);

                return false;
            }

            Health = Utilities.Clamp((int)(Health + stats.Damage * attacker.DamageMultiplier), 0, Stats.Health);

            Match.RaiseHeroHitEvent(UniqueId, (int)(stats.Damage * attacker.DamageMultiplier), attacker, attackIndex, false);

            for (ushort i = 0; i < stats.Effects.Count; i++)
            {
                var effect = stats.Effects[i];

                if ((_appliedSkillEffectTypes & effect.Type) == effect.Type || effect.ApplyToOwner)
                    continue;

                ApplySkillEffect(attacker, attackIndex, i, effect);
            }

            IsDirty = true;

            return true;
        }

        /// <summary>
        /// At most one effect of each type runs at a time, and none of a type the hero is immune
        /// to. Returns null when nothing was applied.
        /// </summary>
        public virtual ISkillEffect ApplySkillEffect(IHero attacker, byte attackIndex, ushort effectIndex, SkillEffectStats effectStats)
        {
            if ((_appliedSkillEffectTypes & effectStats.Type) != 0)
                return null;

            if ((CurrentEffectInvisibility & effectStats.Type) == effectStats.Type)
                return null;

            // Marked before the effect is made, so an effect applying itself again is turned away.
            _appliedSkillEffectTypes |= effectStats.Type;

            var type = Type.GetType(SkillEffectNamespace + effectStats.ClassName);
            var skillEffect = (ISkillEffect)Activator.CreateInstance(type);

            skillEffect.Setup(attacker, effectStats, attackIndex, effectIndex);
            skillEffect.Apply(this);

            _activeEffects.Add(skillEffect);

            return skillEffect;
        }

        /// <summary>
        /// Removes the effects of every other team; a negative index removes them all. The state
        /// is chosen again afterwards, since a stun may have ended.
        /// </summary>
        public virtual void RemoveSkillEffects(int keepEffectsFromTeamIndex)
        {
            var removed = false;

            for (var i = 0; i < _activeEffects.Count; i++)
            {
                var effect = _activeEffects[i];

                if (keepEffectsFromTeamIndex < 0 || effect.TeamIndex != keepEffectsFromTeamIndex)
                {
                    var type = effect.Stats.Type;
                    _appliedSkillEffectTypes &= ~type;
                    effect.Remove();

                    Match.RaiseEffectRemovedEvent(this, type);

                    _activeEffects.RemoveAt(i);
                    i--;

                    removed = true;
                }
            }

            if (removed)
            {
                GotoNextState();
            }
        }

        /// <summary>
        /// Removes the effects of exactly this type.
        /// </summary>
        public virtual void RemoveSkillEffects(BattleSkillEffectType type)
        {
            var removed = false;

            for (var i = 0; i < _activeEffects.Count; i++)
            {
                var effect = _activeEffects[i];

                if (effect.Stats.Type == type)
                {
                    _appliedSkillEffectTypes &= ~type;
                    effect.Remove();

                    Match.RaiseEffectRemovedEvent(this, type);

                    _activeEffects.RemoveAt(i);
                    i--;

                    removed = true;
                }
            }

            if (removed)
            {
                GotoNextState();
            }
        }

        #endregion

        #region Position

        /// <summary>
        /// Places the hero at a fraction of its path, kept within 0 and 1, facing along the path.
        /// </summary>
        public virtual void SetPosition(float lanePos)
        {
            IsDirty = true;
            LanePosition = Utilities.Clamp(lanePos, 0.0f, 1.0f);
            WorldPosition = CurrentPath.GetPositionByPercentage(LanePosition);

            // At the end of the lane no point lies ahead, so the facing comes from behind.
            if (LanePosition == 1.0f)
            {
                Direction = (WorldPosition - CurrentPath.GetPositionByPercentage(LanePosition - 0.1f)).Unit();
            }
            else
            {
                Direction = (CurrentPath.GetPositionByPercentage(LanePosition + 0.1f) - WorldPosition).Unit();
            }
        }

        /// <summary>
        /// The path is looked up again when the lane changes, when the hero now belongs to
        /// another player than its path (after a possession), or when force is set. Speed follows
        /// the new path's length, as a fraction of the lane per second.
        /// </summary>
        public virtual void SetPosition(float lanePos, int laneIndex, bool force = false)
        {
            if (laneIndex != LaneIndex || force || CurrentPath == null || CurrentPath.PlayerIndex != PlayerIndex)
            {
                LaneIndex = laneIndex;

                foreach (var path in Match.Map.Paths)
                {
                    if (path.PlayerIndex == PlayerIndex && path.LaneIndex == LaneIndex)
                    {
                        CurrentPath = path;
                        Speed = Stats.Speed / path.Length;
                        break;
                    }
                }
            }

            SetPosition(lanePos);
        }

        #endregion
    }
}
