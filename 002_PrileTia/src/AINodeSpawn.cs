/*
 * Behaviour-tree leaf that asks AIManager to spawn a unit on a lane and uses the manager's reply
 * as the node's result. Init reads its settings from string parameters. Execute picks a lane
 * according to SpawnType, may then override it with AvoidEnemyLane, and starts the AIManager
 * coroutine named by actionName with the array built by _formParm. The reply comes through the
 * static AIManager.AICmdCompleted event, which _onServerCmdComplete filters down to this node
 * before Execute raises its own completion. Subclasses change only actionName and _formParm.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AINodeSpawn : AINodes
{
    public bool ForceSpawn;
    public bool AvoidEnemyLane;
    public AI_SPAWN_TYPE SpawnType;

    protected bool _listening;
    /// <summary>
    /// Set by _onServerCmdComplete; Execute polls it every frame while it is ONGOING.
    /// </summary>
    protected AINODE_RESULT _serverCmdResult = AINODE_RESULT.ONGOING;

    protected string actionName = "AINodeSpawn";

    public int UnitIndex = -1;
    public int SpawnOnLane = -1;

    #region Unity Message
    private void OnDestroy()
    {
        if (_listening)
            AIManager.AICmdCompleted -= _onServerCmdComplete;
    }
    #endregion

    #region AINodes
    public override void Init(AIBehaviorTree owner, Dictionary<string, string> parm)
    {
        base.Init(owner, parm);

        // Each key is optional, and an empty value gives the default shown (-1, false or
        // INTERCEPT_NEAREST_ENEMY). A value that cannot be parsed throws from Convert or
        // Enum.Parse.
        if (parm.ContainsKey("index"))
            UnitIndex = string.IsNullOrEmpty(parm["index"]) ? -1 : System.Convert.ToInt32(parm["index"]);

        if (parm.ContainsKey("lane"))
            SpawnOnLane = string.IsNullOrEmpty(parm["lane"]) ? -1 : System.Convert.ToInt32(parm["lane"]);

        if (parm.ContainsKey("forceSpawn"))
            ForceSpawn = string.IsNullOrEmpty(parm["forceSpawn"]) ? false : System.Convert.ToBoolean(parm["forceSpawn"]);

        if (parm.ContainsKey("avoidEnemyLane"))
            AvoidEnemyLane = string.IsNullOrEmpty(parm["avoidEnemyLane"]) ? false : System.Convert.ToBoolean(parm["avoidEnemyLane"]);

        if (parm.ContainsKey("spawnType"))
            SpawnType = string.IsNullOrEmpty(parm["spawnType"]) ? AI_SPAWN_TYPE.INTERCEPT_NEAREST_ENEMY : (AI_SPAWN_TYPE)System.Enum.Parse(typeof(AI_SPAWN_TYPE), parm["spawnType"]);
    }

    public override IEnumerator Execute()
    {
        while (IsPaused)
            yield return null;

        bool failure = false;
        AINODE_RESULT result = AINODE_RESULT.FAIL;

        switch(SpawnType)
        {
            case AI_SPAWN_TYPE.INTERCEPT_NEAREST_ENEMY:
                {
                    int nearestEnemyLane = 0;
                    float _nearest = 0f;
                    
                    // If the lookup fails, SpawnOnLane keeps its earlier value and failure stops
                    // the command from being sent.
                    if (AIManager.Instance.GetNearestEnemyDistAndLane(ref nearestEnemyLane, ref _nearest))
                        SpawnOnLane = nearestEnemyLane;

                    else
                        failure = true;
                }
                break;

            case AI_SPAWN_TYPE.ON_MOST_ALLIES:
                SpawnOnLane = AIManager.Instance.GetLaneWithMostUnits(true);
                break;

            case AI_SPAWN_TYPE.ON_MOST_ENEMIES:
                SpawnOnLane = AIManager.Instance.GetLaneWithMostUnits(false);
                break;

            case AI_SPAWN_TYPE.ON_OPEN_LANE:
                {
                    int _pathId = 0;
                    float _nearest = 0f;
                    if (AIManager.Instance.GetNearestOpenEnemyDistAndLane(ref _pathId, ref _nearest))
                        SpawnOnLane = _pathId;

                    else
                        failure = true;
                }
                break;
        }

        // This runs after the switch, so it replaces whatever lane SpawnType chose.
        if (AvoidEnemyLane)
            SpawnOnLane = AIManager.Instance.GetLaneWithLeastUnits(false);

        // Reset before every run so that a result left from an earlier run cannot end the wait
        // below at once.
        _serverCmdResult = AINODE_RESULT.ONGOING;

        // Subscribed before the manager coroutine starts so that a completion raised while it runs
        // is not missed.
        AIManager.AICmdCompleted += _onServerCmdComplete;
        _listening = true;

        // On failure no command is sent; calling the handler directly stores FAIL and
        // unsubscribes, so the wait below ends at once.
        if (!failure)
            yield return AIManager.Instance.StartCoroutine(actionName, _formParm());
            
        else
            _onServerCmdComplete(this, AINODE_RESULT.FAIL);

        while (_serverCmdResult == AINODE_RESULT.ONGOING)
            yield return null;

        result = _serverCmdResult;

        _raiseNodeComplete(result);
    }
    #endregion

    #region Virtual
    protected virtual object[] _formParm()
    {
        return new object[] { this, UnitIndex, SpawnOnLane, ForceSpawn };
    }
    #endregion

    #region Private
    /// <summary>
    /// AICmdCompleted is static and shared by every spawn node, so only events for this node are
    /// taken, and _listening makes sure at most one is handled per run.
    /// </summary>
    protected void _onServerCmdComplete(AINodes caller, AINODE_RESULT result)
    {
        if (caller == this && _listening)
        {
            _serverCmdResult = result;
            AIManager.AICmdCompleted -= _onServerCmdComplete;

            _listening = false;
        }
    }
    #endregion
}
