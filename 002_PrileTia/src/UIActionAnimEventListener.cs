using UnityEngine;
using System.Collections.Generic;

public class UIActionAnimEventListener : UINode
{
	public AnimEventListener AnimEventListener; //Listen to this animation object.
	public bool ListenToAll; //Listen to any animation events.
	
	//-------------------------------
	// anim event Start
	//-------------------------------
	public bool ListenToAnimStart; //Listen to animation start event.
	public string AnimStartName; //Frame event name for animation start
	[HideInInspector]
	public List<UIEventDelegate> OnAnimStartEventDelegateList = new List<UIEventDelegate>(); //Delegate list that raised when AnimataiionStart is called.

	//-------------------------------
	// anim event End
	//-------------------------------
	public bool ListenToAnimEnd; //Listen to animation end event.
	public string AnimEndName; //Frame event name for animation end.
	[HideInInspector]
	public List<UIEventDelegate> OnAnimEndEventDelegateList = new List<UIEventDelegate>(); //Delegate list that raised when AnimationEnd is called.
	
	//-------------------------------
	// cam shake event
	//-------------------------------
	public bool ListenToCamShake; //Listen to camshake event.
	[HideInInspector]
	public List<UIEventDelegate> OnCamShakeEventDelegateList = new List<UIEventDelegate>(); //Delegate list that raised when CameraShake is called.

	//-------------------------------
	// anim sound event
	//-------------------------------
	public bool ListenToAnimSound; //Listen to animation sound event.
	public bool StartListenOnEnable = true;
	public List<string> AnimSoundName = new List<string>(); //The frame event name list for cam sound, if AnimInstance, then set the name to play animation name, then when the animation is played, listen to it.
	[HideInInspector]
	public List<UIEventDelegate> OnAnimSoundEventDelegateList = new List<UIEventDelegate>(); //Delegate list that raised when AnimationSound is called.

	bool _listeningToAnimStart;
	bool _listeningToAnimEnd;
	bool _listeningToCamShake;
	bool _listeningToAnimSound;
	
	protected override void _onEnable()
	{
		if (StartListenOnEnable)
		{
			StartListen();
		}
	}

	protected override void _onDisable()
	{
		StopListen();
	}

	protected override void _onDestroy()
	{
		StopListen();
	}

	public void StartListen()
	{
		// With ListenToAll and no AnimEventListener assigned, the subscriptions below would hit a
		// null reference.
		if (ListenToAll || AnimEventListener != null)
		{
			if (ListenToAnimStart)
			{
				AnimEventListener.AnimStartEvent += _animStartEvent;
				_listeningToAnimStart = true;
			}

			if (ListenToAnimEnd)
			{
				AnimEventListener.AnimEndEvent += _animEndEvent;
				_listeningToAnimEnd = true;
			}

			if (ListenToCamShake)
			{
				AnimEventListener.AnimCamShakeEvent += _camShakeEvent;
				_listeningToCamShake = true;
			}

			if (ListenToAnimSound)
			{
				AnimEventListener.AnimSoundEvent += _animSoundEvent;
				_listeningToAnimSound = true;
			}
		}
	}
	
	public void StopListen()
	{
		// Flags are never cleared, so a later StopListen unsubscribes again, which does nothing
		// for a handler no longer attached.
		if (_listeningToAnimStart)
		{
			AnimEventListener.AnimStartEvent -= _animStartEvent;
		}
		if (_listeningToAnimEnd)
		{
			AnimEventListener.AnimEndEvent -= _animEndEvent;
		}
		if (_listeningToCamShake)
		{
			AnimEventListener.AnimCamShakeEvent -= _camShakeEvent;
		}
		if (_listeningToAnimSound)
		{
			AnimEventListener.AnimSoundEvent -= _animSoundEvent;
		}
	}

	private void _animStartEvent(AnimEventListener sender, object parm)
	{
		// Unless ListenToAll is set, events from other listeners are dropped.
		if (!ListenToAll && sender != AnimEventListener)
		{
			return;
		}

		// The parameter must be a string animation name, or the cast throws.
		string animName = (string)parm;
		
		if (!string.IsNullOrEmpty(AnimStartName) && AnimStartName == animName)
		{
			DATASET outDict = new DATASET();

			outDict.Add("animname", animName);
			
			OutputParameter = outDict;
			
			UIEventDelegate.Execute(OnAnimStartEventDelegateList);
		}
	}
	
	private void _animEndEvent(AnimEventListener sender, object parm)
	{
		if (!ListenToAll && sender != AnimEventListener)
		{
			return;
		}

		string animName = (string)parm;
		
		if (!string.IsNullOrEmpty(AnimEndName) && AnimEndName == animName)
		{
			DATASET outDict = new DATASET();

			outDict.Add("animname", animName);
			
			OutputParameter = outDict;

			UIEventDelegate.Execute(OnAnimEndEventDelegateList);
		}
	}

	private void _animSoundEvent(AnimEventListener sender, object parm)
	{
		if (!ListenToAll && sender != AnimEventListener)
		{
			return;
		}

		string animName = (string)parm;
		
		// Several frame event names can share one sound delegate list.
		if (AnimSoundName.Count > 0 && 
			AnimSoundName.Contains(animName))
		{
			DATASET outDict = new DATASET();

			outDict.Add("animname", animName);
			
			OutputParameter = outDict;

			UIEventDelegate.Execute(OnAnimSoundEventDelegateList);
		}
	}

	private void _camShakeEvent(AnimEventListener sender, object parm)
	{
		if (!ListenToAll && sender != AnimEventListener)
		{
			return;
		}
		
		// Intensity and decay are set only with at least two array elements; otherwise delegates
		// still run with the previous OutputParameter.
		if (parm != null && parm is object[])
		{
			object[] parmArray = (object[])parm;
			
			if (parmArray.Length > 1)
			{
				DATASET outDict = new DATASET();
				
				outDict.Add("intensity", System.Convert.ToSingle(parmArray[0]));
				outDict.Add("decay", System.Convert.ToSingle(parmArray[1]));
				
				OutputParameter = outDict;
			}
		}

		UIEventDelegate.Execute(OnCamShakeEventDelegateList);
	}
}
