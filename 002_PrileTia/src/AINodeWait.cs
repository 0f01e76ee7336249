/*
 * Behaviour-tree leaf that succeeds once a set time has passed. Init reads the time and optional
 * min/max bounds from string parameters and clamps the time once; Execute adds frame time until
 * that total is reached and then raises SUCESS.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AINodeWait : AINodes
{
    #region Fields
    public float WaitTime;
    public float MinWaitTime;
    public float MaxWaitTime;

    public bool Randomize;

    /// <summary>
    /// Reset at the start of each Execute so the node can run again.
    /// </summary>
    float _currWaitTime;
    #endregion

    #region AINodes
    public override void Init(AIBehaviorTree owner, Dictionary<string, string> parm)
    {
        base.Init(owner, parm);

        if (parm.ContainsKey("value"))
            WaitTime = string.IsNullOrEmpty(parm["value"]) ? 0f : System.Convert.ToSingle(parm["value"]);

        // An empty min or max falls back to WaitTime, so "value" has to be read first.
        if (parm.ContainsKey("min"))
            MinWaitTime = string.IsNullOrEmpty(parm["min"]) ? WaitTime : System.Convert.ToSingle(parm["min"]);

        if (parm.ContainsKey("max"))
            MaxWaitTime = string.IsNullOrEmpty(parm["max"]) ? WaitTime : System.Convert.ToSingle(parm["max"]);

        if (parm.ContainsKey("randomize"))
            Randomize = string.IsNullOrEmpty(parm["randomize"]) ? false : System.Convert.ToBoolean(parm["randomize"]);

        // Clamped once at Init; e.g. value 5, min 1, max 3 gives 3. A missing "min" or "max"
        // leaves that side of WaitTime unbounded.
        WaitTime = Mathf.Clamp(WaitTime, parm.ContainsKey("min") ? MinWaitTime : WaitTime, parm.ContainsKey("max") ? MaxWaitTime : WaitTime);
    }

    public override IEnumerator Execute()
    {
        _currWaitTime = 0f;

        // A WaitTime of 0 or less skips the loop and completes in the same frame. Paused frames
        // still yield but add no time.
        while (_currWaitTime < WaitTime)
        {
            if (!IsPaused)
                _currWaitTime += Time.deltaTime;

            yield return null;
        }

        _raiseNodeComplete(AINODE_RESULT.SUCESS);
    }
    #endregion
}
