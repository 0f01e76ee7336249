/*
 * Tweens a UISlider's property, named by TweenPropertyName, from StartVal to EndVal; both values
 * can come from an Init DATASET.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class UITweenSlider : UITween {
	
	public float StartVal;
	public float EndVal;
	public UISlider SliderObj;
	
	public UITweenSlider ()
	{		
	}

	protected override void _formSequence ()
	{	
		_seq = new Sequence();
		_seq.loops = NumberOfLoops;
		_seq.loopType = Loop;
		_seq.autoKillOnComplete = KillOnComplete;
		
		// The slider jumps to StartVal when the sequence is built, not when it starts playing.
		SliderObj.value = StartVal;
		// No OnUpdate is set, so _tweenUpdate is never called for this tween.
		_seq.Insert(Delay, HOTween.To(SliderObj as object, Duration, new TweenParms().Prop(TweenPropertyName, EndVal).OnComplete(new TweenDelegate.TweenCallback(_tweenDone)).Ease(EaseType)));
	}	

	protected override bool _onInit (object parm)
	{		
		if(!base._onInit(parm))
			return false;
		
		DATASET d = null;
		
		if(parm != null && parm is DATASET)
		{		
			d = (DATASET)parm;
			
			if(d.ContainsKey("startval"))
			{
				StartVal = float.Parse(d["startval"].ToString());	
			}	
			
			if(d.ContainsKey("endval"))
			{
				EndVal = float.Parse(d["endval"].ToString());	
			}	
			
			OutputParameter = d;
		}

		return true;
	}
}
