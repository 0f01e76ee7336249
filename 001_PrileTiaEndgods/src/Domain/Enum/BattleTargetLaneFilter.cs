/*
 * Lane filters; a default value, like None and Any, means All.
 */
namespace PrileTia.Endgods.Domain.Enum
{
    public enum BattleTargetLaneFilter
    {
        All = 0,
        Same,
        Different,
        None = All,
        Default = All,
        Both = All,
        Any = All
    }
}
