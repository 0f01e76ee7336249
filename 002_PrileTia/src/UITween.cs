using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using System.Collections.Generic;

/// <summary>
/// Base of the HOTween driven nodes. A subclass builds _seq in _formSequence from the settings
/// below and hooks _tweenUpdate and _tweenDone to its tweeners; this class plays, rewinds and
/// kills the sequence.
/// </summary>
public abstract class UITween : UIAction
{
	public float Delay = 0f;
	public float Duration = 1f;
	public EaseType EaseType = EaseType.Linear;
	public int NumberOfLoops = 1;
	public LoopType Loop = LoopType.Restart;
	public bool KillOnComplete = true;
	public string TweenPropertyName;

	[HideInInspector]
	public List<UIEventDelegate> TweenUpdateDelegateList = new List<UIEventDelegate>();
	[HideInInspector]
	public List<UIEventDelegate> TweenDoneDelegateList = new List<UIEventDelegate>();

	protected Sequence _seq;

	/// <summary>
	/// Builds the sequence only when there is none (first start, or after EndTween or a completed
	/// sequence that killed itself), so a sequence prepared by ResetTween is the one played.
	/// </summary>
	public void StartTween()
	{
		if (_seq == null)
		{
			_formSequence();
		}

		_onStartTween();

		// A subclass may leave _seq unset, for example with nothing to tween.
		if (_seq != null)
		{
			_seq.Restart();
		}
	}

	public void EndTween()
	{
		if (_seq != null)
		{
			_seq.Kill();
			_seq = null;
		}
	}

	/// <summary>
	/// Puts a kept sequence back to its start without playing it; subclasses rebuild instead.
	/// </summary>
	public virtual void ResetTween()
	{
		if (_seq != null)
		{
			_seq.Rewind();
		}
	}

	protected abstract void _formSequence();

	protected virtual void _onStartTween()
	{
	}

	protected void _tweenUpdate()
	{
		UIEventDelegate.Execute(TweenUpdateDelegateList);
	}

	/// <summary>
	/// Called by each tweener's completion, so a sequence over several objects reports once per
	/// object. A sequence that kills itself on completion is dropped so the next start rebuilds it.
	/// </summary>
	protected void _tweenDone()
	{
		if (KillOnComplete)
		{
			_seq = null;
		}

		UIEventDelegate.Execute(TweenDoneDelegateList);
	}

	protected override void _onDestroy()
	{
		EndTween();
	}
}
