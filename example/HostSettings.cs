// The host's part: the values a scene's inspector would hold for the servers, read from the game's own
// local.game.config (the *_ADDRESS keys), so that no address is written in code.
using System.Collections.Generic;
using UnityEngine;

namespace PrileTia.Example
{
	public class HostSettings
	{
		public string WebServerAddress;
		public string LeaderboardServerAddress;
		public string PhotonServerAddress;
		public string ChatServerAddress;
		public bool LoadFromBundle;

		public static HostSettings Load()
		{
			TextAsset config = Resources.Load("local.game.config") as TextAsset;
			Dictionary<string, string> values = new Dictionary<string, string>();
			foreach (string entry in config.text.Split(';'))
			{
				int eq = entry.IndexOf('=');
				if (eq > 0)
					values[entry.Substring(0, eq).Trim()] = entry.Substring(eq + 1).Trim();
			}
			HostSettings settings = new HostSettings();
			settings.WebServerAddress = Get(values, "WEB_SERVER_ADDRESS");
			settings.LeaderboardServerAddress = Get(values, "LEADERBOARD_SERVER_ADDRESS");
			settings.PhotonServerAddress = Get(values, "PHOTON_SERVER_ADDRESS");
			settings.ChatServerAddress = Get(values, "CHAT_SERVER_ADDRESS");
			settings.LoadFromBundle = Get(values, "LOAD_FROM_BUNDLE") == "true";
			return settings;
		}

		static string Get(Dictionary<string, string> values, string key)
		{
			string value;
			return values.TryGetValue(key, out value) ? value : null;
		}
	}
}
