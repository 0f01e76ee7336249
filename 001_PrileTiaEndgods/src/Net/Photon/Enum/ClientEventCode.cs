/*
 * Byte codes for events sent to the client, numbered 0x00 to 0x23 with no gaps or repeats among
 * the primary names.
 */
using System;

namespace PrileTia.Endgods.Net.Photon.Enum
{
    public enum ClientEventCode : byte
    {
        /// <summary>
        /// Being 0, this is what an unset code reads as.
        /// </summary>
        UnknownReqestEvent = 0,
        FindMatchEvent = 0x01,
        PVPChallengeEvent = 0x02,
        ProjectileFlyingEvent = 0x03,
        ProjectileHitEvent = 0x04,
        BattleReadyEvent = 0x05,
        BattleStartEvent = 0x06,
        BattleQuitEvent = 0x07,
        BattleRoomJoinSucceedEvent = 0x08,
        BattleRoomJoinFailedEvent = 0x09,
        BattleHeroSpawnEvent = 0x0A,
        BattleHeroSpawnFailedEvent = 0x0B,
        BattleComboSpawnEvent = 0x0C,
        BattleEndEvent = 0x0D,
        BattleMatchUpdateEvent = 0x0E,
        BattleHeroUpdateEvent = 0x0F,
        BattleProjectileSpawnEvent = 0x10,
        BattleProjectileUpdateEvent = 0x11,
        BattleProjectileHitEvent = 0x12,
        BattleObjectRemovedEvent = 0x13,
        BattleEffectAppliedEvent = 0x14,
        BattleEffectRemovedEvent = 0x15,
        BattleArtifactHitEvent = 0x16,
        IAPSuccessEvent = 0x17,
        InvalidateUserDataEvent = 0x18,
        BattleHeroStateChangeEvent = 0x19,
        PvpAccepted = 0x1A,
        PvpRejected = 0x1B,
        BattleTrapUpdated = 0x1C,
        BattleTrapSpawned = 0x1D,
        ReceiveGiftEvent = 0x1E,
        BattleHeroHitEvent = 0x1F,
        BattleMatchPauseEvent = 0x20,
        DuplicatedRegistration = 0x21,
        ReLoginNewLobby = 0x22,
        /// <summary>
        /// 0x23 is the highest primary code.
        /// </summary>
        BattleHeroPlayerIndexChanged = 0x23,
        // The client's spellings of codes above.
        ACCEPT_MATCH = PvpAccepted,
        AcceptPvp = PvpAccepted,
        DeclinePvp = PvpRejected,
        AccountUsedOtherDevice = DuplicatedRegistration,
        ForceRelogin = ReLoginNewLobby,
        INVALID_USER_DATA = InvalidateUserDataEvent
    }
}
