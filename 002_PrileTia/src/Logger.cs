/// <summary>
/// The client's log, used by the network code. Every line goes to the Unity console through
/// UnityEngine.Debug: Debug and Info as logs, Warn as warnings, Error as errors.
/// </summary>
public static class Logger
{
	public static void Debug(object message)
	{
		UnityEngine.Debug.Log(message);
	}

	public static void DebugFormat(string format, params object[] args)
	{
		UnityEngine.Debug.Log(string.Format(format, args));
	}

	public static void Info(object message)
	{
		UnityEngine.Debug.Log(message);
	}

	public static void Warn(object message)
	{
		UnityEngine.Debug.LogWarning(message);
	}

	public static void WarnFormat(string format, params object[] args)
	{
		UnityEngine.Debug.LogWarning(string.Format(format, args));
	}

	public static void Error(object message)
	{
		UnityEngine.Debug.LogError(message);
	}

	public static void ErrorFormat(string format, params object[] args)
	{
		UnityEngine.Debug.LogError(string.Format(format, args));
	}
}
