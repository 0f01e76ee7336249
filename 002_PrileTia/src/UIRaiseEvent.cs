using UnityEngine;

/// <summary>
/// Broadcasts UI events by number. Every UIActionEventListener hears every event and reacts to its
/// own ID; an owner narrows an event to the listeners whose Owner is that object.
/// </summary>
public static class UIRaiseEvent
{
	public delegate void ActionEventHandler(int id, GameObject owner);
	public delegate void ActionEventWithParmHandler(int id, object parm, GameObject owner);

	public static event ActionEventHandler ActionEvent;
	public static event ActionEventWithParmHandler ActionEventWithParm;

	/// <summary>
	/// A null owner reaches every listener of the ID.
	/// </summary>
	public static void RaiseEventByID(int id, GameObject owner = null)
	{
		if (ActionEvent != null)
			ActionEvent(id, owner);
	}

	/// <summary>
	/// Listeners hand parm on as their output parameter.
	/// </summary>
	public static void RaiseEventByIDParm(int id, object parm, GameObject owner = null)
	{
		if (ActionEventWithParm != null)
			ActionEventWithParm(id, parm, owner);
	}
}
