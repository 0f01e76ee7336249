/*
 * Represents an artifact in the battle as an IHero whose health is the owning player's
 * CurrentHealth rather than a value of its own. Init sets its identity, copies immunity and
 * invisibility from its stats, and takes its world position from the map's artifact entry for its
 * lane and player. Movement, state and skill-effect members do nothing, so the artifact never
 * moves or changes state. Hits add their damage to the player's CurrentHealth and raise the
 * match's artifact hit event. Init must run before Health or either OnHit is used, because they go
 * through Match, which Destroy later sets to null.
 */
namespace PrileTia.Endgods.BattleLogic.Heroes {
    using BattleLogic.SkillEffects;
    using Domain;
    using Domain.Battle;
    using Domain.Enum;
    using Domain.HeroInfo;
    using System;
    using States;

    /// <summary>
    /// Implements IHero so artifacts can be targeted by the same hit calls as heroes, while most
    /// hero behaviour is left empty.
    /// </summary>
    public class Artifact : IHero {
        #region fields
        private HeroStats _statsInfo;
        private int _playerIndex;
        private int _laneIndex;
        private int _teamIndex;
        private float _speed;
        private ushort _uniqueId;
        private Match _match;
        private HeroStatus _currentState;
        private float _lanePosition;
        private BattleAttackType _immunity;
        private BattleAttackType _invisibility;
        private PathInfo _pathInfo;
        private BattleSkillEffectType _skillEffectTypes;
        private bool _isDirty;
        private Vector3D _worldPosition;
        private Vector3D _direction;
        private float _damageMultiplier;
        private bool _canAttack;
        private float _speedMultiplier;
        private float _attackSpeedMultiplier;
        private BattleSkillEffectType _effectInvisibility;
        #endregion fields

        #region Constructor
        public Artifact(HeroStats stats) {
            Stats = stats;
        }
        #endregion Constructor

        #region IHero Implementation
        public HeroStats Stats { get => _statsInfo; private set => _statsInfo = value; }
        public int TeamIndex { get => _teamIndex; set => _teamIndex = value; }
        public int PlayerIndex { get => _playerIndex; set => _playerIndex = value; }
        public int LaneIndex { get => _laneIndex; set => _laneIndex = value; }
        public float Speed { get => _speed; set => _speed = value; }
        /// <summary>
        /// Reads the owning player's health through Match and PlayerIndex, so it throws before Init
        /// and after Destroy; values assigned to the setter are discarded.
        /// </summary>
        public int Health {
            get => Match.Players[PlayerIndex].CurrentHealth;
            set {
            }
        }
        /// <summary>
        /// Always reports false and ignores assignments, so the artifact never asks to be removed
        /// through this flag.
        /// </summary>
        public bool WantsRemove {
            get => false;
            set {
            }
        }

        public ushort UniqueId { get => _uniqueId; private set => _uniqueId = value; }
        public Match Match { get => _match; private set => _match = value; }
        /// <summary>
        /// No state object exists, because the state methods below do nothing.
        /// </summary>
        public IState ActiveState { get => null; }
        public HeroStatus CurrentState { get => _currentState; set => _currentState = value; }
        public BattleAttackType CurrentImmunity { get => _immunity; set => _immunity = value; }
        public BattleAttackType CurrentInvisibility { get => _invisibility; set => _invisibility = value; }
        public BattleSkillEffectType CurrentEffectInvisibility { get => _effectInvisibility; set => _effectInvisibility = value; }
        public Vector3D WorldPosition { get => _worldPosition; set => _worldPosition = value; }
        public Vector3D Direction { get => _direction; set => _direction = value; }
        public float LanePosition { get => _lanePosition; set => _lanePosition = value; }
        public PathInfo CurrentPath { get => _pathInfo; private set => _pathInfo = value; }
        public bool IsDirty { get => _isDirty; set => _isDirty = value; }
        public float DamageMultiplier { get => _damageMultiplier; set => _damageMultiplier = value; }
        public bool CanAttack { get => _canAttack; set => _canAttack = value; }
        public float SpeedMultiplier { get => _speedMultiplier; set => _speedMultiplier = value; }
        public float AttackSpeedMuliplier { get => _attackSpeedMultiplier; set => _attackSpeedMultiplier = value; }
        public BattleSkillEffectType AppliedSkillEffectTypes { get => _skillEffectTypes; private set => _skillEffectTypes = value; }

        public Action<IHero, IHero, int, HeroSkillStats> OnHitEvent { get; set; }
        public Action<IHero, IHero, int, HeroSkillStats, float> OnPreHitEvent { get; set; }
        public Action<HeroStatus> OnStateChange { get; set; }
        public Action OnPlayerIndexChanged { get; set; }

        public void SetPosition(float lanePos, int laneIndex, bool force = false) {
        }
        /// <summary>
        /// IsDirty is set before the handlers run, so any handler already sees the artifact marked
        /// dirty.
        /// </summary>
        public void RaisePlayerIndexChanged() {
            IsDirty = true;
            OnPlayerIndexChanged?.Invoke();
        }

        /// <summary>
        /// The owner argument is not used. Match has to be assigned before the loop below, which
        /// reads Match.Map.
        /// </summary>
        public void Init(ushort uniqueId, int teamIndex, int playerIndex, int laneIndex, Match match, IHero owner = null) {
            UniqueId = uniqueId;
            TeamIndex = teamIndex;
            PlayerIndex = playerIndex;
            Match = match;
            LaneIndex = laneIndex;
            CurrentImmunity = Stats.Immunity;
            CurrentInvisibility = Stats.Invisibility;

            // If several map entries match both the lane and the player, the last one sets the
            // position. If none match, WorldPosition keeps its previous value.
            foreach (var artifactInfo in Match.Map.Artifacts) {
                if (artifactInfo.LaneIndex == laneIndex && artifactInfo.PlayerIndex == playerIndex) {
                    WorldPosition = new Vector3D(artifactInfo.Position);
                }
            }
        }

        /// <summary>
        /// Only the Match reference is cleared, and Health and OnHit dereference it afterwards.
        /// </summary>
        public void Destroy() {
            Match = null;
        }

        public void Simulate(float deltaTime) {
            // do nothing
        }

        public void GotoNextState() {
            // do nothing
        }

        public void ChangeState(HeroStatus nextState) {
            // do nothing
        }

        /// <summary>
        /// Returns false when immunity blocks the hit and true once the damage has been applied.
        /// </summary>
        public bool OnHit(IHero attacker, byte attackIndex, HeroSkillStats stats) {
            OnHitEvent?.Invoke(this, attacker, attackIndex, stats);
            // Immunity blocks the hit when every flag in stats.Type is also set in
            // CurrentImmunity. With no immunity flags set, every hit lands. The OnHitEvent above
            // fires either way, even for blocked hits.
            if (CurrentImmunity != BattleAttackType.None && (CurrentImmunity & stats.Type) == stats.Type) {
                return false;
            }
            // The damage is added to the player's health as is, and the event reports that same
            // amount. For example, with Damage 5 and health 20, health becomes 25.
            Match.Players[PlayerIndex].CurrentHealth += stats.Damage;
            Match.RaiseArtifactHitEvent(TeamIndex, PlayerIndex, LaneIndex, stats.Damage);
            // Only PeachSplit effects are acted on here, and other effect types in the list are
            // skipped. The loop index i is passed to Setup as the effect index.
            for (int i = 0; i < stats.Effects.Count; ++i) {
                var effectStats = stats.Effects[i];
                switch (effectStats.Type) {
                    case BattleSkillEffectType.PeachSplit: {
                        // The effect class is found by its name inside the SkillEffects namespace,
                        // so ClassName "X" resolves "PrileTia.Endgods.BattleLogic.SkillEffects.X".
                        // The created instance is applied straight away and not stored on the
                        // artifact.
                        var skillEffectType = Type.GetType("PrileTia.Endgods.BattleLogic.SkillEffects." + effectStats.ClassName);
                        var skillEffect = (ISkillEffect)Activator.CreateInstance(skillEffectType);
                        skillEffect.Setup(attacker, effectStats, attackIndex, (ushort)i);
                        skillEffect.Apply(this);
                        break;
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// This overload runs no immunity check and no effects. It fires OnHitEvent with attack
        /// index 0 and null stats, then adds the damage and raises the artifact hit event.
        /// </summary>
        public void OnHit(IHero attacker, int damage) {
            OnHitEvent?.Invoke(this, attacker, 0, null);
            Match.Players[PlayerIndex].CurrentHealth += damage;
            Match.RaiseArtifactHitEvent(TeamIndex, PlayerIndex, LaneIndex, damage);
        }

        /// <summary>
        /// Always returns null, so callers get no effect attached to the artifact.
        /// </summary>
        public ISkillEffect ApplySkillEffect(IHero attacker, byte attackIndex, ushort effectIndex, SkillEffectStats effectStats) {
            return null;
        }

        public void RemoveSkillEffects(int keepEffectsFromTeamIndex) {
            // do nothing
        }

        public void RemoveSkillEffects(BattleSkillEffectType type) {
            // do nothing
        }

        public void SetPosition(float lanePos) {
        }

        /// <summary>
        /// Does nothing, and OnPreHitEvent is never invoked by this class.
        /// </summary>
        public void PreHit(IHero attacker, byte attackIndex, HeroSkillStats stats, float eta) {
        }
        #endregion IHero Implementation
    }
}
