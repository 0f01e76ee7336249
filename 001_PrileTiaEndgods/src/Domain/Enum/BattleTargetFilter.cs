/*
 * Target filters; None, Default, Both and Any all equal All, so a default value means All.
 */
namespace PrileTia.Endgods.Domain.Enum
{
    public enum BattleTargetFilter
    {
        All = 0,
        Enemy,
        Ally,
        Self,
        Team,
        AllExceptSelf,
        None = All,
        Default = All,
        Both = All,
        Any = All
    }
}
