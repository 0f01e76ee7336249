/*
 * Flags for attack kinds. Unblockable sets every bit below Artifact, and Undetectable also sets
 * Artifact's bit, 0x40000000.
 */
using System;

namespace PrileTia.Endgods.Domain.Enum
{
    [Flags]
    public enum BattleAttackType : uint
    {
        None = 0,
        Melee = 0x00000001U,
        Range = 0x00000002U,
        Physical = 0x00000004U,
        Magical = 0x00000008U,
        Possess = 0x00000010U,
        Heal = 0x00000020U,
        Artifact = 0x40000000U,

        //Non Bit
        Unblockable = 0x3FFFFFFFU,
        Undetectable = 0x7FFFFFFFU
    }
}
