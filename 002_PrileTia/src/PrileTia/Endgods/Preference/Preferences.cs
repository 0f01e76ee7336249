using UnityEngine;

namespace PrileTia.Endgods.Preference
{
	/// <summary>
	/// Saved login details and pending purchases, kept as strings in PlayerPrefs. Every change is
	/// saved at once, so a crash right after a login does not lose the stored credentials.
	/// </summary>
	public static class Preferences
	{
		/// <summary>
		/// An empty string when the key is not set.
		/// </summary>
		public static string Get(string key)
		{
			return PlayerPrefs.GetString(key);
		}

		public static void Set(string key, string value)
		{
			PlayerPrefs.SetString(key, value);
			PlayerPrefs.Save();
		}

		public static bool HasKey(string key)
		{
			return PlayerPrefs.HasKey(key);
		}

		public static void Delete(string key)
		{
			PlayerPrefs.DeleteKey(key);
			PlayerPrefs.Save();
		}
	}
}
