/*
 * Declares the battle match contract. Init and AddPlayer set a match up; Ready, Simulate,
 * PlayerRegen, Pause, Quit, Reset and Destroy drive and end it. Spawn, SpawnCombo and SpawnBoss
 * place units. EventHandler slots report spawns, updates, hits, effects, removals and phase
 * changes.
 */
using System;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Domain.Battle;
using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.Domain.HeroInfo;

namespace PrileTia.Endgods.BattleLogic
{
    public interface IMatch
    {
        #region Event

        /// <summary>
        /// Each slot here is a settable EventHandler property, not an event, so any code holding
        /// the match can replace all handlers with = or invoke them directly; += adds to the
        /// existing ones.
        /// </summary>
        EventHandler<BattleHeroSpawnSucceedEventArgs> BattleHeroSpawnSucceed { get; set; }

        EventHandler<BattleHeroSpawnFailedEventArgs> BattleHeroSpawnFailed { get; set; }

        EventHandler<BattleHeroUpdateEventArgs> BattleHeroUpdated { get; set; }
        EventHandler<BattleHeroStateChangeEventArgs> BattleHeroStateChanged { get; set; }

        EventHandler<BattleReadyEventArgs> BattleReady { get; set; }

        EventHandler<BattleStartedEventArgs> BattleStarted { get; set; }

        EventHandler<BattlePausedEventArgs> BattlePaused { get; set; }

        EventHandler<BattleEndedEventArgs> BattleEnded { get; set; }

        EventHandler<BattleResetEventArgs> BattleReset { get; set; }

        EventHandler<BattleMatchUpdateEventArgs> BattleUpdated { get; set; }

        EventHandler<BattleObjectRemovedEventArgs> BattleObjectRemoved { get; set; }

        EventHandler<BattleProjectileSpawnedEventArgs> BattleProjectileSpawned { get; set; }

        EventHandler<BattleProjectileUpdateEventArgs> BattleProjectileUpdated { get; set; }

        EventHandler<BattleProjectileHitEventArgs> BattleProjectileHit { get; set; }

        EventHandler<BattleTrapSpawnedEventArgs> BattleTrapSpawned { get; set; }

        EventHandler<BattleTrapUpdateEventArgs> BattleTrapUpdated { get; set; }

        EventHandler<BattleEffectAppliedEventArgs> BattleEffectApplied { get; set; }

        EventHandler<BattleEffectRemovedEventArgs> BattleEffectRemoved { get; set; }

        EventHandler<BattleArtifactHitEventArgs> BattleArtifactHit { get; set; }

        EventHandler<BattleHeroHitEventArgs> BattleHeroHit { get; set; }

        EventHandler<BattleHeroPlayerIndexChangedArgs> BattleHeroPlayerIndexChanged { get; set; }

        #endregion

        #region Fields

        /// <summary>
        /// Has a public setter, so any caller can change it.
        /// </summary>
        MatchStatus Status { get; set; }

        MapInfo Map { get; }

        #endregion


        #region Methods

        void Init(bool isSingleplayer, MapInfo map);

        /// <summary>
        /// Returns an int; omitted regen arguments become 0 for health and 2 for mana.
        /// </summary>
        int AddPlayer(int teamIndex, int health, int mana, System.Collections.Generic.List<HeroStats> heroes,
            System.Collections.Generic.List<ComboInfo> chosenCombos, int healthRegen = 0, int manaRegen = 2);

        Player GetPlayer(int playerIndex);

        void Ready(int playerIndex);

        void Simulate(float deltaTime);

        void GetPeriodicalUpdate();

        void PlayerRegen();

        /// <summary>
        /// Spawn takes force before worldPos while SpawnCombo takes worldPos before force, so the
        /// argument lists are not interchangeable by position.
        /// </summary>
        void Spawn(int playerIndex, int slotIndex, int laneIndex, bool force, Vector3D worldPos);

        void SpawnCombo(int playerIndex, int slotIndex, int laneIndex, Vector3D worldPos, bool force);

        void SpawnBoss(int playerIndex, int heroId, int laneIndex, Vector3D worldPos);

        void Pause(bool isPaused);

        /// <summary>
        /// Takes the player index as a byte, unlike the int used by GetPlayer, Ready and the spawn
        /// methods.
        /// </summary>
        void Quit(byte playerIndex);

        float GetTimeSinceBattleStart();

        void Destroy();

        void Reset();

        #endregion
    }
}
