// Stand-in for the MAT (Mobile App Tracking) SDK (not the real SDK): records each call in SdkCalls.Log and does nothing else.
namespace MATSDK
{
	public class MATEvent
	{
		private readonly string name;
		public string attribute1;
		public string currencyCode;
		public string contentType;
		public double revenue;

		public MATEvent(string name)
		{
			this.name = name;
		}

		public override string ToString()
		{
			return "MATEvent " + name + " attribute1=" + attribute1 + " currencyCode=" + currencyCode +
				" contentType=" + contentType + " revenue=" + revenue.ToString(System.Globalization.CultureInfo.InvariantCulture);
		}
	}

	/// <summary>
	/// The SDK passes these calls to its native tracker, but this stub only records them.
	/// </summary>
	public static class MATBinding
	{
		public static void Init(string advertiserId, string conversionKey)
		{
			SdkCalls.Record("MATBinding", "Init", advertiserId, conversionKey);
		}

		public static void MeasureSession()
		{
			SdkCalls.Record("MATBinding", "MeasureSession");
		}

		public static void SetUserId(string userId)
		{
			SdkCalls.Record("MATBinding", "SetUserId", userId);
		}

		public static void SetFacebookUserId(string facebookUserId)
		{
			SdkCalls.Record("MATBinding", "SetFacebookUserId", facebookUserId);
		}

		public static void MeasureEvent(MATEvent matEvent)
		{
			SdkCalls.Record("MATBinding", "MeasureEvent", matEvent);
		}
	}
}
