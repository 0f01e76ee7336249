/*
 * Tweens one named property (TweenPropertyName) on each listed Light toward EndVal; all the tweens
 * run in parallel after Delay.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using System.Collections.Generic;


public class UITweenLight : UITween {
	
	public float StartVal;
	public float EndVal;
	
	public List<Light> TweenObj = new List<Light>();
	
	public UITweenLight ()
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
			// Each light gets its own tween at the same start time, so _tweenDone runs once for
			// each light that completes.
			_seq.Insert(Delay, HOTween.To(TweenObj[i] as object, Duration, new TweenParms().Prop(TweenPropertyName, EndVal).OnUpdate(new TweenDelegate.TweenCallback(_tweenUpdate)).OnComplete(new TweenDelegate.TweenCallback(_tweenDone)).Ease(EaseType)));
		}			
	}
}
