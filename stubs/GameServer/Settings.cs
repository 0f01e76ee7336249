// Stand-in for the game's servers (not the real server): its settings, read from server.settings.json.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Domain.Enum;

namespace GameServer
{
	/// <summary>
	/// Everything a test may want to change: addresses, the content the CDN hands out, what a new
	/// player starts with and the game's rules that the shipped data does not hold.
	/// </summary>
	public class Settings
	{
		/// <summary>The address every part binds to.</summary>
		public string Host = "127.0.0.1";
		/// <summary>The client's Resources folder, relative to the settings file.</summary>
		public string Resources = "../../002_PrileTia/Resources";
		public PortSettings Ports = new PortSettings();
		/// <summary>The game server's "host:port" handed to the players of a match; empty: Host and Ports.Game.</summary>
		public string GameServerAddress = "";
		public ContentSettings Content = new ContentSettings();
		public NewPlayerSettings NewPlayer = new NewPlayerSettings();
		/// <summary>The first UId handed out.</summary>
		public long FirstUId = 100001;
		/// <summary>Total faction exp needed for level 2, 3, ...; level 1 needs nothing.</summary>
		public List<int> LevelExp = new List<int>();
		public BattleSettings Battle = new BattleSettings();
		public RewardSettings PvpReward = new RewardSettings();
		/// <summary>The wheel of the PvP spin: one is won, the rest are shown as missed.</summary>
		public List<Chest> SpinPrizes = new List<Chest>();
		/// <summary>Community goals that players donate to.</summary>
		public List<DonationReward> Donations = new List<DonationReward>();
		public TeamSettings Team = new TeamSettings();
		public int BossTriesPerDay = 3;
		/// <summary>Data files the client does not list in repo.config, by name, relative to Resources.</summary>
		public Dictionary<string, string> DataFiles = new Dictionary<string, string>();
		/// <summary>Print every request and answer.</summary>
		public bool Verbose = false;

		/// <summary>The folder the relative paths start from.</summary>
		[JsonIgnore]
		public string BaseDirectory = ".";

		public string ResourcesPath
		{
			get { return Path.GetFullPath(Path.Combine(BaseDirectory, Resources)); }
		}

		public string GameServerHost
		{
			get { return string.IsNullOrEmpty(GameServerAddress) ? Host + ":" + Ports.Game : GameServerAddress; }
		}

		public static Settings Load(string file)
		{
			Settings settings = JsonConvert.DeserializeObject<Settings>(File.ReadAllText(file));
			settings.BaseDirectory = Path.GetDirectoryName(Path.GetFullPath(file));
			return settings;
		}
	}

	public class PortSettings
	{
		/// <summary>The CDN (GET) and the account web API (POST), on one HTTP listener.</summary>
		public int Web = 8080;
		public int Leaderboard = 8081;
		public int Lobby = 5055;
		public int Game = 5056;
		public int Chat = 5222;
	}

	public class ContentSettings
	{
		/// <summary>endgods_server.txt: server_active and, when not empty, message.</summary>
		public bool ServerActive = true;
		public string Message = "";
		/// <summary>The build in endgods_bundle.txt: higher than the client's means the client is outdated.</summary>
		public int Build = 1;
		/// <summary>The build in endgods_bundle_unreleased.txt, which a newer client reads.</summary>
		public int UnreleasedBuild = 2;
		/// <summary>The [version=N] of the bundle lists.</summary>
		public int BundleVersion = 1;
		/// <summary>endgods_vid.txt: video name and version; each is served as name + ".ogg".</summary>
		public Dictionary<string, int> Videos = new Dictionary<string, int>();
		/// <summary>The game.config asset of the GameConfig bundle ("@config").</summary>
		public string GameConfig = "";
		public List<BundleSettings> Bundles = new List<BundleSettings>();
	}

	public class BundleSettings
	{
		public string Name;
		public int Version = 1;
		public bool LoadOnStart;
		/// <summary>
		/// What the zip holds, each entry under its file name: a file or a folder (all its files)
		/// under Resources, "@repo" for every file repo.config names, "@config" for game.config.
		/// </summary>
		public List<string> Files = new List<string>();
	}

	public class NewPlayerSettings
	{
		public int Gold = 1000;
		public int Gem = 100;
		/// <summary>Heroes bought and unlocked from the start.</summary>
		public List<int> Heroes = new List<int>();
		public List<int> Portraits = new List<int>();
		public int AvatarId = 0;
		public int Portrait = 0;
	}

	public class BattleSettings
	{
		public int Health = 1000;
		public int Mana = 100;
		public int ManaRegen = 2;
		/// <summary>Simulation step of the game server, in milliseconds.</summary>
		public int TickMs = 50;
		/// <summary>Drop a match that has not started this many seconds after it was made.</summary>
		public int StartTimeout = 120;
	}

	public class RewardSettings
	{
		public int WinGold = 100;
		public int WinExp = 50;
		public int LoseGold = 20;
		public int LoseExp = 10;
	}

	public class TeamSettings
	{
		public int CreateGold = 500;
		public int MaxMembers = 4;
	}
}
