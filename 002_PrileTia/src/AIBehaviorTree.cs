using UnityEngine;
using System.Collections;

/// <summary>
/// Runs one behaviour tree: starts the root node's Execute coroutine, waits for the root to report
/// its result and, with AutoRestart, starts it again. Nodes read IsPaused from here.
/// </summary>
public class AIBehaviorTree : MonoBehaviour
{
    #region Fields
    /// <summary>
    /// A tree stored as disabled is left alone by AIManager.Activate.
    /// </summary>
    public bool TreeEnabled;
    public bool AutoRestart;

    AINodes _root;
    bool _running;
    AINODE_RESULT _rootResult = AINODE_RESULT.ONGOING;
    #endregion

    public bool IsPaused
    {
        get;
        private set;
    }

    #region Unity Messages
    void OnDestroy()
    {
        if (_root != null)
            _root.AINodeCompleted -= _onRootComplete;
    }
    #endregion

    #region Public
    public void Init(AINodes root, bool enabled, bool autoRestart)
    {
        _root = root;
        TreeEnabled = enabled;
        AutoRestart = autoRestart;
    }

    /// <summary>
    /// Starts the tree from its root; a tree already running is left as it is.
    /// </summary>
    public void Activate()
    {
        if (_root == null || _running)
            return;

        _running = true;
        IsPaused = false;
        StartCoroutine("_run");
    }

    /// <summary>
    /// Stops the tree and every node of it wherever it is, so the next Activate starts from the
    /// root again.
    /// </summary>
    public void Deactivate()
    {
        StopAllCoroutines();

        if (_root != null)
        {
            _root.AINodeCompleted -= _onRootComplete;

            // Root nodes of several trees share one GameObject, so only the nodes that report to
            // this tree are stopped.
            AINodes[] nodes = _root.GetComponentsInChildren<AINodes>(true);
            for (int i = 0; i < nodes.Length; i++)
            {
                if (nodes[i].GetBehavior() == this)
                    nodes[i].StopAllCoroutines();
            }
        }

        _running = false;
    }

    /// <summary>
    /// Paused nodes hold where they are; waits do not count paused time.
    /// </summary>
    public void Pause(bool pause)
    {
        IsPaused = pause;
    }
    #endregion

    #region Private
    IEnumerator _run()
    {
        do
        {
            _rootResult = AINODE_RESULT.ONGOING;
            _root.AINodeCompleted += _onRootComplete;

            yield return _root.StartCoroutine("Execute");

            // The root's coroutine may end before its completion event, as with the other nodes.
            while (_rootResult == AINODE_RESULT.ONGOING)
                yield return null;

            // One frame between runs, so a tree that completes at once does not hold the frame.
            yield return null;
        }
        while (AutoRestart);

        _running = false;
    }

    void _onRootComplete(AINodes sender, AINODE_RESULT result)
    {
        if (sender == _root)
        {
            sender.AINodeCompleted -= _onRootComplete;
            _rootResult = result;
        }
    }
    #endregion
}
