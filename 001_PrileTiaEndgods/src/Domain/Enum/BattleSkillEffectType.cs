/*
 * Skill effect flags, each one bit up to bit 27, combinable into masks. Every alias shares a bit
 * with an earlier name, so a stored Stone cannot be told from Petrify.
 */
using System;

namespace PrileTia.Endgods.Domain.Enum
{
    [Flags]
    public enum BattleSkillEffectType : uint
    {

        None = 0,
        Stun = 1,
        Fear = 1 << 1,
        Possess = 1 << 2,
        Buff = 1 << 3,
        Knockback = 1 << 4,
        InstantKill = 1 << 5,
        DOT = 1 << 6,
        PeachSplit = 1 << 7,
        Pull = 1 << 8,
        AraxxiaSlow = 1 << 9,
        Petrify = 1 << 10,
        SmuffieHeal = 1 << 11,
        OniChomp = 1 << 12,
        WraithHideMesh = 1 << 13,
        Freeze = 1 << 14,
        UrielImmunity = 1 << 15,
        SpinStun = 1 << 16,
        TrollStun = 1 << 17,
        GaiaclawDOT = 1 << 18,
        PoisonDOT = 1 << 19,
        Ares2Buff = 1 << 20,
        Perseus2SpeedAttack = 1 << 21,
        Whimsy = 1 << 22,

        // The client's spellings, and the effects only the client names.
        Stone = Petrify,
        Charm = Possess,
        Slow = AraxxiaSlow,
        Invisibility = WraithHideMesh,
        StunSpin = SpinStun,
        KnockBack = Knockback,
        GorgonPetrify = 1 << 23,
        Speed = 1 << 24,
        SoulBound = 1 << 25,
        AttackSpeedSlow = 1 << 26,
        ArtifactCapsule = 1 << 27,

        /// <summary>
        /// int.MaxValue is 0x7FFFFFFF, covering bits 0 to 30 and so every flag above.
        /// </summary>
        All = int.MaxValue,
    }
}
