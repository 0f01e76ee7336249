using UnityEngine;

/// <summary>
/// Like UIRaiseEvent, for events about one thing (a hero, a player, a user): the listener reacts
/// only when both the event ID and the uid match.
/// </summary>
public static class UIRaiseEventByUID
{
	public delegate void ActionEventByUIDHandler(int id, long uid, GameObject owner);
	public delegate void ActionEventByUIDParmHandler(int id, long uid, object parm, GameObject owner);

	public static event ActionEventByUIDHandler ActionEventByUID;
	public static event ActionEventByUIDParmHandler ActionEventByUIDParm;

	public static void RaiseEventByUID(int id, long uid, GameObject owner = null)
	{
		if (ActionEventByUID != null)
			ActionEventByUID(id, uid, owner);
	}

	/// <summary>
	/// Listeners hand parm on as their output parameter.
	/// </summary>
	public static void RaiseEventByUID(int id, long uid, object parm, GameObject owner)
	{
		if (ActionEventByUIDParm != null)
			ActionEventByUIDParm(id, uid, parm, owner);
	}
}
