// Stand-in for the OneSignal push SDK (not the real SDK): records the call in SdkCalls.Log; no notification ever arrives.
using System.Collections.Generic;

public static class OneSignal
{
	public delegate void NotificationReceived(string message, Dictionary<string, object> additionalData, bool isActive);

	public static void Init(string appId, string googleProjectNumber, NotificationReceived notificationReceived)
	{
		SdkCalls.Record("OneSignal", "Init", appId, googleProjectNumber);
	}
}
