// Stand-in for the MatriX XMPP library (not the real SDK): LicenseManager only records the key it is given.
// The key is never checked against anything.
namespace Matrix.License
{
	public static class LicenseManager
	{
		private static string license;

		public static void SetLicense(string licenseKey)
		{
			license = licenseKey;
		}
	}
}
