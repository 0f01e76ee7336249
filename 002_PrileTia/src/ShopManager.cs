using UnityEngine;
using System;
using System.Collections.Generic;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Domain.HeroInfo;
using PrileTia.Endgods.Net.Photon.Dto;
using PrileTia.Endgods.Net.Result;
using PrileTia.Endgods.UserType;

/// <summary>
/// The shop's rules and purchases. Heroes are bought with gems ("crystal"), skins and portraits
/// (ZODIAC) with gold ("gold"), at the prices in their repo rows, which the server's latest prices
/// overwrite after login; GOLD and GEM items are in-app purchase offers. Answers carry their
/// reason as the text of a result code in the shop's API context.
/// </summary>
public static class ShopManager
{
	const string GoldKey = "gold";
	const string GemKey = "crystal";

	static Dictionary<int, HeroPriceInfo> _heroPriceInfo = new Dictionary<int, HeroPriceInfo>();
	static Dictionary<int, ItemPriceInfo> _skinPriceInfo = new Dictionary<int, ItemPriceInfo>();
	static Dictionary<int, ItemPriceInfo> _portraitPriceInfo = new Dictionary<int, ItemPriceInfo>();

	#region Checks
	/// <summary>
	/// Checks, in order: a known item, not owned yet, unlocked (for a skin: its hero owned), still
	/// on sale if it is a limited edition, and enough gems for a hero or gold for a skin or portrait.
	/// Offers only need to be known.
	/// </summary>
	public static bool CanBuyItem(int itemId, ITEM_TYPE type, ref string msg)
	{
		ServerResult result = _checkBuyItem(itemId, type);
		if (result != ServerResult.Success)
		{
			msg = APIManager.TranslateResultCodeToString(APIManager.Instance.API_Buy_Item, result);
			return false;
		}
		return true;
	}

	public static bool IsItemCollected(int itemId, ITEM_TYPE type, ref string msg)
	{
		switch (type)
		{
			case ITEM_TYPE.HERO:
				return GameClientMgr.IsHeroCollected(itemId);
			case ITEM_TYPE.SKIN:
				return GameClientMgr.IsHeroSkinCollected(itemId);
			case ITEM_TYPE.ZODIAC:
				return GameClientMgr.IsPortraitCollected(itemId);
			default:
				return false;
		}
	}

	/// <summary>
	/// A locked hero puts the level it needs in msg. A skin is unlocked once its hero is owned;
	/// other items are always unlocked.
	/// </summary>
	public static bool IsItemUnlocked(int itemId, ITEM_TYPE type, ref string msg)
	{
		switch (type)
		{
			case ITEM_TYPE.HERO:
				if (GameClientMgr.IsHeroUnlocked(itemId))
					return true;

				if (GameDataRepo.Repo_HeroUnlockConditions.ContainsKey(itemId))
				{
					RequiredPlayerLevelInfo levelInfo = GameDataRepo.Repo_HeroUnlockConditions[itemId].ReqPlayerLevelInfo;
					int msgId = levelInfo.Faction == Faction.HELL ? RepoManager.Instance.MsgID_UnlockHellLvl : RepoManager.Instance.MsgID_UnlockHeavLvl;
					msg = LanguageManager.GetString(msgId, new List<object> { levelInfo.ReqPlayerLevel });
				}
				return false;
			case ITEM_TYPE.SKIN:
				DATATABLE skin = RepoManager.GetRepoDataTable(RepoManager.Instance.SkinRepoID, itemId);
				return skin != null && skin.ContainsKey("heroid") && GameClientMgr.IsHeroCollected(Convert.ToInt32(skin["heroid"]));
			default:
				return true;
		}
	}

	/// <summary>
	/// Known only from the server's prices; a limited edition puts the units left in msg.
	/// </summary>
	public static bool IsItemLimitedEdition(int itemId, ITEM_TYPE type, ref string msg)
	{
		bool limited = false;
		int unitsLeft = 0;
		switch (type)
		{
			case ITEM_TYPE.HERO:
				if (_heroPriceInfo.ContainsKey(itemId))
				{
					limited = _heroPriceInfo[itemId].isLimitedEdition;
					unitsLeft = _heroPriceInfo[itemId].UnitAvailable;
				}
				break;
			case ITEM_TYPE.SKIN:
			case ITEM_TYPE.ZODIAC:
				Dictionary<int, ItemPriceInfo> prices = type == ITEM_TYPE.SKIN ? _skinPriceInfo : _portraitPriceInfo;
				if (prices.ContainsKey(itemId))
				{
					limited = prices[itemId].isLimitedEdition;
					unitsLeft = prices[itemId].UnitAvailable;
				}
				break;
		}

		if (limited)
			msg = unitsLeft.ToString();
		return limited;
	}

	public static ITEM_TYPE ConvertTo_ITEM_TYPE(ItemType itemType)
	{
		switch (itemType)
		{
			case ItemType.HERO:
				return ITEM_TYPE.HERO;
			case ItemType.SKIN:
				return ITEM_TYPE.SKIN;
			case ItemType.PORTRAIT:
				return ITEM_TYPE.ZODIAC;
			case ItemType.GEM:
				return ITEM_TYPE.GEM;
			case ItemType.GOLD:
				return ITEM_TYPE.GOLD;
			default:
				return ITEM_TYPE.NONE;
		}
	}
	#endregion

	#region Buying
	/// <summary>
	/// Checks with CanBuyItem first and answers at once when the check fails; otherwise the
	/// server's answer reaches callback as "comparebool" and "message".
	/// </summary>
	public static void BuyItem(int itemId, ITEM_TYPE type, Action<DATASET> callback)
	{
		string msg = string.Empty;
		if (!CanBuyItem(itemId, type, ref msg))
		{
			_answer(callback, false, msg);
			return;
		}

		UIManager.ShowLoading(true, false, string.Empty);
		switch (type)
		{
			case ITEM_TYPE.GOLD:
			case ITEM_TYPE.GEM:
				GameClientMgr.BuyIAP(itemId, _doneBuyIAP, callback);
				break;
			default:
				GameClientMgr.BuyItem(_convertTo_ItemType(type), itemId, _doneBuyItem, callback);
				break;
		}
	}

	static void _doneBuyItem(ServerResult result, object obj, object parm)
	{
		UIManager.ShowLoading(false, false, string.Empty);
		if (result == ServerResult.Success)
		{
			UIRaiseEvent.RaiseEventByID(APIManager.Instance.EventID_UpdatedPlayerInfo);
			UIRaiseEvent.RaiseEventByID(APIManager.Instance.EventID_UpdatedPlayerGameInfo);
		}
		_answer((Action<DATASET>)parm, result == ServerResult.Success, APIManager.TranslateResultCodeToString(APIManager.Instance.API_Buy_Item, result));
	}

	static void _doneBuyIAP(ServerResult result, object obj, object parm)
	{
		UIManager.ShowLoading(false, false, string.Empty);
		if (result == ServerResult.Success)
		{
			UIRaiseEvent.RaiseEventByID(APIManager.Instance.EventID_UpdatedPlayerInfo);
		}
		_answer((Action<DATASET>)parm, result == ServerResult.Success, APIManager.TranslateResultCodeToString(APIManager.Instance.API_Buy_IAP, result));
	}
	#endregion

	#region Pricing
	/// <summary>
	/// Keeps the server's hero prices and writes them into the hero repo, then lets the pending
	/// hero unlock popups show.
	/// </summary>
	public static void DoneGetLatestHeroPricing(ServerResult result, object obj, object parm)
	{
		GetLatestPriceHeroResponse response = obj as GetLatestPriceHeroResponse;
		if (result != ServerResult.Success || response == null || response.LatestHeroPriceInfos == null)
		{
			Debug.LogError("Hero pricing: " + APIManager.TranslateResultCodeToString(APIManager.Instance.API_Hero_Pricing, result));
			return;
		}

		_heroPriceInfo.Clear();
		for (int i = 0; i < response.LatestHeroPriceInfos.Count; i++)
		{
			HeroPriceInfo info = response.LatestHeroPriceInfos[i];
			_heroPriceInfo[info.HeroId] = info;
			_applyPrice(RepoManager.Instance.HeroRepoID, info.HeroId, info.Gold, info.Gem);
		}

		GameDataRepo.UpdatedHeroShopInfo = true;
		APIManager.ShowNewUnlockedHero();
	}

	public static void DoneGetLatestHeroSkinPricing(ServerResult result, object obj, object parm)
	{
		_doneGetLatestItemPricing(result, obj, _skinPriceInfo, RepoManager.Instance.SkinRepoID, APIManager.Instance.API_Skin_Pricing);
	}

	public static void DoneGetLatestPortraitPricing(ServerResult result, object obj, object parm)
	{
		_doneGetLatestItemPricing(result, obj, _portraitPriceInfo, RepoManager.Instance.PortraitRepoID, APIManager.Instance.API_Portrait_Pricing);
	}

	static void _doneGetLatestItemPricing(ServerResult result, object obj, Dictionary<int, ItemPriceInfo> prices, int repoID, int apiContext)
	{
		GetLatestPriceItemResponse response = obj as GetLatestPriceItemResponse;
		if (result != ServerResult.Success || response == null || response.LatestItemPriceInfos == null)
		{
			Debug.LogError("Item pricing: " + APIManager.TranslateResultCodeToString(apiContext, result));
			return;
		}

		prices.Clear();
		for (int i = 0; i < response.LatestItemPriceInfos.Count; i++)
		{
			ItemPriceInfo info = response.LatestItemPriceInfos[i];
			prices[info.ItemId] = info;
			_applyPrice(repoID, info.ItemId, info.Gold, info.Gem);
		}
	}
	#endregion

	#region Helpers
	static ServerResult _checkBuyItem(int itemId, ITEM_TYPE type)
	{
		int repoID = 0;
		switch (type)
		{
			case ITEM_TYPE.GOLD:
			case ITEM_TYPE.GEM:
				// Offers are paid in the store, not with gold or gems.
				return GameDataRepo.ValidIAP(itemId) ? ServerResult.Success : ServerResult.INVALID_ITEMID;
			case ITEM_TYPE.HERO:
				repoID = RepoManager.Instance.HeroRepoID;
				break;
			case ITEM_TYPE.SKIN:
				repoID = RepoManager.Instance.SkinRepoID;
				break;
			case ITEM_TYPE.ZODIAC:
				repoID = RepoManager.Instance.PortraitRepoID;
				break;
			default:
				return ServerResult.INVALID_ITEMID;
		}

		List<DATASET> row = RepoManager.GetRepoData(repoID, itemId);
		if (row == null || row.Count == 0)
			return ServerResult.INVALID_ITEMID;

		string msg = string.Empty;
		if (IsItemCollected(itemId, type, ref msg))
			return ServerResult.ITEM_ALREADY_PURCHASED;

		if (!IsItemUnlocked(itemId, type, ref msg))
			return type == ITEM_TYPE.HERO ? ServerResult.INVALID_HERO_NOT_UNLOCKED : ServerResult.ITEM_NOT_PURCHASED;

		if (!_onSale(itemId, type))
			return ServerResult.INVALID_NO_UNIT_AVAILABLE;

		PlayerInfo player = GameClientMgr.GetMyPlayerInfo();
		if (player == null || (type == ITEM_TYPE.HERO ? player.Gem < _getPrice(row[0], GemKey) : player.Gold < _getPrice(row[0], GoldKey)))
			return ServerResult.INSUFFICENT_GOLDS_OR_GEMS;

		return ServerResult.Success;
	}

	/// <summary>
	/// A limited edition is off sale with no units left or once its deadline has passed on the
	/// server clock. A skin or portrait deadline of DateTime.MinValue means none was set.
	/// </summary>
	static bool _onSale(int itemId, ITEM_TYPE type)
	{
		if (type == ITEM_TYPE.HERO)
		{
			if (!_heroPriceInfo.ContainsKey(itemId) || !_heroPriceInfo[itemId].isLimitedEdition)
				return true;

			HeroPriceInfo hero = _heroPriceInfo[itemId];
			return hero.UnitAvailable > 0 && !(hero.AvailableBefore.HasValue && Helper.ServerTimeExpired(hero.AvailableBefore.Value));
		}

		Dictionary<int, ItemPriceInfo> prices = type == ITEM_TYPE.SKIN ? _skinPriceInfo : _portraitPriceInfo;
		if (!prices.ContainsKey(itemId) || !prices[itemId].isLimitedEdition)
			return true;

		ItemPriceInfo item = prices[itemId];
		return item.UnitAvailable > 0 && !(item.AvailableBefore != DateTime.MinValue && Helper.ServerTimeExpired(item.AvailableBefore));
	}

	static int _getPrice(DATASET row, string key)
	{
		return row.ContainsKey(key) && row[key] != null ? Convert.ToInt32(row[key]) : 0;
	}

	/// <summary>
	/// Repo values are kept as text, as the repo files hold them.
	/// </summary>
	static void _applyPrice(int repoID, int id, int gold, int gem)
	{
		List<DATASET> row = RepoManager.GetRepoData(repoID, id);
		if (row != null && row.Count > 0)
		{
			row[0][GoldKey] = gold.ToString();
			row[0][GemKey] = gem.ToString();
		}
	}

	static ItemType _convertTo_ItemType(ITEM_TYPE type)
	{
		switch (type)
		{
			case ITEM_TYPE.SKIN:
				return ItemType.SKIN;
			case ITEM_TYPE.ZODIAC:
				return ItemType.PORTRAIT;
			default:
				return ItemType.HERO;
		}
	}

	static void _answer(Action<DATASET> callback, bool success, string msg)
	{
		if (callback != null)
		{
			DATASET resultData = new DATASET();
			resultData.Add("comparebool", success);
			resultData.Add("message", msg);
			callback(resultData);
		}
	}
	#endregion
}
