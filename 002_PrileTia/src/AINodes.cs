using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Base of every behaviour-tree step. A node runs as the Execute coroutine on its own component and
/// reports its end through AINodeCompleted, which its parent (or the AIBehaviorTree for the root)
/// waits for.
/// </summary>
public class AINodes : MonoBehaviour
{
    public delegate void AINodeEventHandler(AINodes sender, AINODE_RESULT result);

    /// <summary>
    /// Raised once per run of Execute with the node's result; the listener unsubscribes itself.
    /// </summary>
    public event AINodeEventHandler AINodeCompleted;

    /// <summary>
    /// Position of this node among its parent's children.
    /// </summary>
    public int Index;

    /// <summary>
    /// Children in the order they were added, which is the order of the data.
    /// </summary>
    protected List<AINodes> _nodes = new List<AINodes>();

    protected AIBehaviorTree _behavior;

    /// <summary>
    /// Follows the tree this node belongs to, so pausing the tree pauses every node in it.
    /// </summary>
    public bool IsPaused
    {
        get { return _behavior != null && _behavior.IsPaused; }
    }

    #region AINodes
    /// <summary>
    /// Called once after the component is added; subclasses read their own keys from parm.
    /// </summary>
    public virtual void Init(AIBehaviorTree owner, Dictionary<string, string> parm)
    {
        _behavior = owner;
    }

    /// <summary>
    /// A plain node has nothing to do and succeeds at once.
    /// </summary>
    public virtual IEnumerator Execute()
    {
        while (IsPaused)
            yield return null;

        _raiseNodeComplete(AINODE_RESULT.SUCESS);
    }

    public void AddChildNode(AINodes node)
    {
        node.Index = _nodes.Count;
        _nodes.Add(node);
    }

    public AIBehaviorTree GetBehavior()
    {
        return _behavior;
    }
    #endregion

    #region Protected
    protected void _raiseNodeComplete(AINODE_RESULT result)
    {
        if (AINodeCompleted != null)
            AINodeCompleted(this, result);
    }
    #endregion
}
