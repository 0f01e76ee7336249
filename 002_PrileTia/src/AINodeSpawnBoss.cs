/// <summary>
/// Boss spawn node that runs the AIManager coroutine "AINodeSpawnBoss" with only itself and the
/// chosen lane.
/// </summary>
public class AINodeSpawnBoss : AINodeSpawn
{
    #region AINodes
    public override void Init(AIBehaviorTree owner, System.Collections.Generic.Dictionary<string, string> parm)
    {
        base.Init(owner, parm);

        actionName = "AINodeSpawnBoss";
    }
    #endregion

    #region Override
    protected override object[] _formParm()
    {
        return new object[] { this, SpawnOnLane };
    }
    #endregion
}
