// Stand-in for the game's servers (not the real server): the shipped data it answers from
// (002_PrileTia/Resources: repo.config, the DB text files, the maps).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Domain.Battle;
using PrileTia.Endgods.Domain.HeroInfo;
using PrileTia.Endgods.UserType;

namespace GameServer
{
	public class RepoEntry
	{
		public int Id;
		public string TypeName;
		public string Method;
		/// <summary>The Resources path as the client loads it, without extension.</summary>
		public string Path;
	}

	/// <summary>
	/// Reads the client's data once at start: the repo registry, the battle tables (as the battle
	/// library's classes), the repo rows the client shows prices and rooms from, and the maps.
	/// </summary>
	public class GameData
	{
		// RepoManager's ids of the client's tables.
		public const int LevelRepoID = 7;
		public const int HeroRepoID = 8;
		public const int PVPRoomRepoID = 10;
		public const int PortraitRepoID = 11;
		public const int SkinRepoID = 18;

		public readonly string Root;
		public readonly List<RepoEntry> Repos = new List<RepoEntry>();
		/// <summary>Every file under Resources, by relative path with '/'.</summary>
		public readonly List<string> Files = new List<string>();

		public Dictionary<int, HeroStats> Heroes = new Dictionary<int, HeroStats>();
		public Dictionary<int, ComboInfo> Combos = new Dictionary<int, ComboInfo>();
		public Dictionary<int, ProjectileStats> Projectiles = new Dictionary<int, ProjectileStats>();
		public Dictionary<int, TrapInfo> Traps = new Dictionary<int, TrapInfo>();
		public Dictionary<int, HeroUnlockConditions> UnlockConditions = new Dictionary<int, HeroUnlockConditions>();
		public Dictionary<int, IAPShopInfo> IAPShop = new Dictionary<int, IAPShopInfo>();
		public List<LevelInfo> Levels = new List<LevelInfo>();
		public List<BossInfo> Bosses = new List<BossInfo>();
		public List<AvatarInfo> Avatars = new List<AvatarInfo>();
		public List<FactionLevelReward> LevelRewards = new List<FactionLevelReward>();
		public List<RoomEntry> Rooms = new List<RoomEntry>();
		public List<HeroShopInfo> HeroShop = new List<HeroShopInfo>();
		public List<HeroPriceInfo> HeroPrices = new List<HeroPriceInfo>();
		public List<ItemPriceInfo> SkinPrices = new List<ItemPriceInfo>();
		public List<ItemPriceInfo> PortraitPrices = new List<ItemPriceInfo>();

		private readonly Settings _settings;

		public GameData(Settings settings)
		{
			_settings = settings;
			Root = settings.ResourcesPath;
			if (!Directory.Exists(Root))
			{
				throw new DirectoryNotFoundException("Resources folder not found: " + Root);
			}
			foreach (string file in Directory.GetFiles(Root, "*", SearchOption.AllDirectories))
			{
				if (!file.EndsWith(".meta"))
				{
					Files.Add(Path.GetRelativePath(Root, file).Replace('\\', '/'));
				}
			}
			Files.Sort(StringComparer.Ordinal);

			string registry = ReadText("repo.config");
			if (registry != null)
			{
				foreach (string entry in registry.Split(';'))
				{
					string[] fields = entry.Trim().Split(',');
					int id;
					if (fields.Length >= 4 && int.TryParse(fields[0].Trim(), out id))
					{
						Repos.Add(new RepoEntry() { Id = id, TypeName = fields[1].Trim(), Method = fields[2].Trim(), Path = fields[3].Trim() });
					}
				}
			}

			Heroes = Table<HeroStats>("HeroStats").ToDictionary(x => x.HeroId);
			Combos = Table<ComboInfo>("ComboInfo").ToDictionary(x => x.ComboId);
			Projectiles = Table<ProjectileStats>("ProjectileStats").ToDictionary(x => x.ProjectileId);
			Traps = Table<TrapInfo>("TrapInfo").ToDictionary(x => x.TrapId);
			UnlockConditions = Table<HeroUnlockConditions>("HeroUnlockConditions").ToDictionary(x => x.HeroId);
			IAPShop = Table<IAPShopInfo>("IAPShopInfo").ToDictionary(x => x.ItemId);
			Levels = Table<LevelInfo>("LevelInfo");
			Bosses = Table<BossInfo>("BossInfo");
			Avatars = Table<AvatarInfo>("AvatarInfo");
			LevelRewards = Table<FactionLevelReward>("FactionLevelReward");
			Rooms = Table<RoomEntry>("RoomEntry");
			if (Rooms.Count == 0)
			{
				// Without a room schedule every PvP room of the client's table is open all day.
				foreach (JObject row in Rows(PVPRoomRepoID))
				{
					Rooms.Add(new RoomEntry() { RoomTypeId = RowInt(row, "id"), OpenDuration = 24 * 60, NextOpenDuration = 24 * 60 });
				}
			}

			HeroShop = Table<HeroShopInfo>("HeroShopInfo");
			if (HeroShop.Count > 0)
			{
				foreach (HeroShopInfo h in HeroShop)
				{
					HeroPrices.Add(new HeroPriceInfo() { HeroId = h.HeroId, Gold = h.Gold, Gem = h.Gem, BuyNowGem = h.BuyNowGem, GiftGem = h.GiftGem,
						isLimitedEdition = h.IsLimitedEdition, UnitAvailable = h.UnitAvailables, AvailableBefore = h.AvailablesBefore });
				}
			}
			else
			{
				foreach (JObject row in Rows(HeroRepoID))
				{
					HeroPrices.Add(new HeroPriceInfo() { HeroId = RowInt(row, "id"), Gold = RowInt(row, "gold"), Gem = RowInt(row, "crystal"),
						BuyNowGem = RowInt(row, "buynowgem"), GiftGem = RowInt(row, "giftgem"), isLimitedEdition = RowInt(row, "limited") != 0,
						UnitAvailable = RowInt(row, "units") });
				}
			}
			List<HeroSkinShopInfo> skinShop = Table<HeroSkinShopInfo>("HeroSkinShopInfo");
			SkinPrices = skinShop.Count > 0 ? skinShop.Select(x => new ItemPriceInfo() { ItemId = x.HeroSkinId, Gold = x.Gold, Gem = x.Gem, GiftGem = x.GiftGem,
				isLimitedEdition = x.isLimitedEdition, UnitAvailable = x.UnitAvailable, AvailableBefore = x.AvailableBefore }).ToList() : ItemPrices(SkinRepoID);
			List<PortraitShopInfo> portraitShop = Table<PortraitShopInfo>("PortraitShopInfo");
			PortraitPrices = portraitShop.Count > 0 ? portraitShop.Select(x => new ItemPriceInfo() { ItemId = x.PortraitId, Gold = x.Gold, Gem = x.Gem, GiftGem = x.GiftGem,
				isLimitedEdition = x.isLimitedEdition, UnitAvailable = x.UnitAvailable, AvailableBefore = x.AvailableBefore }).ToList() : ItemPrices(PortraitRepoID);
		}

		#region Files

		/// <summary>The file for a Resources path given with or without its extension; null when there is none.</summary>
		public string Resolve(string path)
		{
			if (string.IsNullOrEmpty(path))
			{
				return null;
			}
			path = path.Replace('\\', '/').TrimStart('/');
			foreach (string file in Files)
			{
				if (file == path || (file.StartsWith(path + ".") && file.IndexOf('/', path.Length) < 0))
				{
					return Path.Combine(Root, file);
				}
			}
			return null;
		}

		public string ReadText(string path)
		{
			string file = Resolve(path);
			return file != null ? File.ReadAllText(file) : null;
		}

		/// <summary>
		/// A table of the battle library's class T: the file repo.config gives to "Init" + name, or
		/// else the settings' DataFiles entry, or else DB/name. A missing file is an empty table.
		/// </summary>
		private List<T> Table<T>(string name)
		{
			string path = null;
			foreach (RepoEntry entry in Repos)
			{
				if (entry.Method == "Init" + name)
				{
					path = entry.Path;
				}
			}
			if (path == null && !_settings.DataFiles.TryGetValue(name, out path))
			{
				path = "DB/" + name;
			}
			string text = ReadText(path);
			if (text == null)
			{
				Console.WriteLine("GameServer: no data file for " + name + " (" + path + ")");
				return new List<T>();
			}
			if (typeof(T) == typeof(RoomEntry))
			{
				// As DataLoader.LoadRoomEntry: a quoted list of numbers is read as a list.
				text = System.Text.RegularExpressions.Regex.Replace(text, @"""\[([0-9, ]*)\]""", "[$1]");
			}
			return JsonConvert.DeserializeObject<List<T>>(text) ?? new List<T>();
		}

		/// <summary>The rows of one of the client's DataRepo tables (a JSON array of objects keyed by id).</summary>
		public List<JObject> Rows(int repoId)
		{
			List<JObject> rows = new List<JObject>();
			foreach (RepoEntry entry in Repos)
			{
				if (entry.Id != repoId)
				{
					continue;
				}
				string text = ReadText(entry.Path);
				JArray array = text != null ? JsonConvert.DeserializeObject(text) as JArray : null;
				if (array != null)
				{
					foreach (JToken token in array)
					{
						if (token is JObject)
						{
							rows.Add((JObject)token);
						}
					}
				}
			}
			return rows;
		}

		public JObject Row(int repoId, int id)
		{
			foreach (JObject row in Rows(repoId))
			{
				if (RowInt(row, "id") == id)
				{
					return row;
				}
			}
			return null;
		}

		public static int RowInt(JObject row, string key)
		{
			JToken value;
			if (row == null || !row.TryGetValue(key, out value) || value.Type == JTokenType.Null)
			{
				return 0;
			}
			if (value.Type == JTokenType.Boolean)
			{
				return (bool)value ? 1 : 0;
			}
			double number;
			return double.TryParse(value.ToString(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out number) ? (int)number : 0;
		}

		public static string RowString(JObject row, string key)
		{
			JToken value;
			return row != null && row.TryGetValue(key, out value) && value.Type != JTokenType.Null ? value.ToString() : null;
		}

		private List<ItemPriceInfo> ItemPrices(int repoId)
		{
			List<ItemPriceInfo> prices = new List<ItemPriceInfo>();
			foreach (JObject row in Rows(repoId))
			{
				prices.Add(new ItemPriceInfo() { ItemId = RowInt(row, "id"), Gold = RowInt(row, "gold"), Gem = RowInt(row, "crystal"),
					GiftGem = RowInt(row, "giftgem"), isLimitedEdition = RowInt(row, "limited") != 0, UnitAvailable = RowInt(row, "units"),
					AvailableBefore = DateTime.MaxValue });
			}
			return prices;
		}

		/// <summary>
		/// The map JSON of a PvP room (its row's path, found as the client finds it: by file name),
		/// preferring the map bundle's folder.
		/// </summary>
		public MapInfo LoadMap(int roomTypeId)
		{
			string name = StripPath(RowString(Row(PVPRoomRepoID, roomTypeId), "path"));
			if (string.IsNullOrEmpty(name))
			{
				return null;
			}
			string found = null;
			foreach (string file in Files)
			{
				if (StripPath(file) == name && (found == null || file.StartsWith("Bundle/Src/Map/")))
				{
					found = file;
				}
			}
			return found != null ? JsonConvert.DeserializeObject<MapInfo>(File.ReadAllText(Path.Combine(Root, found))) : null;
		}

		/// <summary>The file name without folders and extension, as the client's Helper.StripPath.</summary>
		public static string StripPath(string path)
		{
			if (string.IsNullOrEmpty(path))
			{
				return string.Empty;
			}
			string name = path.Substring(path.LastIndexOfAny(new char[] { '/', '\\' }) + 1);
			int dot = name.LastIndexOf('.');
			return dot > 0 ? name.Substring(0, dot) : name;
		}

		#endregion

		#region Rules from the data

		public Faction HeroFaction(int heroId)
		{
			HeroStats stats;
			return Heroes.TryGetValue(heroId, out stats) ? stats.Faction : Faction.HEAVEN;
		}

		public HeroPriceInfo HeroPrice(int heroId)
		{
			return HeroPrices.FirstOrDefault(x => x.HeroId == heroId);
		}

		public ItemPriceInfo ItemPrice(ItemType type, int itemId)
		{
			List<ItemPriceInfo> prices = type == ItemType.SKIN ? SkinPrices : type == ItemType.PORTRAIT ? PortraitPrices : null;
			return prices != null ? prices.FirstOrDefault(x => x.ItemId == itemId) : null;
		}

		/// <summary>The faction level for a total exp, from the settings' LevelExp steps.</summary>
		public int LevelForExp(int exp)
		{
			int level = 1;
			foreach (int step in _settings.LevelExp)
			{
				if (exp >= step)
				{
					level++;
				}
			}
			return level;
		}

		/// <summary>Every combo whose heroes are all in the list.</summary>
		public List<ComboInfo> CombosFor(List<int> heroIds)
		{
			return Combos.Values.Where(c => c.HeroIds.All(heroIds.Contains)).ToList();
		}

		#endregion
	}
}
