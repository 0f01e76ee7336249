/*
 * Tweens a Vector3 property, named by TweenPropertyName, on each listed transform toward EndVal.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using System.Collections.Generic;

public class UITweenVector3 : UITween {
	
	public Vector3 StartVal;
	public Vector3 EndVal;
	
	public List<Transform> TweenObj = new List<Transform>();
	
	public UITweenVector3 ()
	{
		
	}
	
	protected override void _formSequence ()
	{
		_seq = new Sequence();
		_seq.loops = NumberOfLoops;
		_seq.loopType = Loop;
		_seq.autoKillOnComplete = KillOnComplete;
		
		for(int i = 0; i < TweenObj.Count; i ++)
		{
			// All the tweens start together after Delay, and each one calls _tweenDone when it
			// completes.
			_seq.Insert(Delay, HOTween.To(TweenObj[i] as object, Duration, new TweenParms().Prop(TweenPropertyName, EndVal).OnUpdate(new TweenDelegate.TweenCallback(_tweenUpdate)).OnComplete(new TweenDelegate.TweenCallback(_tweenDone)).Ease(EaseType)));
		}			
	}	
}
