/*
 * Rotates every listed transform about Axis. It tweens this component's own _rotation field from
 * StartVal to EndVal and applies that angle in _onUpdate. StartVal and EndVal can be overridden by
 * "startval" and "endval" keys in an Init DATASET.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using System.Collections.Generic;

public class UITweenRotation : UITween {
		
	public Vector3 Axis;
	public float StartVal;
	public float EndVal;	
	
	[HideInInspector]	
	public float _rotation;
	
	public List<Transform> TweenObj = new List<Transform>();	
	
	public UITweenRotation ()
	{
		
	}
	
	public override void ResetTween ()
	{			
		EndTween();
		_formSequence();		
	}
	
	protected override void _formSequence ()
	{
		_seq = new Sequence();
		_seq.loops = NumberOfLoops;
		_seq.loopType = Loop;
		_seq.autoKillOnComplete = KillOnComplete;
		
		_seq.Insert(Delay, HOTween.To(this as object, Duration, new TweenParms().Prop("_rotation", EndVal).OnUpdate(new TweenDelegate.TweenCallback(_onUpdate)).OnComplete(new TweenDelegate.TweenCallback(_tweenDone)).Ease(EaseType)));									
	}

	protected override void _onUpdate ()
	{		
		for(int i = 0; i < TweenObj.Count; i ++)
		{
			// The axis scales the angle: Axis (0,0,1) with _rotation 90 gives 90 degrees about z;
			// with a non-unit axis, the angle on each component is scaled.
			TweenObj[i].localRotation = Quaternion.Euler(Axis * _rotation);			
		}
		
		_tweenUpdate();
	}
	
	protected override void _onStartTween ()
	{
		_rotation = StartVal;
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
				// float.Parse throws on text that is not a number.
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
