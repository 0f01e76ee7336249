/*
 * Spawn node that also passes a position along the lane, read from "lanepos", and runs the
 * AIManager coroutine "AINodeSpawnCombo" in place of the base one.
 */
using UnityEngine;
using System.Collections.Generic;

public class AINodeSpawnCombo : AINodeSpawn
{
    /// <summary>
    /// Defaults to 0 when "lanepos" is present but empty.
    /// </summary>
    public float SpawnPos;

    #region AINodes
    public override void Init(AIBehaviorTree owner, Dictionary<string, string> parm)
    {
        base.Init(owner, parm);

        if (parm.ContainsKey("lanepos"))
            SpawnPos = string.IsNullOrEmpty(parm["lanepos"]) ? 0f : System.Convert.ToSingle(parm["lanepos"]);

        actionName = "AINodeSpawnCombo";
    }
    #endregion

    #region Override
    protected override object[] _formParm()
    {
        // The manager coroutine receives this array as its single argument, so element order
        // matters.
        return new object[] { this, UnitIndex, SpawnOnLane, SpawnPos, ForceSpawn };
    }
    #endregion
}
