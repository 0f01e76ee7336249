namespace PrileTia.Endgods.Domain.Enum
{
    public enum BattleSortCondition
    {
        Distance = 0,
        Priority,
        //Distance then Priority
        DistancePriority,
        //Priority then Distance
        PriorityDistance
    }
}
