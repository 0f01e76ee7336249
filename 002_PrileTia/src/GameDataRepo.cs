using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Domain.Battle;
using PrileTia.Endgods.Domain.HeroInfo;

/// <summary>
/// The battle and shop data as the battle library's own classes, keyed by their ids. Each table
/// is one repo.config entry naming one of the Init methods here, with a JSON array of that class
/// as its file (the same JSON the library's DataLoader reads).
/// </summary>
public static class GameDataRepo
{
	public static Dictionary<int, HeroStats> Repo_HeroStats = new Dictionary<int, HeroStats>();
	public static Dictionary<int, ComboInfo> Repo_ComboInfo = new Dictionary<int, ComboInfo>();
	public static Dictionary<int, ProjectileStats> Repo_ProjectileStats = new Dictionary<int, ProjectileStats>();
	public static Dictionary<int, TrapInfo> Repo_TrapInfo = new Dictionary<int, TrapInfo>();
	public static Dictionary<int, IAPShopInfo> Repo_IAPShopInfo = new Dictionary<int, IAPShopInfo>();
	public static Dictionary<int, HeroUnlockConditions> Repo_HeroUnlockConditions = new Dictionary<int, HeroUnlockConditions>();

	/// <summary>
	/// Set once the server's hero prices have been applied to the hero repo; hero unlock popups
	/// wait for it.
	/// </summary>
	public static bool UpdatedHeroShopInfo = false;

	#region Register
	// Like HeroStatsMapRepo these tables are read through the dictionaries above, so they register
	// no get, get-all or update handler.

	public static void InitHeroStats(int repoID, string path)
	{
		RepoManager.AddCallback(repoID, path, LoadHeroStats, null, null, null);
	}

	public static void InitComboInfo(int repoID, string path)
	{
		RepoManager.AddCallback(repoID, path, LoadComboInfo, null, null, null);
	}

	public static void InitProjectileStats(int repoID, string path)
	{
		RepoManager.AddCallback(repoID, path, LoadProjectileStats, null, null, null);
	}

	public static void InitTrapInfo(int repoID, string path)
	{
		RepoManager.AddCallback(repoID, path, LoadTrapInfo, null, null, null);
	}

	public static void InitIAPShopInfo(int repoID, string path)
	{
		RepoManager.AddCallback(repoID, path, LoadIAPShopInfo, null, null, null);
	}

	public static void InitHeroUnlockConditions(int repoID, string path)
	{
		RepoManager.AddCallback(repoID, path, LoadHeroUnlockConditions, null, null, null);
	}
	#endregion

	#region Load
	// Each load replaces its whole table; two entries with the same id make ToDictionary throw.
	// Loading is signalled even when data is null, so a missing file does not hold up the loader.

	public static void LoadHeroStats(int repoID, object data)
	{
		if (data != null)
			Repo_HeroStats = JsonConvert.DeserializeObject<List<HeroStats>>((string)data).ToDictionary(x => x.HeroId, x => x);
		AppLoader.DBLoaded();
	}

	public static void LoadComboInfo(int repoID, object data)
	{
		if (data != null)
			Repo_ComboInfo = JsonConvert.DeserializeObject<List<ComboInfo>>((string)data).ToDictionary(x => x.ComboId, x => x);
		AppLoader.DBLoaded();
	}

	public static void LoadProjectileStats(int repoID, object data)
	{
		if (data != null)
			Repo_ProjectileStats = JsonConvert.DeserializeObject<List<ProjectileStats>>((string)data).ToDictionary(x => x.ProjectileId, x => x);
		AppLoader.DBLoaded();
	}

	public static void LoadTrapInfo(int repoID, object data)
	{
		if (data != null)
			Repo_TrapInfo = JsonConvert.DeserializeObject<List<TrapInfo>>((string)data).ToDictionary(x => x.TrapId, x => x);
		AppLoader.DBLoaded();
	}

	public static void LoadIAPShopInfo(int repoID, object data)
	{
		if (data != null)
			Repo_IAPShopInfo = JsonConvert.DeserializeObject<List<IAPShopInfo>>((string)data).ToDictionary(x => x.ItemId, x => x);
		AppLoader.DBLoaded();
	}

	public static void LoadHeroUnlockConditions(int repoID, object data)
	{
		if (data != null)
			Repo_HeroUnlockConditions = JsonConvert.DeserializeObject<List<HeroUnlockConditions>>((string)data).ToDictionary(x => x.HeroId, x => x);
		AppLoader.DBLoaded();
	}
	#endregion

	/// <summary>
	/// The combos a deck of these heroes can use: every combo whose heroes are all in the list, the
	/// rule the match applies when a player joins. Combos come in table order.
	/// </summary>
	public static List<int> FindCombos(List<int> heroIds)
	{
		List<int> combos = new List<int>();
		foreach (KeyValuePair<int, ComboInfo> pair in Repo_ComboInfo)
		{
			bool comboOk = true;
			for (int i = 0; i < pair.Value.HeroIds.Count; i++)
			{
				if (!heroIds.Contains(pair.Value.HeroIds[i]))
				{
					comboOk = false;
					break;
				}
			}
			if (comboOk)
				combos.Add(pair.Key);
		}
		return combos;
	}

	public static bool ValidIAP(int iapId)
	{
		return Repo_IAPShopInfo.ContainsKey(iapId);
	}

	/// <summary>
	/// The store's product id for an offer; empty for an unknown offer.
	/// </summary>
	public static string GetProductIdByIapId(int iapId)
	{
		return ValidIAP(iapId) ? Repo_IAPShopInfo[iapId].ProductId : string.Empty;
	}
}
