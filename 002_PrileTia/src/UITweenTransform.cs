/*
 * Moves and/or rotates every listed object to each target in turn. Each target is one leg with its
 * own new sequence, lasting Duration divided by the number of targets. _tweenEnd counts
 * completions so the next leg starts only after every tween of the current leg is done.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using System.Collections.Generic;

public class UITweenTransform : UITween
{
	public List<Transform> TweenTargets = new List<Transform>();
	public List<Transform> TweenObj = new List<Transform>();
	
	public bool TweenPosition = true;	
	public bool TweenRotation = false;

	public bool LocalSpace = true;
	
	private int _targetIndex;
	private float _duration;
	private int _pendingTweens;

	/// <summary>
	/// Rebuilds the sequence from the first target, so a replay starts the whole path again.
	/// </summary>
	public override void ResetTween ()
	{			
		EndTween();
		_formSequence();		
	}
	
	protected override void _formSequence ()
	{		
		// Example: Duration 2 with 4 targets gives 0.5 seconds per leg.
		_duration = Duration / TweenTargets.Count;
		_targetIndex = 0;
		_initSeq();
	}

	protected void _initSeq()
	{
		_seq = new Sequence();
		_seq.loops = NumberOfLoops;
		_seq.loopType = Loop;
		_seq.autoKillOnComplete = KillOnComplete;
		// Example: 3 objects with both position and rotation on need 6 completions before the next
		// target.
		_pendingTweens = TweenObj.Count * ((this.TweenPosition ? 1 : 0) + (this.TweenRotation ? 1 : 0));
		
		for(int i = 0; i < TweenObj.Count; i ++)
		{
			if(this.TweenPosition)
				_seq.Insert(Delay, HOTween.To(TweenObj[i], _duration, new TweenParms().Prop(LocalSpace ? "localPosition" : "position", LocalSpace ? TweenTargets[_targetIndex].localPosition : TweenTargets[_targetIndex].position).OnUpdate(new TweenDelegate.TweenCallback(_tweenUpdate)).OnComplete(new TweenDelegate.TweenCallback(_tweenEnd)).Ease(EaseType)));	
			
			if(this.TweenRotation)
				_seq.Insert(Delay, HOTween.To(TweenObj[i], _duration, new TweenParms().Prop(LocalSpace ? "localRotation" : "rotation", LocalSpace ? TweenTargets[_targetIndex].localRotation : TweenTargets[_targetIndex].rotation).OnUpdate(new TweenDelegate.TweenCallback(_tweenUpdate)).OnComplete(new TweenDelegate.TweenCallback(_tweenEnd)).Ease(EaseType)));	
		}		
	}
	
	/// <summary>
	/// Each completed leg builds the next sequence; _tweenDone runs only after the last target.
	/// With several objects, the index advances once every tween of the leg has completed.
	/// </summary>
	protected void _tweenEnd()
	{
		if(--_pendingTweens > 0)
			return;
		
		_targetIndex ++;
		
		if(_targetIndex < TweenTargets.Count)
		{
			_initSeq();
			return;
		}
		
		_tweenDone();
	}	
}
