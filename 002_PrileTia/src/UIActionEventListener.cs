/*
 * Connects a UI node to action events raised through UIRaiseEvent. When an event's id equals ID
 * and its owner is null or this node's Owner, OnEventDelegateList runs, and the parameter variant
 * first stores its payload in OutputParameter. The _isListening flag keeps each handler subscribed
 * once, and enable, disable and destroy drive StartListen and StopListen.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIActionEventListener : UINode
{
	public int ID; //ID to listen to
	[HideInInspector]
	public List<UIEventDelegate> OnEventDelegateList = new List<UIEventDelegate>(); //Delegate list that raised when receives the event.
	public bool StartListenOnEnable = true;
	public bool StopListenOnEvent; //Stop listen when receives the event.

	protected bool _isListening;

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

	protected void _onActionEvent(int id,
								  GameObject owner)
	{
		if (id == ID)
		{
			if (owner == null || owner == Owner)
			{
				UIEventDelegate.Execute(OnEventDelegateList);
				
				// Unsubscribing here ends listening after the first match, so later events with
				// this ID are ignored until StartListen runs again.
				if (StopListenOnEvent) { StopListen(); }
			}
		}
	}

	protected void _onActionEventWithParm(int id,
								  		  object parm,
								  		  GameObject owner)
	{
		if (id == ID)
		{
			if (owner == null || owner == Owner)
			{
				OutputParameter = parm;
				UIEventDelegate.Execute(OnEventDelegateList);
				
				if (StopListenOnEvent) { StopListen(); }
			}
		}
	}
	
	public virtual void StartListen()
	{
		if (!_isListening)
		{
			// The subclass hook runs before the handlers are attached, just as _onStopListen runs
			// before they are removed.
			_onStartListen();
			
			UIRaiseEvent.ActionEvent += _onActionEvent;
			UIRaiseEvent.ActionEventWithParm += _onActionEventWithParm;
			_isListening = true;
		}
	}
	
	public virtual void StopListen()
	{
		if (_isListening)
		{
			_onStopListen();
			
			UIRaiseEvent.ActionEvent -= _onActionEvent;
			UIRaiseEvent.ActionEventWithParm -= _onActionEventWithParm;
			_isListening = false;
		}
	}

	protected virtual void _onStartListen()
	{
	}

	protected virtual void _onStopListen()
	{
	}
}
