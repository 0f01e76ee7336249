/*
 * Runs one lane-bound battle unit. `Init` places the unit on its player's lane path, builds its
 * behaviour states by reflection from class names in `Stats`, and enters the spawn state if one is
 * configured. `Simulate`, called every tick, adds up lifetime, runs the active state and every
 * active skill effect, drops finished effects, and switches to death when `Health` reaches zero.
 * `GotoNextState` picks the next behaviour in a fixed priority, and `ChangeState` swaps the active
 * state and reports the change to `Match`. Hits change `Health` and may apply skill effects,
 * tracked both in `_activeEffects` and in a bit mask of applied effect types. `Init` must run
 * before any other call, since most methods use `Match`, `Stats` or `CurrentPath`.
 */
using System;
using System.Collections.Generic;
using PrileTia.Endgods.BattleLogic.SkillEffects;
using PrileTia.Endgods.BattleLogic.States;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Domain.Battle;
using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.Domain.HeroInfo;
using PrileTia.Endgods.Log;
using PrileTia.Endgods.Util;

namespace PrileTia.Endgods.BattleLogic.Heroes {
	public class Redboy2Wheel : IHero {
		/// <summary>
		/// Prefix joined to the state class names from `Stats` to form full type names for
		/// `Type.GetType`.
		/// </summary>
		public const string StateNamespace       = "PrileTia.Endgods.BattleLogic.States.";
		public const string SkillEffectNamespace = "PrileTia.Endgods.BattleLogic.SkillEffects.";

		private       IState _spawnState;
		private       IState _deathState;
		private       IState _idleState;
		private       IState _moveState;
		private       IState _attackState;
		private       IState _stunState;
		private readonly ILogger                        Logger             = LoggerManager.GetCurrentLogger();
		private readonly List<ISkillEffect>             _activeEffects     = new List<ISkillEffect>();
		/// <summary>
		/// Bit mask with one bit set per skill effect type currently on this unit; a bit is cleared
		/// when its effect is removed, which allows that type to be applied again.
		/// </summary>
		private          BattleSkillEffectType          _appliedSkillEffectTypes;
		/// <summary>
		/// Sum of every `deltaTime` passed to `Simulate`, compared against `Stats.LifeTime`.
		/// </summary>
		private          float                          _currentLifetime;
		/// <summary>
		/// Set once the unit has been in `Attacking`; `GotoNextState` chooses `Idle` only after
		/// this is true.
		/// </summary>
		private          bool                           _foundFirstTarget;
		public           HeroStats                      Stats             { get; private set; }
		public           int                            TeamIndex         { get; set; }
		public           int                            PlayerIndex       { get; set; }
		public           int                            LaneIndex         { get; set; }
		public           float                          Speed             { get; set; }
		public           int                            Health            { get; set; }
		public           bool                           WantsRemove       { get; set; }
		public           ushort                         UniqueId          { get; private set; }
		public           Match                          Match             { get; private set; }
		public           IState                         ActiveState       { get; private set; }
		public           HeroStatus                     CurrentState      { get; set; }
		public           Vector3D                       WorldPosition     { get; set; }
		public           Vector3D                       Direction         { get; set; }
		public           float                          LanePosition      { get; set; }
		public           PathInfo                       CurrentPath       { get; private set; }
		public           bool                           IsDirty           { get; set; }
		public           BattleAttackType               CurrentImmunity        { get; set; }
		public           BattleAttackType               CurrentInvisibility    { get; set; }
		public           BattleSkillEffectType          CurrentEffectInvisibility { get; set; }
		public           float                          DamageMultiplier       { get; set; }
		public           bool                           CanAttack              { get; set; }
		public           float                          SpeedMultiplier        { get; set; }
		public           float                          AttackSpeedMuliplier   { get; set; }
		public           Action<IHero, IHero, int, HeroSkillStats> OnHitEvent    { get; set; }
		public           Action<IHero, IHero, int, HeroSkillStats, float> OnPreHitEvent    { get; set; }
		public           Action<HeroStatus>             OnStateChange          { get; set; }
		public           Action                         OnPlayerIndexChanged   { get; set; }
		public BattleSkillEffectType AppliedSkillEffectTypes => _appliedSkillEffectTypes;

		public Redboy2Wheel(HeroStats stats) {
			Stats = stats;
		}

		public virtual void Simulate(float deltaTime) {
			// Without a spawn state, `Init` leaves the status at `None`, so the first tick picks a
			// real state here.
			if (CurrentState == HeroStatus.None) {
				GotoNextState();
			}

			_currentLifetime += deltaTime;

			// A `LifeTime` of 0 means no limit; with `LifeTime` 5 the unit asks to be removed on
			// the first tick where the summed time reaches 5.
			if (Stats.LifeTime != 0 && _currentLifetime >= Stats.LifeTime) {
				WantsRemove = true;
			}

			if (WantsRemove) {
				return;
			}

			// `ActiveState` is set by `Init` or `GotoNextState` before this point; the early
			// return above covers the case where no state could be chosen.
			ActiveState.Simulate(deltaTime);

			for (var i = 0; i < _activeEffects.Count; i++) {
				_activeEffects[i].Simulate(deltaTime);
			}

			// Removal runs as a second pass after every effect has simulated, and the list is only
			// shrunk by `RemoveAll` afterwards, so indices never shift while these loops run.
			for (var i = 0; i < _activeEffects.Count; i++) {
				if (_activeEffects[i].WantsRemove) {
					var appliedEffect = _activeEffects[i].Stats.Type;
					_appliedSkillEffectTypes &= ~appliedEffect;
					_activeEffects[i].Remove();
					Match.RaiseEffectRemovedEvent(this, appliedEffect);
				}
			}

			_activeEffects.RemoveAll(efffect => efffect.WantsRemove);

			// Dropping the move state once the unit attacks means `GotoNextState` can never choose
			// `Move` again; after its targets are gone, the unit idles or dies.
			if (CurrentState == HeroStatus.Attacking) {
				_moveState = null;
				_foundFirstTarget = true;
			}

			// Checked last, so damage dealt by effects during this tick still leads to death in
			// the same tick.
			if (Health <= 0 && CurrentState != HeroStatus.Dead) {
				ChangeState(HeroStatus.Dead);
			}
		}

		public void RaisePlayerIndexChanged() {
			IsDirty = true;
			OnPlayerIndexChanged?.Invoke();
		}

		public void Init(ushort uniqueId, int teamIndex, int playerIndex, int laneIndex, Match match, IHero owner = null) {
			UniqueId    = uniqueId;
			TeamIndex   = teamIndex;
			PlayerIndex = playerIndex;
			Match       = match;
			// -1 never equals a real lane, so the `SetPosition` call below always looks up the
			// path and computes `Speed`.
			LaneIndex   = -1;
			if (owner == null) {
				SetPosition(0.0f, laneIndex, false);
			}
			else {
				// A unit spawned by an owner starts ahead of it; an owner at 0.4 with an offset of
				// 0.1 spawns the unit at 0.5, clamped to 0..1 by `SetPosition`.
				SetPosition(owner.LanePosition + Stats.SpawnOffsetFromOwner, laneIndex, false);
			}

			IsDirty   = true;
			Health    = Stats.Health;

			foreach (var path in match.Map.Paths) {
				if (path.PlayerIndex == playerIndex && path.LaneIndex == laneIndex) {
					CurrentPath = path;
					// `Speed` is a fraction of the lane per unit of time; with `Stats.Speed` 2 and
					// a path length of 20 it is 0.1, so the lane takes 10 to cross. With no break,
					// the last matching path wins.
					Speed       = Stats.Speed / path.Length;
				}
			}

			CurrentInvisibility       = Stats.Invisibility;
			CurrentImmunity           = Stats.Immunity;
			CurrentEffectInvisibility = Stats.EffectImmunity;
			CanAttack                 = true;
			DamageMultiplier          = 1.0f;
			SpeedMultiplier           = 1.0f;
			AttackSpeedMuliplier      = 1.0f;

			// An empty name, or a name that resolves to no type, leaves that state null, and the
			// transition logic then skips it.
			var spawnClass = string.IsNullOrEmpty(Stats.SpawnClass) ? null : Type.GetType(StateNamespace + Stats.SpawnClass);
			_spawnState = spawnClass != null ? (IState)Activator.CreateInstance(spawnClass) : null;

			var moveClass  = string.IsNullOrEmpty(Stats.MoveClass) ? null : Type.GetType(StateNamespace + Stats.MoveClass);
			_moveState = moveClass != null ? (IState)Activator.CreateInstance(moveClass) : null;

			var attackClass = string.IsNullOrEmpty(Stats.AttackClass) ? null : Type.GetType(StateNamespace + Stats.AttackClass);
			_attackState = attackClass != null ? (IState)Activator.CreateInstance(attackClass) : null;

			var idleClass = string.IsNullOrEmpty(Stats.IdleClass) ? null : Type.GetType(StateNamespace + Stats.IdleClass);
			_idleState = idleClass != null ? (IState)Activator.CreateInstance(idleClass) : null;

			var deathClass = string.IsNullOrEmpty(Stats.DeathClass) ? null : Type.GetType(StateNamespace + Stats.DeathClass);
			// The death state falls back to `Death`, so a unit always has one after `Init`.
			_deathState = deathClass != null ? (IState)Activator.CreateInstance(deathClass) : new Death();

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
			// The spawn state is entered directly rather than through `ChangeState`, so no state
			// change event is raised for it.
			if (_spawnState != null) {
				_spawnState.Setup(this);
				_spawnState.Enter();
				CurrentState = HeroStatus.Spawn;
				ActiveState  = _spawnState;
			}
			else {
				CurrentState = HeroStatus.None;
			}
		}

		public void Destroy() {
			for (var i = 0; i < _activeEffects.Count; i++) {
				if (_activeEffects[i].WantsRemove) {
					_appliedSkillEffectTypes &= ~_activeEffects[i].Stats.Type;
					_activeEffects[i].Remove();
				}
			}
		}

		public virtual void GotoNextState() {
			//First go to attack.
			if (CanAttack && _attackState != null && (_attackState as Attack).Scan()) {
				ChangeState(HeroStatus.Attacking);
			}

			//If no opponents found, keep moving.
			else if (_moveState != null && LanePosition < 1.0f) {
				ChangeState(HeroStatus.Move);
			}

			//Idle when everything has been attacked
			else if (_idleState != null && Health > 0 && _foundFirstTarget) {
				ChangeState(HeroStatus.Idle);
			}

			//When all this fails just goto die =_=
			else if (_deathState != null) {
				ChangeState(HeroStatus.Dead);
			}
			else
				WantsRemove = true;
		}

		public void ChangeState(HeroStatus nextState) {
			if (ActiveState != null)
				ActiveState.Exit();

			// Change events are raised only for a new status, except for `Attacking` and `Dead`,
			// which always announce; repeated attacks therefore report their skill index each
			// time.
			var isNotSameState = (CurrentState != nextState);
			var skillIndex     = (byte)0;

			CurrentState = nextState;
			IsDirty      = true;
			// If the matching state object is null, `ActiveState` keeps the previous state, which
			// is then entered again below under the new status.
			switch (nextState) {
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
					skillIndex  = (_attackState as Attack).SkillIndex;
					isNotSameState = true;
					break;

				case HeroStatus.Dead:
					isNotSameState = true;
					if (_deathState != null)
						ActiveState = _deathState;
					else
						WantsRemove = true;

					break;

				case HeroStatus.Stun:
					ActiveState = _stunState;
					break;

				default:
					// Statuses not listed here, such as `None`, defer to `GotoNextState`; the old
					// state has already exited, and no `Enter` happens in this call.
					GotoNextState();
					return;
			}

			if (isNotSameState) {
				OnStateChange?.Invoke(nextState);
				Match.RaiseHeroStateChangeEvent(UniqueId, nextState, skillIndex, LanePosition, Direction);
			}

			ActiveState.Enter();
		}

		public void OnHit(IHero attacker, int damage) {
			// The value is added, so a negative value lowers `Health`: 100 + (-30 × 1.5) gives 55.
			// The int cast truncates toward zero, and the result is clamped to 0..`Stats.Health`.
			// The event reports the unscaled value.
			Health = Utilities.Clamp((int)(Health + damage * attacker.DamageMultiplier), 0, Stats.Health);
			Match.RaiseHeroHitEvent(UniqueId, damage, null, 0, false);
			IsDirty = true;
		}

		public bool OnHit(IHero attacker, byte attackIndex, HeroSkillStats stats) {
			// Listeners are called before the immunity check, so they also see hits that are
			// blocked.
			OnHitEvent?.Invoke(this, attacker, attackIndex, stats);
			// Immunity applies only when it covers every bit of the attack type: immunity A|B
			// blocks type A but not type A|C.
			if (CurrentImmunity != BattleAttackType.None && (CurrentImmunity & stats.Type) == stats.Type) {
				Match.RaiseHeroHitEvent(UniqueId, 0, attacker, attackIndex, true);
				return false;
			}

			Health = Utilities.Clamp((int)(Health + stats.Damage * attacker.DamageMultiplier), 0, Stats.Health);

			Match.RaiseHeroHitEvent(UniqueId, (int)(stats.Damage * attacker.DamageMultiplier), attacker, attackIndex, false);

			for (ushort i = 0; i < stats.Effects.Count; ++i) {
				var effectStats = stats.Effects[i];
				// Skips effect types already on the unit and effects flagged `ApplyToOwner`;
				// `ApplySkillEffect` then rejects any partial overlap as well.
				if ((_appliedSkillEffectTypes & effectStats.Type) == effectStats.Type || effectStats.ApplyToOwner) {
					continue;
				}

				ApplySkillEffect(attacker, attackIndex, i, effectStats);
			}

			IsDirty = true;
			return true;
		}

		/// <summary>
		/// Returns null when any bit of the type is already applied, or when effect immunity covers
		/// all of its bits. Otherwise it sets the bit, creates the effect class by name, sets it up
		/// and applies it to this unit, and keeps it until it wants removal.
		/// </summary>
		public ISkillEffect ApplySkillEffect(IHero attacker, byte attackIndex, ushort effectIndex, SkillEffectStats effectStats) {
			// Only one of each skill effect type may be applied
			if ((_appliedSkillEffectTypes & effectStats.Type) != 0) {
				return null;
			}

			if ((CurrentEffectInvisibility & effectStats.Type) == effectStats.Type) {
				return null;
			}

			_appliedSkillEffectTypes |= effectStats.Type;
			var effectClass  = Type.GetType(SkillEffectNamespace + effectStats.ClassName);
			var skillEffect  = (ISkillEffect)Activator.CreateInstance(effectClass);
			skillEffect.Setup(attacker, effectStats, attackIndex, effectIndex);
			skillEffect.Apply(this);
			_activeEffects.Add(skillEffect);
			return skillEffect;
		}

		/// <summary>
		/// Removes skill effects of units except the units of specified team index.
		/// </summary>
		/// <param name="keepEffectsFromTeamIndex"></param>
		public void RemoveSkillEffects(int keepEffectsFromTeamIndex) {
			// A negative index removes every effect. `i--` after `RemoveAt` keeps the loop on the
			// element that moved into slot `i`. After any removal, the unit picks its state again,
			// which first exits the current state.
			var needGotoNextState = false;
			for (int i = 0; i < _activeEffects.Count; i++) {
				var effect = _activeEffects[i];
				if (keepEffectsFromTeamIndex < 0 || effect.TeamIndex != keepEffectsFromTeamIndex) {
					var appliedEffect = _activeEffects[i].Stats.Type;
					_appliedSkillEffectTypes &= ~appliedEffect;
					effect.Remove();
					Match.RaiseEffectRemovedEvent(this, appliedEffect);
					_activeEffects.RemoveAt(i);
					i--;
					needGotoNextState = true;
				}
			}

			if (needGotoNextState) {
				GotoNextState();
			}
		}

		/// <summary>
		/// Removes the skill effects.
		/// </summary>
		/// <param name="type">Type of Skill Effect to remove</param>
		public void RemoveSkillEffects(BattleSkillEffectType type) {
			var needGotoNextState = false;
			for (int i = 0; i < _activeEffects.Count; i++) {
				// Matches by exact equality, so an effect whose type combines several bits is
				// removed only by that same combined value.
				if (_activeEffects[i].Stats.Type == type) {
					var effect = _activeEffects[i];
					var appliedEffect = _activeEffects[i].Stats.Type;
					_appliedSkillEffectTypes &= ~appliedEffect;
					effect.Remove();
					Match.RaiseEffectRemovedEvent(this, appliedEffect);
					_activeEffects.RemoveAt(i);
					i--;
					needGotoNextState = true;
				}
			}

			if (needGotoNextState) {
				GotoNextState();
			}
		}

		public void SetPosition(float lanePos) {
			IsDirty = true;

			// The direction looks 0.1 further along the path; at the very end it looks from 0.9 up
			// to 1.0 instead.
			LanePosition = Utilities.Clamp(lanePos, 0.0f, 1.0f);

			WorldPosition = CurrentPath.GetPositionByPercentage(LanePosition);

			if (LanePosition == 1.0f) {
				Direction = (WorldPosition - CurrentPath.GetPositionByPercentage(LanePosition - 0.1f)).Unit();
			}
			else {
				Direction = (CurrentPath.GetPositionByPercentage(LanePosition + 0.1f) - WorldPosition).Unit();
			}
		}

		public void SetPosition(float lanePos, int laneIndex, bool force = false) {
			// The path is looked up only on a lane change or when forced, and the first matching
			// path is used. Without a match, `CurrentPath` keeps its earlier value.
			if (laneIndex != LaneIndex || force) {
				LaneIndex = laneIndex;
				foreach (var path in Match.Map.Paths) {
					if (path.PlayerIndex == PlayerIndex && path.LaneIndex == LaneIndex) {
						CurrentPath = path;
						break;
					}
				}

				Speed       = Stats.Speed / CurrentPath.Length;
			}

			SetPosition(lanePos);
		}

		public void PreHit(IHero attacker, byte attackIndex, HeroSkillStats stats, float eta) {
			// Only forwards a pending hit and its `eta` to listeners; `Health` and state are
			// unchanged until `OnHit`.
			OnPreHitEvent?.Invoke(this, attacker, attackIndex, stats, eta);
		}
	}
}
