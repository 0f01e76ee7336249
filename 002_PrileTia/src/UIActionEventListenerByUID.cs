/*
 * Listens for UID-tagged action events and runs OnEventDelegateList only when both the id equals
 * ID and the uid equals _uid, with the base class's owner filter.
 */
using UnityEngine;

public class UIActionEventListenerByUID : UIActionEventListener
{
	public int UID; //ID to listen to
	public string UIDKey = "UID";
	
	private long _uid;

	protected override void _onAwake()
	{
		_uid = UID;
	}
	
	/// <summary>
	/// _uid falls back to 0 when parm is not a DATASET or lacks UIDKey, replacing the inspector
	/// value copied in _onAwake; e.g. {"UID": 42} gives 42.
	/// </summary>
	protected override bool _onInit(object parm)
	{
		_uid = 0;
		
		if (parm is DATASET)
		{
			DATASET parmDict = (DATASET)parm;
			
			if (parmDict.ContainsKey(UIDKey))
			{
				_uid = System.Convert.ToInt64(parmDict[UIDKey]);
			}
		}
		
		return true;
	}
	
	private void _onActionEvent(int id,
								long uid,
								GameObject owner)
	{
		if (id == ID && uid == _uid)
		{
			if (owner == null || owner == Owner)
			{
				UIEventDelegate.Execute(OnEventDelegateList);
			}
		}
	}
	
	private void _onActionEventParm(int id,
									long uid,
									object parm,
									GameObject owner)
	{
		if (id == ID && uid == _uid)
		{
			if (owner == null || owner == Owner)
			{
				OutputParameter = parm;
				UIEventDelegate.Execute(OnEventDelegateList);
			}
		}
	}
	
	/// <summary>
	/// These overrides replace the base subscriptions entirely, so the UIRaiseEvent handlers and
	/// the _onStartListen/_onStopListen hooks are never used by this class.
	/// </summary>
	public override void StartListen()
	{
		if (!_isListening)
		{
			UIRaiseEventByUID.ActionEventByUID += _onActionEvent;
			UIRaiseEventByUID.ActionEventByUIDParm += _onActionEventParm;
			_isListening = true;
		}
	}
	
	public override void StopListen()
	{
		if (_isListening)
		{
			UIRaiseEventByUID.ActionEventByUID -= _onActionEvent;
			UIRaiseEventByUID.ActionEventByUIDParm -= _onActionEventParm;
			_isListening = false;
		}
	}
}
