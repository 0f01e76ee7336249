/// <summary>
/// Callback taking one untyped argument.
/// </summary>
public delegate void GameClientMgrCallback(object obj);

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
