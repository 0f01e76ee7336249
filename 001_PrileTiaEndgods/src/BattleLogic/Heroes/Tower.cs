/*
 * A lane tower that is driven by a state machine and can be captured. Init resolves the tower's
 * spawn, move, attack, idle and death states by class name through reflection and places the tower
 * on the path that matches its player and lane. Each Simulate tick runs the active state and the
 * active skill effects, then moves to Dead when health runs out. Hits change Health by the signed
 * damage value. When Health reaches zero, ChangePlayer hands the tower to the attacker's player
 * and team and refills its health. On death, the tower returns to the player and team it started
 * with.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using PrileTia.Endgods.BattleLogic.SkillEffects;
using PrileTia.Endgods.BattleLogic.States;

using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Domain.Battle;
using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.Domain.HeroInfo;

using PrileTia.Endgods.Log;
using PrileTia.Endgods.Util;


namespace PrileTia.Endgods.BattleLogic.Heroes
{
    public class Tower : IHero
    {
        /// <summary>
        /// Prefix joined to the class names in HeroStats to build the full type name for
        /// Type.GetType. The same applies to SkillEffectNamespace for effect classes.
        /// </summary>
        public const string StateNamespace = "PrileTia.Endgods.BattleLogic.States.";
        public const string SkillEffectNamespace = "PrileTia.Endgods.BattleLogic.SkillEffects.";

        private readonly ILogger Logger = LoggerManager.GetCurrentLogger();

        private IState _spawnState;
        private IState _deathState;
        private IState _idleState;
        private IState _moveState;
        private IState _attackState;
        private IState _stunState;

        /// <summary>
        /// Bitmask of the types of the effects in _activeEffects. ApplySkillEffect refuses any
        /// effect whose bits overlap it, so each type bit belongs to at most one active effect.
        /// </summary>
        private BattleSkillEffectType _appliedSkillEffectTypes;
        private readonly List<ISkillEffect> _activeEffects = new List<ISkillEffect>();
        /// <summary>
        /// Seconds since Init, added up in Simulate and compared against Stats.LifeTime.
        /// </summary>
        private float _currentLifetime;

        /// <summary>
        /// Owner and team captured in Init. The Dead case of ChangeState restores them, so a
        /// captured tower dies as its first owner's tower.
        /// </summary>
        private int _originalPlayerIndex;
        private int _originalTeamIndex;

        public Tower(HeroStats stats)
        {
            Stats = stats;
        }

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

        public virtual void Simulate(float deltaTime)
        {
            // A tower without a spawn state is left in None by Init, so its first tick picks a
            // real state here.
            if (CurrentState == HeroStatus.None)
                GotoNextState();

            _currentLifetime += deltaTime;

            // A LifeTime of 0 means the tower never expires. With LifeTime 10 and ticks of 0.5,
            // the twentieth tick brings the total to 10 and flags removal before the state runs.
            if (Stats.LifeTime != 0 && _currentLifetime >= Stats.LifeTime)
                WantsRemove = true;

            if (WantsRemove)
                return;

            if (ActiveState != null)
            {
                ActiveState.Simulate(deltaTime);
            }
            else
            {
                Logger.ErrorFormat("ActiveState is NULL - Current state: {0}, Hero ID: {1}", CurrentState, Stats.HeroId);
                GotoNextState();
            }

            // All effects tick before any is removed, so an effect that ends this tick still gets
            // its final Simulate call.
            for (var i = 0; i < _activeEffects.Count; i++)
            {
                _activeEffects[i].Simulate(deltaTime);
            }

            for (var i = 0; i < _activeEffects.Count; i++)
            {
                if (_activeEffects[i].WantsRemove)
                {
                    var type = _activeEffects[i].Stats.Type;
                    // The bit is cleared before Remove and the event, so listeners see the type as
                    // no longer applied.
                    _appliedSkillEffectTypes &= ~type;
                    _activeEffects[i].Remove();
                    Match.RaiseEffectRemovedEvent(this, type);
                }
            }

            // Removal is done once after the loop, so indices stay valid while the flagged effects
            // are processed above.
            _activeEffects.RemoveAll(efffect => efffect.WantsRemove);

            // This is checked last, so a state or effect that brought Health to zero this tick
            // leads to Dead in the same tick.
            if (Health <= 0 && CurrentState != HeroStatus.Dead)
            {
                ChangeState(HeroStatus.Dead);
            }
        }

        public void RaisePlayerIndexChanged()
        {
            IsDirty = true;

            if (OnPlayerIndexChanged != null)
                OnPlayerIndexChanged();
        }

        public void Init(
            ushort uniqueId,
            int teamIndex,
            int playerIndex,
            int laneIndex,
            Match match,
            IHero owner = null
        )
        {
            UniqueId = uniqueId;
            TeamIndex = teamIndex;
            PlayerIndex = playerIndex;
            Match = match;

            _originalPlayerIndex = playerIndex;
            _originalTeamIndex = teamIndex;

            // Setting -1 first ensures laneIndex differs from the current lane, so
            // SetPosition(lanePos, laneIndex) looks up CurrentPath. The exception is a laneIndex
            // of -1.
            LaneIndex = -1;

            if (owner == null)
            {
                SetPosition(0, laneIndex);
            }
            else
            {
                // Spawned units start at their owner's lane position plus the configured offset.
                // SetPosition clamps the result to 0..1.
                SetPosition(owner.LanePosition + Stats.SpawnOffsetFromOwner, laneIndex);
            }

            IsDirty = true;

            Health = Stats.Health;

            // The loop does not break, so if several paths match, the last one wins.
            foreach (var path in match.Map.Paths)
            {
                if (path.PlayerIndex == playerIndex && path.LaneIndex == laneIndex)
                {
                    CurrentPath = path;

                    // Converts world speed into path fraction per second. A speed of 2 on a path
                    // of length 20 gives 0.1, so the full lane takes 10 seconds.
                    Speed = Stats.Speed / path.Length;
                }
            }

            CurrentInvisibility = Stats.Invisibility;
            CurrentImmunity = Stats.Immunity;
            CurrentEffectInvisibility = Stats.EffectImmunity;

            // The CanAttack setter ignores its value, so this assignment has no effect. CanAttack
            // follows PlayerIndex alone.
            CanAttack = true;

            DamageMultiplier = 1.0f;
            SpeedMultiplier = 1.0f;
            AttackSpeedMuliplier = 1.0f;

            var spawnType = string.IsNullOrEmpty(Stats.SpawnClass) ? null : Type.GetType(StateNamespace + Stats.SpawnClass);
            _spawnState = spawnType != null ? (IState)Activator.CreateInstance(spawnType) : null;

            var moveType = string.IsNullOrEmpty(Stats.MoveClass) ? null : Type.GetType(StateNamespace + Stats.MoveClass);
            _moveState = moveType != null ? (IState)Activator.CreateInstance(moveType) : null;

            var attackType = string.IsNullOrEmpty(Stats.AttackClass) ? null : Type.GetType(StateNamespace + Stats.AttackClass);
            _attackState = attackType != null ? (IState)Activator.CreateInstance(attackType) : null;

            var idleType = string.IsNullOrEmpty(Stats.IdleClass) ? null : Type.GetType(StateNamespace + Stats.IdleClass);
            _idleState = idleType != null ? (IState)Activator.CreateInstance(idleType) : null;

            var deathType = string.IsNullOrEmpty(Stats.DeathClass) ? null : Type.GetType(StateNamespace + Stats.DeathClass);
            // Only the death state has a fallback. Any other class name that is empty or fails to
            // resolve leaves that state null, and GotoNextState skips it.
            _deathState = deathType != null ? (IState)Activator.CreateInstance(deathType) : new Death();

            // Stun is always built directly, because ChangeState(Stun) assigns it with no null
            // check.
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
                // The spawn state is entered here directly, without ChangeState, so no
                // state-change event is raised for the initial spawn.
                _spawnState.Enter();

                CurrentState = HeroStatus.Spawn;
                ActiveState = _spawnState;
            }
            else
            {
                CurrentState = HeroStatus.None;
            }
        }

        public void Destroy()
        {
            // Only effects already flagged WantsRemove get Remove called and their bits cleared.
            // The list itself is left unchanged.
            for (var i = 0; i < _activeEffects.Count; i++)
            {
                if (_activeEffects[i].WantsRemove)
                {
                    _activeEffects[i].Remove();
                    _appliedSkillEffectTypes &= ~_activeEffects[i].Stats.Type;
                }
            }
        }

        public void GotoNextState()
        {
            // States are chosen by priority: attack if Scan finds something, move while not at the
            // lane end, idle while alive, then death, and removal as the last resort. The attack
            // state must derive from Attack, or the cast yields null.
            if (CanAttack && _attackState != null && (_attackState as Attack).Scan())
            {
                ChangeState(HeroStatus.Attacking);
            }
            else if (_moveState != null && LanePosition < 1)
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

        public void ChangeState(HeroStatus nextState)
        {
            // The old state exits before anything changes. This includes the default branch, which
            // then hands off to GotoNextState.
            if (ActiveState != null)
                ActiveState.Exit();

            // By default, observers are notified only when the status actually changes. Attacking
            // and Dead force the notification so that repeated attacks and deaths are still
            // reported.
            var forceRaiseState = CurrentState != nextState;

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
                    if (_attackState != null)
                    {
                        ActiveState = _attackState;

                        // The skill index travels with the state-change event, so clients know
                        // which attack started.
                        skillIndex = ((Attack)_attackState).SkillIndex;
                        forceRaiseState = true;
                    }
                    break;
                case HeroStatus.Dead:

                    // A captured tower goes back to its original owner on death. It then needs
                    // that owner's path for the same lane, and its lane fraction is recomputed
                    // from its unchanged world position.
                    if (PlayerIndex != _originalPlayerIndex || TeamIndex != _originalTeamIndex)
                    {
                        PlayerIndex = _originalPlayerIndex;
                        TeamIndex = _originalTeamIndex;

                        var path = Match.Map.Paths.FirstOrDefault(p => p.PlayerIndex == PlayerIndex && p.LaneIndex == LaneIndex);
                        if (path != null)
                        {
                            CurrentPath = path;
                            SetPosition(path.GetPercentageWithPosition(WorldPosition));
                        }
                    }

                    forceRaiseState = true;

                    if (_deathState != null)
                        ActiveState = _deathState;
                    else
                        WantsRemove = true;
                    break;
                case HeroStatus.Stun:
                    // Unlike the other cases, this needs no null check because Init always creates
                    // the stun state.
                    ActiveState = _stunState;
                    break;
                default:
                    // HeroStatus.None and any other unlisted status are resolved by GotoNextState.
                    // The early return skips the event and Enter, since the nested ChangeState
                    // does both.
                    GotoNextState();
                    return;
            }

            if (forceRaiseState)
            {
                if (OnStateChange != null)
                    OnStateChange(nextState);

                Match.RaiseHeroStateChangeEvent(UniqueId, nextState, skillIndex, LanePosition, Direction);
            }

            // If the matching state was null, ActiveState still holds the state exited above, and
            // that state is entered again.
            if (ActiveState != null)
                ActiveState.Enter();
        }

        public void RemoveSkillEffects(int keepEffectsFromTeamIndex)
        {
            var raiseStateChange = false;

            for (var i = 0; i < _activeEffects.Count; i++)
            {
                var effect = _activeEffects[i];

                // A negative keepEffectsFromTeamIndex removes every effect. Otherwise only effects
                // whose TeamIndex differs from it are removed.
                if (keepEffectsFromTeamIndex < 0 || effect.TeamIndex != keepEffectsFromTeamIndex)
                {
                    var type = _activeEffects[i].Stats.Type;
                    _appliedSkillEffectTypes &= ~type;
                    effect.Remove();
                    Match.RaiseEffectRemovedEvent(this, type);
                    _activeEffects.RemoveAt(i);

                    // Stepping back after RemoveAt keeps the loop on the element that shifted into
                    // slot i.
                    i--;
                    raiseStateChange = true;
                }
            }

            // A new state is chosen only if something was removed, because the removed effects may
            // have been holding the current one.
            if (raiseStateChange)
            {
                GotoNextState();
            }
        }

        public void RemoveSkillEffects(BattleSkillEffectType type)
        {
            var raiseStateChange = false;

            for (var i = 0; i < _activeEffects.Count; i++)
            {
                // This needs the effect type to be exactly equal, not just share a bit, so an
                // effect with combined flags is kept when only one of its flags is passed.
                if (_activeEffects[i].Stats.Type == type)
                {
                    var effect = _activeEffects[i];
                    var effectType = _activeEffects[i].Stats.Type;
                    _appliedSkillEffectTypes &= ~effectType;
                    effect.Remove();
                    Match.RaiseEffectRemovedEvent(this, effectType);
                    _activeEffects.RemoveAt(i);

                    i--;
                    raiseStateChange = true;
                }
            }

            if (raiseStateChange)
            {
                GotoNextState();
            }
        }

        public void OnHit(IHero attacker, int damage)
        {
            // Damage is added, so negative values wound and positive values heal, clamped to
            // 0..Stats.Health. With Health 100, damage -30 and a multiplier of 1.5, Health becomes
            // 55.
            Health = Utilities.Clamp((int)(Health + damage * attacker.DamageMultiplier), 0, Stats.Health);

            Match.RaiseHeroHitEvent(UniqueId, damage, null, 0, false);

            if (Health == 0)
            {
                ChangePlayer(attacker);
            }

            IsDirty = true;
        }

        public bool OnHit(IHero attacker, byte attackIndex, HeroSkillStats stats)
        {
            // Listeners are notified before the immunity check, so they see hits that are then
            // ignored.
            if (OnHitEvent != null)
                OnHitEvent(this, attacker, attackIndex, stats);

            // Immunity applies only when it covers every bit of the attack's type. Partial overlap
            // still lets the hit through.
            if (CurrentImmunity != BattleAttackType.None && (CurrentImmunity & stats.Type) == stats.Type)
                return false;


            Health = Utilities.Clamp((int)(Health + stats.Damage * attacker.DamageMultiplier), 0, Stats.Health);

            Match.RaiseHeroHitEvent(UniqueId, (int)(stats.Damage * attacker.DamageMultiplier), attacker, attackIndex, false);

            for (ushort i = 0; i < stats.Effects.Count; i++)
            {
                SkillEffectStats info = stats.Effects[i];

                // Effects whose bits are all already applied, and effects meant for the attacker
                // itself, are skipped. ApplySkillEffect rejects any partial overlap as well.
                if ((_appliedSkillEffectTypes & info.Type) == info.Type || info.ApplyToOwner)
                    continue;

                ApplySkillEffect(attacker, attackIndex, i, info);
            }

            if (Health == 0)
            {
                ChangePlayer(attacker);
            }

            IsDirty = true;

            return true;
        }

        public ISkillEffect ApplySkillEffect(IHero attacker, byte attackIndex, ushort effectIndex, SkillEffectStats effectStats)
        {
            // Returns null when the effect cannot be applied: any overlap with effects already
            // active, or full coverage by CurrentEffectInvisibility.
            if ((_appliedSkillEffectTypes & effectStats.Type) != 0)
                return null;


            if ((CurrentEffectInvisibility & effectStats.Type) == effectStats.Type)
                return null;


            // The type is marked before the effect is built, so the mask already includes it while
            // Apply runs.
            _appliedSkillEffectTypes |= effectStats.Type;

            // The effect class is resolved by name under SkillEffectNamespace.
            var type = Type.GetType(SkillEffectNamespace + effectStats.ClassName);
            var skillEffect = (ISkillEffect)Activator.CreateInstance(type);
            skillEffect.Setup(attacker, effectStats, attackIndex, effectIndex);
            skillEffect.Apply(this);

            _activeEffects.Add(skillEffect);

            return skillEffect;
        }

        public void SetPosition(float lanePos)
        {
            // PlayerIndex -1 means the tower has no owner and no path to follow, so its position
            // stays unchanged.
            if (PlayerIndex == -1)
                return;

            IsDirty = true;

            LanePosition = Utilities.Clamp(lanePos, 0.0f, 1.0f);

            WorldPosition = CurrentPath.GetPositionByPercentage(LanePosition);

            // The direction is found by sampling a point 0.1 further along the path. At the very
            // end there is nothing ahead, so it samples 0.1 back and points from there to the end.
            if (LanePosition == 1)
            {
                Direction = (WorldPosition - CurrentPath.GetPositionByPercentage(LanePosition - 0.1f)).Unit();
            }
            else
            {
                Direction = (CurrentPath.GetPositionByPercentage(LanePosition + 0.1f) - WorldPosition).Unit();
            }
        }

        public void SetPosition(float lanePos, int laneIndex, bool force = false)
        {

            // Unless force is set, the path and Speed are looked up again only when the lane
            // changes. If no path matches, CurrentPath keeps its previous value.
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

                if (CurrentPath != null)
                    Speed = Stats.Speed / CurrentPath.Length;
            }

            SetPosition(lanePos);

        }

        /// <summary>
        /// This only forwards the coming hit and its eta to listeners. Health and effects are
        /// untouched until OnHit.
        /// </summary>
        public void PreHit(IHero attacker, byte attackIndex, HeroSkillStats stats, float eta)
        {
            if (OnPreHitEvent != null)
                OnPreHitEvent(this, attacker, attackIndex, stats, eta);
        }

        public bool CanAttack
        {
            get { return PlayerIndex != -1; }
            set { }
        }

        /// <summary>
        /// Captures the tower for the attacker's player and team and refills its health.
        /// </summary>
        private void ChangePlayer(IHero attacker)
        {
            // The event is raised before the fields change, so it can report both the old and the
            // new player index.
            Match.RaisePlayerIndexChangedEvent(this, PlayerIndex, attacker.PlayerIndex);

            Health = Stats.Health;

            PlayerIndex = attacker.PlayerIndex;
            TeamIndex = attacker.TeamIndex;

            // First throws if the new owner has no path for this lane. The lane fraction is
            // recomputed from the world position, so the tower stays where it stands.
            CurrentPath = Match.Map.Paths.First(p => p.PlayerIndex == PlayerIndex && p.LaneIndex == LaneIndex);
            SetPosition(CurrentPath.GetPercentageWithPosition(WorldPosition));

            GotoNextState();
        }
    }
}
