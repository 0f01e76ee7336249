// Stand-in for the AppsFlyer SDK (not the real SDK): records each call in SdkCalls.Log and does nothing else.
using System.Collections.Generic;

public static class AppsFlyer
{
	public static void setAppsFlyerKey(string key)
	{
		SdkCalls.Record("AppsFlyer", "setAppsFlyerKey", key);
	}

	public static void setAppID(string appId)
	{
		SdkCalls.Record("AppsFlyer", "setAppID", appId);
	}

	public static void trackAppLaunch()
	{
		SdkCalls.Record("AppsFlyer", "trackAppLaunch");
	}

	public static void setCustomerUserID(string customerUserId)
	{
		SdkCalls.Record("AppsFlyer", "setCustomerUserID", customerUserId);
	}

	public static void trackEvent(string eventName, string eventValue)
	{
		SdkCalls.Record("AppsFlyer", "trackEvent", eventName, eventValue);
	}

	public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
	{
		SdkCalls.Record("AppsFlyer", "trackRichEvent", eventName, eventValues);
	}
}
