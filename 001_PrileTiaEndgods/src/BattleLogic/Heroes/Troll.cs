/*
 * Runs a lane hero as a state machine with a list of active skill effects. Init places the hero on
 * its player's lane path and resets its multipliers. It also builds the spawn, move, attack, idle,
 * death and stun states by reflection from class names in HeroStats. Each Simulate tick runs the
 * active state, updates and prunes effects, and switches to Dead once health reaches 0.
 * GotoNextState picks the next state by a fixed priority, and ChangeState swaps states and raises
 * match events. Hits change health, can be blocked by immunity bits, and can attach effects whose
 * types are tracked in a bitmask so the same type does not stack.
 */
using System;
using System.Collections.Generic;
using PrileTia.Endgods.BattleLogic.Heroes;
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
    public class Troll : IHero
    {
        private readonly ILogger Logger = LoggerManager.GetCurrentLogger();

        public const string StateNamespace = "PrileTia.Endgods.BattleLogic.States.";
        public const string SkillEffectNamespace = "PrileTia.Endgods.BattleLogic.SkillEffects.";

		private IState _spawnState;
        private IState _deathState;
        private IState _idleState;
        private IState _moveState;
        private IState _attackState;
        private IState _stunState;

        /// <summary>
        /// Bitmask of the effect types currently applied. ApplySkillEffect sets a type's bits, and
        /// every removal path clears them again.
        /// </summary>
        private BattleSkillEffectType _appliedSkillEffectTypes;

        /// <summary>
        /// Sum of every deltaTime passed to Simulate, compared against Stats.LifeTime.
        /// </summary>
        private float _currentLifetime = 0.0f;

        /// <summary>
        /// Effects attached to this hero. Each one has Remove() called before it leaves this list.
        /// </summary>
        private readonly List<ISkillEffect> _activeEffects = new List<ISkillEffect>();

        public Troll(HeroStats stats)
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

        /// <summary>
        /// The death check runs last, so health changes made earlier in the same tick switch the
        /// hero to Dead before the next tick.
        /// </summary>
        public virtual void Simulate(float deltaTime)
		{
			// A hero without a spawn state leaves Init in None, so its first tick chooses a state
			// here.
			if (CurrentState == HeroStatus.None)
				GotoNextState ();

            _currentLifetime += deltaTime;

            // A LifeTime of 0 means no limit. With LifeTime 10, the hero is flagged on the first
            // tick where the summed time reaches 10.
            if (Stats.LifeTime != 0.0f && _currentLifetime >= Stats.LifeTime)
                WantsRemove = true;

			// A hero flagged for removal skips both its state and its effects.
			if (WantsRemove)
				return;

			ActiveState.Simulate(deltaTime);

			for (int i=0; i<_activeEffects.Count; i++)
            {
                _activeEffects[i].Simulate(deltaTime);
            }

            // Removal is a separate pass after every effect has simulated. Type bits are cleared
            // and the removed event raised first, then RemoveAll drops the flagged effects without
            // shifting indexes inside these loops.
            for (var i = 0; i < _activeEffects.Count; i++)
            {
                if (_activeEffects[i].WantsRemove)
                {
                    var sEfType = _activeEffects[i].Stats.Type;
                    _appliedSkillEffectTypes &= ~sEfType;
                    _activeEffects[i].Remove();

                    Match.RaiseEffectRemovedEvent(this, sEfType);
                }
            }

            _activeEffects.RemoveAll(efffect => efffect.WantsRemove);

            // A hero that is already Dead does not re-enter death.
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

		/// <summary>
		/// Must run once before Simulate. With an owner, the hero spawns at the owner's lane
		/// position plus Stats.SpawnOffsetFromOwner, clamped to 0..1 by SetPosition; otherwise it
		/// spawns at the lane start.
		/// </summary>
		public void Init(ushort uniqueId, int teamIndex, int playerIndex, int laneIndex, Match match, IHero owner = null)
        {
            UniqueId = uniqueId;
            TeamIndex = teamIndex;
            PlayerIndex = playerIndex;
			Match = match;

	        // Makes the lane comparison in SetPosition differ for any laneIndex other than -1, so
	        // the path lookup there runs. Match and PlayerIndex are assigned above because that
	        // lookup reads them.
	        LaneIndex = -1;
	        
            if (owner == null)
            {
                SetPosition(0.0f, laneIndex);
            }
            else
            {
	            SetPosition(owner.LanePosition + Stats.SpawnOffsetFromOwner, laneIndex);
            }

            IsDirty = true;

            Health = Stats.Health;

	        // Every matching path overwrites CurrentPath, so the last match wins. Speed becomes
	        // Stats.Speed as a fraction of path length: 5 over a path of length 50 gives 0.1.
	        foreach (var path in match.Map.Paths)
	        {
		        if (path.PlayerIndex == playerIndex && path.LaneIndex == laneIndex)
		        {
		            CurrentPath = path;
					Speed = Stats.Speed / path.Length;
		        }

	        }

            CurrentInvisibility = Stats.Invisibility;
            CurrentImmunity = Stats.Immunity;
            CurrentEffectInvisibility = Stats.EffectImmunity;
            CanAttack = true;
            DamageMultiplier = 1.0f;
            SpeedMultiplier = 1.0f;
            AttackSpeedMuliplier = 1.0f;

            // Each state is built by reflection from a class name in the States namespace. An
            // empty name, or one Type.GetType cannot resolve, leaves that state null, and
            // GotoNextState skips null states.
            Type spawnType = String.IsNullOrEmpty(Stats.SpawnClass) ? null : Type.GetType(StateNamespace + Stats.SpawnClass);
            _spawnState = spawnType == null ? null : (IState) Activator.CreateInstance(spawnType);

            Type moveType = String.IsNullOrEmpty(Stats.MoveClass) ? null : Type.GetType(StateNamespace + Stats.MoveClass);
            _moveState = moveType == null ? null : (IState) Activator.CreateInstance(moveType);

            Type attackType = String.IsNullOrEmpty(Stats.AttackClass) ? null : Type.GetType(StateNamespace + Stats.AttackClass);
            _attackState = attackType == null ? null : (IState) Activator.CreateInstance(attackType);

            Type idleType = String.IsNullOrEmpty(Stats.IdleClass) ? null : Type.GetType(StateNamespace + Stats.IdleClass);
            _idleState = idleType == null ? null : (IState) Activator.CreateInstance(idleType);

            Type deathType = String.IsNullOrEmpty(Stats.DeathClass) ? null : Type.GetType(StateNamespace + Stats.DeathClass);
            // The Death class is used whenever no death class is named or resolved.
            _deathState = deathType == null ? new Death() : (IState) Activator.CreateInstance(deathType);

            // Stun is not configurable and is always created and set up.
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

            // The spawn state is entered at once, so it is active from the first tick.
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
        /// Clears type bits and calls Remove only for effects already flagged WantsRemove. The list
        /// and the effect-removed events are left as they are.
        /// </summary>
        public void Destroy()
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

        /// <summary>
        /// Fixed priority: attack when CanAttack is set and the attack state's Scan returns true,
        /// move while LanePosition is below 1, idle while alive, then death. If none of these
        /// states exists, the hero is flagged for removal. The attack state must be an Attack for
        /// the cast to work.
        /// </summary>
        public void GotoNextState()
        {
	        if (CanAttack && _attackState != null && ((Attack) _attackState).Scan())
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

        public void ChangeState(HeroStatus nextState)
        {
            // First let the current state know it ended
            if (ActiveState != null)
                ActiveState.Exit();

	        // Events fire only on an actual change, except Attacking and Dead, which always
	        // announce, so each new attack is reported.
	        bool raiseEvent = CurrentState != nextState;
			byte skillIndex = 0;
            CurrentState = nextState;
            IsDirty = true;
            
            // Change to the next state
            switch (nextState)
            {
                // For Spawn, Idle and Move, a missing state leaves ActiveState as the one just
                // exited, and it is entered again below.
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
					// The attack's SkillIndex is sent along with the state-change event.
					skillIndex = ((Attack) _attackState).SkillIndex;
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
                    // Any other status, such as None, hands off to GotoNextState, which makes its
                    // own ChangeState call, so this call returns without entering a state.
                    GotoNextState();
                    return;
            }

            // The local handler runs before the match-wide event, which carries the lane position
            // and direction at the moment of change.
            if (raiseEvent)
            {
                if (OnStateChange != null)
                    OnStateChange(nextState);

                Match.RaiseHeroStateChangeEvent(UniqueId, nextState, skillIndex, this.LanePosition, this.Direction);
            }

            ActiveState.Enter();
        }

        /// <summary>
        /// Health becomes Health plus damage scaled by the attacker's multiplier, clamped to
        /// 0..Stats.Health. For example, Health 100, damage -30 and multiplier 1.5 give 55. No
        /// immunity check is made here.
        /// </summary>
        public void OnHit(IHero attacker, int damage)
        {
            Health = Utilities.Clamp( (int)( Health + damage * attacker.DamageMultiplier), 0, Stats.Health);

            Match.RaiseHeroHitEvent(UniqueId, damage, null, 0, false);
            IsDirty = true;
        }

        /// <summary>
        /// Returns false when the hit is blocked. OnHitEvent fires before the immunity check, so
        /// listeners also see blocked hits.
        /// </summary>
        public bool OnHit(IHero attacker, byte attackIndex, HeroSkillStats stats)
        {
            if (OnHitEvent != null)
                OnHitEvent(this, attacker, attackIndex, stats);

            // A hit is blocked only when every bit of the attack type is in CurrentImmunity. It is
            // still reported, with zero damage and the blocked flag set.
            if(CurrentImmunity != BattleAttackType.None && (CurrentImmunity & stats.Type) == stats.Type)
            {
                Match.RaiseHeroHitEvent(UniqueId, 0, attacker, attackIndex, true);
                
                return false;
            }

            Health = Utilities.Clamp( (int)(Health + stats.Damage * attacker.DamageMultiplier), 0, Stats.Health);

            // The reported damage is the scaled value, not the clamped change in health.
            Match.RaiseHeroHitEvent(UniqueId, (int)(stats.Damage * attacker.DamageMultiplier), attacker, attackIndex, false);

            // Check for additional skill effects
            for (ushort i = 0; i < stats.Effects.Count; i++)
            {
                var effect = stats.Effects[i];

                // Skip if we already applied this type
                if ((_appliedSkillEffectTypes & effect.Type) == effect.Type)
                    continue;

                if (effect.ApplyToOwner)
                    continue;

                // The loop index is passed as the effect index. ApplySkillEffect refuses any bit
                // overlap, which is stricter than the check above.
                ApplySkillEffect(attacker, attackIndex, i, effect);
            }

            IsDirty = true;

            return true;
        }

	    /// <summary>
	    /// Returns the new effect, or null when any bit of its type is already applied or every bit
	    /// is covered by CurrentEffectInvisibility.
	    /// </summary>
	    public ISkillEffect ApplySkillEffect(IHero attacker, byte attackIndex, ushort effectIndex, SkillEffectStats effectStats)
	    {
		    // Skip if we already applied this type
		    if ((_appliedSkillEffectTypes & effectStats.Type) != 0)
			    return null;

			// Check if we are immune to this type of buff/debuff
		    if ((CurrentEffectInvisibility & effectStats.Type) == effectStats.Type)
			    return null;

			// The bit is set before the effect is built, so it is already claimed while the effect
			// runs Setup and Apply.
			_appliedSkillEffectTypes |= effectStats.Type;

			// Knockback or Pull on an attacking hero re-chooses its state before the effect is
			// applied.
			if (effectStats.Type == BattleSkillEffectType.Knockback || effectStats.Type == BattleSkillEffectType.Pull)
			{
				if (CurrentState == HeroStatus.Attacking)
				{
					GotoNextState();
				}
			}

			// The class is resolved by name from the SkillEffects namespace and created with its
			// parameterless constructor.
			var skillEffectType = Type.GetType(SkillEffectNamespace + effectStats.ClassName);
            var skillEffect = (ISkillEffect) Activator.CreateInstance(skillEffectType);

            skillEffect.Setup(attacker, effectStats, attackIndex, effectIndex);
            skillEffect.Apply(this);

            _activeEffects.Add(skillEffect);

            return skillEffect;
        }

        /// <summary>
        /// A negative keepEffectsFromTeamIndex removes every effect; otherwise effects whose
        /// TeamIndex equals it are kept. If anything was removed, the state is chosen again once at
        /// the end.
        /// </summary>
        public void RemoveSkillEffects(int keepEffectsFromTeamIndex)
        {
            bool needsStateChange = false;

            for (int i = 0; i < _activeEffects.Count; i++)
            {
                var effect = _activeEffects[i];
                
                if (keepEffectsFromTeamIndex < 0 || effect.TeamIndex != keepEffectsFromTeamIndex)
                {
                    var effType = _activeEffects[i].Stats.Type;
                    _appliedSkillEffectTypes &= ~effType;
                    effect.Remove();

                    Match.RaiseEffectRemovedEvent(this, effType);

                    // Stepping i back makes the next pass look at the element that slid into this
                    // slot.
                    _activeEffects.RemoveAt(i);
                    i--;

                    needsStateChange = true;
                }
            }

	        if (needsStateChange)
	        {
				GotoNextState();
	        }
        }

        /// <summary>
        /// Types must match exactly, so an effect whose type combines several bits is not removed
        /// by asking for just one of them.
        /// </summary>
        public void RemoveSkillEffects(BattleSkillEffectType type)
		{
			bool needsStateChange = false;

			for (int i = 0; i < _activeEffects.Count; i++)
			{
				if (_activeEffects [i].Stats.Type == type)
				{
					var effect = _activeEffects [i];
					var effType = _activeEffects[i].Stats.Type;
					_appliedSkillEffectTypes &= ~effType;                    
					effect.Remove();

					Match.RaiseEffectRemovedEvent(this, effType);

					_activeEffects.RemoveAt(i);
					i--;

					needsStateChange = true;
				}
			}

			if (needsStateChange)
			{
				GotoNextState();
			}
		}

        /// <summary>
        /// Faces along the path by sampling a point 0.1 ahead, or 0.1 behind at the very end. At
        /// 1.0, for example, the direction runs from the point at 0.9 toward 1.0. CurrentPath must
        /// already be set.
        /// </summary>
        public void SetPosition(float lanePos)
        {
            IsDirty = true;
            LanePosition = Utilities.Clamp(lanePos, 0.0f, 1.0f);
            WorldPosition = CurrentPath.GetPositionByPercentage(LanePosition);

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
		/// The path is looked up only when the lane changes or force is set. The first path
		/// matching PlayerIndex and the new lane is taken; if none matches, CurrentPath stays as it
		/// was.
		/// </summary>
		public void SetPosition(float lanePos, int laneIndex, bool force = false)
		{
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
			}

			SetPosition (lanePos);
		}

        /// <summary>
        /// Only forwards the coming hit and its eta to OnPreHitEvent; health is not changed.
        /// </summary>
        public void PreHit(IHero attacker, byte attackIndex, HeroSkillStats stats, float eta)
        {
            if (OnPreHitEvent != null)
                OnPreHitEvent(this, attacker, attackIndex, stats, eta);
        }
	}
}
