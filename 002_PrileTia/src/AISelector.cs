/*
 * Behaviour-tree composite that runs child nodes one after another until one succeeds, then may
 * repeat the whole selection for a set number of passes. Execute builds a candidate list, either
 * all children or one random child, and hands it to _execute. _execute runs each candidate's
 * Execute coroutine on that child and waits for its AINodeCompleted event through
 * _onCandidateDone. A failed candidate is dropped and the next one is tried; a success, or an
 * empty list, leads to _doLoop, which either restarts Execute after a delay or raises the
 * selector's completion with the last candidate's result.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AISelector : AINodes
{
    #region Fields
    /// <summary>
    /// Seconds that Execute waits after raising FAIL for a selector with no children; 0 or less
    /// skips the wait.
    /// </summary>
    public float RetryDelay = 2f;
    
    public bool Randomize;
    public int RamdomSeed;
    public bool UseSeed;

    public float LoopDelay;
    public float MinLoopDelay;
    public float MaxLoopDelay;
    public bool RandomLoopDelay;

    public int Loop;
    public int LoopIncrement;
    /// <summary>
    /// Cap on the extra passes that LoopIncrement adds; int.MaxValue, used when the key is absent
    /// or empty, means no cap.
    /// </summary>
    public int MaxLoopIncrement = int.MaxValue;
    public int MinVarIncrement;
    public int MaxVarIncrement;

    protected AINODE_RESULT _result = AINODE_RESULT.ONGOING;

    protected AINodes _listeningForEvent;
    /// <summary>
    /// Passes done in the current loop; 0 makes _doLoop compute a new target.
    /// </summary>
    int _curLoopCount;

    /// <summary>
    /// Count of finished loops, raised by _exit; it scales the LoopIncrement bonus.
    /// </summary>
    int _executeCount;
    int _targetLoopCount;
    #endregion

    #region Unity Messages
    void OnDestroy()
    {
        if (_listeningForEvent != null)
            _listeningForEvent.AINodeCompleted -= _onCandidateDone;
    }
    #endregion

    #region AINodes
    public override void Init(AIBehaviorTree owner, Dictionary<string, string> parm)
    {
        base.Init(owner, parm);

        if (parm.ContainsKey("randomize"))
            Randomize = string.IsNullOrEmpty(parm["randomize"]) ? false : System.Convert.ToBoolean(parm["randomize"]);

        if (parm.ContainsKey("seed"))
            RamdomSeed = string.IsNullOrEmpty(parm["seed"]) ? 0 : System.Convert.ToInt32(parm["seed"]);

        if (parm.ContainsKey("retrydelay"))
            RetryDelay = string.IsNullOrEmpty(parm["retrydelay"]) ? 0f : System.Convert.ToSingle(parm["retrydelay"]);

        if (parm.ContainsKey("loopdelay"))
            LoopDelay = string.IsNullOrEmpty(parm["loopdelay"]) ? 0f : System.Convert.ToSingle(parm["loopdelay"]);

        if (parm.ContainsKey("minloopdelay"))
            MinLoopDelay = string.IsNullOrEmpty(parm["minloopdelay"]) ? 0f : System.Convert.ToSingle(parm["minloopdelay"]);

        if (parm.ContainsKey("maxloopdelay"))
            MaxLoopDelay = string.IsNullOrEmpty(parm["maxloopdelay"]) ? 0f : System.Convert.ToSingle(parm["maxloopdelay"]);

        if (parm.ContainsKey("randomloopdelay"))
            RandomLoopDelay = string.IsNullOrEmpty(parm["randomloopdelay"]) ? false : System.Convert.ToBoolean(parm["randomloopdelay"]);

        if (parm.ContainsKey("loop"))
            Loop = string.IsNullOrEmpty(parm["loop"]) ? 0 : System.Convert.ToInt32(parm["loop"]);

        if (parm.ContainsKey("loopincrement"))
            LoopIncrement = string.IsNullOrEmpty(parm["loopincrement"]) ? 0 : System.Convert.ToInt32(parm["loopincrement"]);

        if (parm.ContainsKey("maxloopincrement"))
            MaxLoopIncrement = string.IsNullOrEmpty(parm["maxloopincrement"]) ? int.MaxValue : System.Convert.ToInt32(parm["maxloopincrement"]);

        if (parm.ContainsKey("minvarincrement"))
            MinVarIncrement = string.IsNullOrEmpty(parm["minvarincrement"]) ? 0 : System.Convert.ToInt32(parm["minvarincrement"]);

        if (parm.ContainsKey("maxvarincrement"))
            MaxVarIncrement = string.IsNullOrEmpty(parm["maxvarincrement"]) ? 0 : System.Convert.ToInt32(parm["maxvarincrement"]);
    }

    public override IEnumerator Execute()
    {
        while (IsPaused)
            yield return null;

        if (_nodes.Count <= 0)
        {
            _raiseNodeComplete(AINODE_RESULT.FAIL);

            // The failure is raised before this wait, so the wait only delays the end of this
            // coroutine.
            if (RetryDelay > 0f)
                yield return new WaitForSeconds(RetryDelay);

            yield break;
        }

        List<AINodes> _candidateList = new List<AINodes>();

        if (Randomize)
        {
            // The int overload of Random.Range leaves out its upper bound, so any index from 0 to
            // Count-1 can be picked. Only this one child is tried, so if it fails no other
            // candidate follows.
            int random = Random.Range(0, _nodes.Count);
            _candidateList.Add(_nodes[random]);
        }

        else
            _candidateList.AddRange(_nodes);

        yield return StartCoroutine("_execute", _candidateList);
    }
    #endregion

    #region Protected
    protected IEnumerator _execute(List<AINodes> _candidateList)
    {
        _result = AINODE_RESULT.ONGOING;

        _listeningForEvent = null;

        if (_candidateList.Count > 0)
            _listeningForEvent = _candidateList[0];

        if (_listeningForEvent == null)
        {
            _exit();

            _raiseNodeComplete(AINODE_RESULT.FAIL);

            yield break;
        }

        _listeningForEvent.AINodeCompleted += _onCandidateDone;

        // The child's coroutine runs on the child's own object. The loop after it still waits,
        // because _result changes only when _onCandidateDone runs.
        yield return _listeningForEvent.StartCoroutine("Execute");

        while (_result == AINODE_RESULT.ONGOING)
            yield return null;

        if (_result != AINODE_RESULT.SUCESS)
        {
            // The failed candidate is removed and _execute starts again on what remains, so each
            // candidate is tried at most once per pass.
            _candidateList.Remove(_listeningForEvent);

            if (_candidateList.Count > 0)
                yield return StartCoroutine("_execute", _candidateList);

            else
                yield return StartCoroutine("_doLoop");
        }

        else
            yield return StartCoroutine("_doLoop");
    }

    void _exit()
    {
        _curLoopCount = 0;
        _executeCount++;
    }

    protected IEnumerator _doLoop()
    {
        if (_curLoopCount <= 0)
        {
            // Example: Loop 3, LoopIncrement 1, no MaxLoopIncrement, two loops already finished
            // and a var range of 0 to 2. Then inc is 2 and the target is 5 plus 0 or 1.
            int inc = Mathf.Min(MaxLoopIncrement, _executeCount * LoopIncrement);
            _targetLoopCount = Mathf.Max(0, Loop + inc) + Random.Range(MinVarIncrement, MaxVarIncrement);
        }

        _curLoopCount++;

        // The target counts whole passes, the first included. With a target of 3, passes one and
        // two restart Execute and pass three completes. Loop 0 or less completes after the first
        // pass.
        if (Loop <= 0 || _curLoopCount >= _targetLoopCount)
        {
            if (Loop > 0)
                Debug.Log("Completed: " + this + " [" + GetInstanceID() + "][" + _result + "]");

            _exit();
            _raiseNodeComplete(_result);
        }

        else
        {
            if (Loop > 0)
                Debug.Log("LOOP " + this + " [" + GetInstanceID() + "] [" + _curLoopCount + "/" + _targetLoopCount + "]");

            if (RandomLoopDelay || LoopDelay > 0f)
            {
                // When both are set, RandomLoopDelay wins over LoopDelay.
                float delay = RandomLoopDelay ? Random.Range(MinLoopDelay, MaxLoopDelay) : LoopDelay;
                
                yield return new WaitForSeconds(delay);
            }

            // Execute builds a fresh candidate list, so children that failed in the previous pass
            // are tried again.
            yield return StartCoroutine("Execute");
        }
    }

    protected void _onCandidateDone(AINodes sender, AINODE_RESULT result)
    {
        if(_listeningForEvent = sender)
        {
            sender.AINodeCompleted -= _onCandidateDone;
            _result = result;
        }
    }
    #endregion
}
