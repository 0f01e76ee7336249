// Stand-in for the GameAnalytics Unity SDK (not the real SDK): records each call in SdkCalls.Log and does nothing else.
namespace GameAnalyticsSDK
{
	public class Settings
	{
		/// <summary>The build name per platform (one platform here).</summary>
		public string[] Build = new string[1];

		public void SetCustomUserID(string customId)
		{
			SdkCalls.Record("GameAnalytics.SettingsGA", "SetCustomUserID", customId);
		}
	}

	public static class GA_Error
	{
		/// <summary>
		/// The SDK's severity enum also has Undefined, Debug, Info, Warning and Critical, but this
		/// stub has only the Error value.
		/// </summary>
		public enum GAErrorSeverity
		{
			GAErrorSeverityError
		}
	}

	public static class GA_Resource
	{
		public enum GAResourceFlowType
		{
			GAResourceFlowTypeSource,
			GAResourceFlowTypeSink
		}
	}

	public static class GA_Progression
	{
		public enum GAProgressionStatus
		{
			GAProgressionStatusStart,
			GAProgressionStatusComplete,
			GAProgressionStatusFail
		}
	}

	public static class GA_Design
	{
		public static void NewEvent(string eventName)
		{
			SdkCalls.Record("GA_Design", "NewEvent", eventName);
		}

		public static void NewEvent(string eventName, float eventValue)
		{
			SdkCalls.Record("GA_Design", "NewEvent", eventName, eventValue);
		}
	}

	/// <summary>
	/// The SDK queues these events and sends them to the GameAnalytics service, but this stub only
	/// records each call.
	/// </summary>
	public static class GameAnalytics
	{
		private static readonly Settings settings = new Settings();

		public static Settings SettingsGA
		{
			get { return settings; }
		}

		public static void NewErrorEvent(GA_Error.GAErrorSeverity severity, string message)
		{
			SdkCalls.Record("GameAnalytics", "NewErrorEvent", severity, message);
		}

		public static void SetCustomDimension01(string dimension)
		{
			SdkCalls.Record("GameAnalytics", "SetCustomDimension01", dimension);
		}

		public static void SetCustomDimension02(string dimension)
		{
			SdkCalls.Record("GameAnalytics", "SetCustomDimension02", dimension);
		}

		public static void SetFacebookId(string facebookId)
		{
			SdkCalls.Record("GameAnalytics", "SetFacebookId", facebookId);
		}

		public static void NewDesignEvent(string eventName)
		{
			SdkCalls.Record("GameAnalytics", "NewDesignEvent", eventName);
		}

		public static void NewResourceEvent(GA_Resource.GAResourceFlowType flowType, string currency, float amount, string itemType, string itemId)
		{
			SdkCalls.Record("GameAnalytics", "NewResourceEvent", flowType, currency, amount, itemType, itemId);
		}

		public static void NewProgressionEvent(GA_Progression.GAProgressionStatus status, string progression01, string progression02, string progression03)
		{
			SdkCalls.Record("GameAnalytics", "NewProgressionEvent", status, progression01, progression02, progression03);
		}

		public static void NewProgressionEvent(GA_Progression.GAProgressionStatus status, string progression01, string progression02, string progression03, int score)
		{
			SdkCalls.Record("GameAnalytics", "NewProgressionEvent", status, progression01, progression02, progression03, score);
		}

		public static void NewBusinessEvent(string currency, int amount, string itemType, string itemId, string cartType)
		{
			SdkCalls.Record("GameAnalytics", "NewBusinessEvent", currency, amount, itemType, itemId, cartType);
		}
	}
}
