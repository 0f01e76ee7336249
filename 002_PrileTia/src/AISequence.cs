/*
 * Runs a behavior tree node's children one after another, stopping at the first child that does
 * not report success. Execute starts each child's coroutine and subscribes to its completion
 * event, then waits until _onNodeComplete stores the result. _listeningToNode holds the one child
 * being listened to at a time. After each pass, _doLoop either runs Execute again or reports the
 * final result upward. The number of repeats can grow with each finished run, up to a cap, plus a
 * random variation.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AISequence : AINodes {
	//---------------------------------------------------------------------------------------------------
	// PROPERTIES
	//---------------------------------------------------------------------------------------------------

	public float RetryDelay = 2f;

	public float LoopDelay;
	public float MinLoopDelay;
	public float MaxLoopDelay;
	public bool RandomLoopDelay;
	/// <summary>
	/// Zero or less means no repeat: the sequence reports its result after a single pass.
	/// </summary>
	public int Loop;
	public int LoopIncrement;
	public int MaxLoopIncrement = int.MaxValue;
	public int MinVarIncrement;
	public int MaxVarIncrement;

	protected AINodes _listeningToNode;
	protected AINODE_RESULT _nodeResult = AINODE_RESULT.ONGOING;

	//---------------------------------------------------------------------------------------------------
	// METHODS
	//---------------------------------------------------------------------------------------------------

	private int _curLoopCount;
	private int _executeCount;
	private int _targetLoopCount;

	//---------------------------------------------------------------------------------------------------
	
	void OnDestroy()
	{
		_unsubscribeToNode();
	}

	//---------------------------------------------------------------------------------------------------

	public override void Init(AIBehaviorTree owner, Dictionary<string, string> parm)
	{
		base.Init(owner, parm);

		// A key that is present but empty resets the field to its default, while text that cannot
		// be parsed makes System.Convert throw.
		if (parm.ContainsKey("retrydelay")) RetryDelay = string.IsNullOrEmpty(parm["retrydelay"]) ? 0f : System.Convert.ToSingle(parm["retrydelay"]);
		if (parm.ContainsKey("loopdelay")) LoopDelay = string.IsNullOrEmpty(parm["loopdelay"]) ? 0f : System.Convert.ToSingle(parm["loopdelay"]);
		if (parm.ContainsKey("minloopdelay")) MinLoopDelay = string.IsNullOrEmpty(parm["minloopdelay"]) ? 0f : System.Convert.ToSingle(parm["minloopdelay"]);
		if (parm.ContainsKey("maxloopdelay")) MaxLoopDelay = string.IsNullOrEmpty(parm["maxloopdelay"]) ? 0f : System.Convert.ToSingle(parm["maxloopdelay"]);
		if (parm.ContainsKey("randomloopdelay")) RandomLoopDelay = string.IsNullOrEmpty(parm["randomloopdelay"]) ? false : System.Convert.ToBoolean(parm["randomloopdelay"]);
		if (parm.ContainsKey("loop")) Loop = string.IsNullOrEmpty(parm["loop"]) ? 0 : System.Convert.ToInt32(parm["loop"]);
		if (parm.ContainsKey("loopincrement")) LoopIncrement = string.IsNullOrEmpty(parm["loopincrement"]) ? 0 : System.Convert.ToInt32(parm["loopincrement"]);
		// An empty value restores the int.MaxValue "no cap" default rather than zero.
		if(parm.ContainsKey("maxloopincrement")) MaxLoopIncrement = string.IsNullOrEmpty(parm["maxloopincrement"]) ? int.MaxValue : System.Convert.ToInt32(parm["maxloopincrement"]);
		if (parm.ContainsKey("minvarincrement")) MinVarIncrement = string.IsNullOrEmpty(parm["minvarincrement"]) ? 0 : System.Convert.ToInt32(parm["minvarincrement"]);
		if (parm.ContainsKey("maxvarincrement")) MaxVarIncrement = string.IsNullOrEmpty(parm["maxvarincrement"]) ? 0 : System.Convert.ToInt32(parm["maxvarincrement"]);
	}

	//---------------------------------------------------------------------------------------------------

	public override IEnumerator Execute()
	{
		while(IsPaused)
		{
			yield return null;
		}

		// Drops any subscription left over from an earlier pass so that a child is never listened
		// to twice.
		_unsubscribeToNode();

		bool _success = true;

		for (int i = 0; i < _nodes.Count; i++)
		{
			_nodeResult = AINODE_RESULT.ONGOING;
			_nodes[i].Index = i;
			_nodes[i].AINodeCompleted += _onNodeComplete;
			_listeningToNode = _nodes[i];

			// Waiting for the child coroutine is not enough on its own, because the result arrives
			// through the completion event, which the loop below waits for.
			yield return _nodes[i].StartCoroutine("Execute");

			while(_nodeResult == AINODE_RESULT.ONGOING)
				yield return null;

			if (_nodeResult != AINODE_RESULT.SUCESS)
			{
				_success = false;
				break;
			}
		}

		_unsubscribeToNode();

		// The retry delay applies only after a failed pass; a successful pass goes straight to the
		// loop check.
		if (_success == false && RetryDelay > 0f)
		{
			yield return new WaitForSeconds(RetryDelay);
		}

		// _doLoop may start Execute again, so each repeat nests one more coroutine.
		yield return StartCoroutine("_doLoop");
		
		yield return null;
	}

	//---------------------------------------------------------------------------------------------------

	private void _exit()
	{
		// Resetting the counter makes the next _doLoop compute a new target, and the higher
		// execute count raises that target.
		_curLoopCount = 0;
		_executeCount++;
	}

	//---------------------------------------------------------------------------------------------------

	protected IEnumerator _doLoop()
	{
		// Example: Loop 3, LoopIncrement 2, _executeCount 2, MaxLoopIncrement 3 gives 3 + min(3,
		// 4) = 6, plus Random.Range(MinVarIncrement, MaxVarIncrement).
		if (_curLoopCount <= 0)
		{
			_targetLoopCount = Mathf.Max(0, Loop + Mathf.Min(MaxLoopIncrement, _executeCount * LoopIncrement)) + Random.Range(MinVarIncrement, MaxVarIncrement);
		}

		_curLoopCount++;

		// The counter is raised before this check, so a target of 3 completes after three passes
		// of Execute.
		if (Loop <= 0 || _curLoopCount >= _targetLoopCount)
		{
			if(Loop > 0)
				Debug.Log("Completed: " + this + " [" + GetInstanceID() + "][" + _nodeResult + "]");

			_exit();
			// Only the last pass's result counts, and any result other than SUCESS is reported as
			// FAILED.
			_raiseNodeComplete(_nodeResult == AINODE_RESULT.SUCESS ? AINODE_RESULT.SUCESS : AINODE_RESULT.FAILED);
		}
		else
		{
			if (Loop > 0)
				Debug.Log("LOOP " + this + " [" + GetInstanceID() + "] [" + _curLoopCount + "/" + _targetLoopCount + "]");

			if(RandomLoopDelay || LoopDelay > 0f)
			{
				float delay = RandomLoopDelay ? Random.Range(MinLoopDelay, MaxLoopDelay) : LoopDelay;
				yield return new WaitForSeconds(delay);
			}

			yield return StartCoroutine("Execute");
		}

		yield break;
	}

	//---------------------------------------------------------------------------------------------------

	protected void _onNodeComplete(AINodes sender, AINODE_RESULT result)
	{
		// Ignores completion events from any child other than the one currently being waited on.
		if(Equals(_listeningToNode, sender))
		{
			_unsubscribeToNode();
			_nodeResult = result;
		}
	}

	//---------------------------------------------------------------------------------------------------

	private void _unsubscribeToNode()
	{
		if( _listeningToNode != null )
			_listeningToNode.AINodeCompleted -= _onNodeComplete;

		_listeningToNode = null;
	}
}
