/// <summary>
/// Callback taking the result, the payload and the parameter given when it was registered.
/// </summary>
public delegate void GameClientMgrCallback(PrileTia.Endgods.Net.Result.ServerResult result, object obj, object callbackParam);

/// <summary>
/// Pairs a callback with the argument meant to be passed to it.
/// </summary>
public struct CallbackObj
{
	public GameClientMgrCallback callback;
	public object callbackParam;
	public CallbackObj(GameClientMgrCallback _callback, object _callbackParam = null)
	{
		callback = _callback;
		callbackParam = _callbackParam;
	}
}
