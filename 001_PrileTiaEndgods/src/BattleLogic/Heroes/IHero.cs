/*
 * Declares the contract for a battle unit. It covers team, player and lane indices, health, speed
 * and multipliers, lane and world position, active state and status, and immunity and invisibility
 * masks. It also declares hit callbacks and the methods that step a unit, change its state, take
 * hits, apply or strip skill effects, and place it. Init binds the unit to a Match and,
 * optionally, an owner hero.
 */
using PrileTia.Endgods.BattleLogic.Skills;
using PrileTia.Endgods.BattleLogic.SkillEffects;
using System;
using PrileTia.Endgods.BattleLogic.States;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.Domain.Battle;
using PrileTia.Endgods.Domain.HeroInfo;

namespace PrileTia.Endgods.BattleLogic.Heroes
{
    public interface IHero
    {
        #region Info

        HeroStats Stats { get; }

        int TeamIndex { get; set; }

        int PlayerIndex { get; set; }

        int LaneIndex { get; set; }

        float Speed { get; set; }

        int Health { get; set; }

        float DamageMultiplier { get; set; }
        
        bool CanAttack { get; set; }

        bool WantsRemove { get; set; }

        #endregion

        #region Fields

        ushort UniqueId { get; }

        Match Match { get; }

        IState ActiveState { get; }

        HeroStatus CurrentState { get; set; }

        /// <summary>
        /// Typed as the BattleAttackType flags, so it can hold several attack kinds at once;
        /// Unblockable and Undetectable are multi-bit masks, not single flags.
        /// </summary>
        BattleAttackType CurrentImmunity { get; set; }

        BattleAttackType CurrentInvisibility { get; set; }

        BattleSkillEffectType CurrentEffectInvisibility { get; set; }

        Vector3D WorldPosition { get; set; }

        Vector3D Direction { get; set; }

        float LanePosition { get; set; }

        PathInfo CurrentPath { get; }

        #endregion


        #region Events

        /// <summary>
        /// These are settable delegate properties, not events, so assigning with = replaces every
        /// handler already attached.
        /// </summary>
        Action<IHero, IHero, int, HeroSkillStats> OnHitEvent { get; set; }

        Action<IHero, IHero, int, HeroSkillStats, float> OnPreHitEvent { get; set; }

        Action<HeroStatus> OnStateChange { get; set; }

        Action OnPlayerIndexChanged { get; set; }

        #endregion

        #region checking

        bool IsDirty { get; set; }

        #endregion

        #region Methods

        #region Get From Aura

        BattleSkillEffectType AppliedSkillEffectTypes { get; }

        float SpeedMultiplier { get; set; }

        float AttackSpeedMuliplier { get; set; }

        #endregion

        void Simulate(float deltaTime);

        void ChangeState(HeroStatus nextState);

        void GotoNextState();

        void PreHit(IHero attacker, byte attackIndex, HeroSkillStats stats, float eta = 0f);

        bool OnHit(IHero attacker, byte attackIndex, HeroSkillStats stats);

        ISkillEffect ApplySkillEffect(IHero attacker, byte attackIndex, ushort effectIndex, SkillEffectStats effectStats);

        /// <summary>
        /// Overloaded on argument type: an int picks this one and a BattleSkillEffectType mask
        /// picks the next; a literal 0, which also converts to the enum, still binds here.
        /// </summary>
        void RemoveSkillEffects(int keepEffectsFromTeamIndex);

        void RemoveSkillEffects(BattleSkillEffectType type);

        /// <summary>
        /// Shares its name with the bool OnHit above; the two differ only in parameters, this one
        /// taking a plain damage value.
        /// </summary>
        void OnHit(IHero attacker, int damage);

        void SetPosition(float lanePos);

        void RaisePlayerIndexChanged();

        void SetPosition(float lanePos, int laneIndex, bool force = false);

        /// <summary>
        /// owner defaults to null when a caller leaves it out.
        /// </summary>
        void Init(ushort uniqueId, int teamIndex, int playerIndex, int laneIndex, Match match, IHero owner = null);

        void Destroy();

        #endregion
    }
}
