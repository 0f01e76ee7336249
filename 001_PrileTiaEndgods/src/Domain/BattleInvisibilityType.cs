using PrileTia.Endgods.Domain.Enum;

namespace PrileTia.Endgods.Domain
{
    /// <summary>
    /// Older names for invisibility values. Invisibility is held as a BattleAttackType mask, so
    /// these are constants of that type rather than an enum of their own: both mean no
    /// invisibility.
    /// </summary>
    public static class BattleInvisibilityType
    {
        public const BattleAttackType None = 0;
        public const BattleAttackType Normal = 0;
    }
}
