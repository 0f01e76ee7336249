using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using PrileTia.Endgods;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Domain.Battle;
using HeroInfo = PrileTia.Endgods.Domain.HeroInfo;
using UserType = PrileTia.Endgods.UserType;


using DalvaDor;

public class PlayerManager : MonoBehaviour
{
	public int EmailNotFilledFlagID = 16;
	public int EmailNotVerifiedFlagID = 17;

	
	/// <summary>
	/// These fields are static, so their state outlives a scene load and a logout unless cleared by
	/// hand.
	/// </summary>
	static GAMEFACTION _gameFaction = GAMEFACTION.NONE;
	static int _avatarID = -1;
	static Dictionary<int, int> _selectedHeroSkin = new Dictionary<int, int>();
	
	
	// SINGLETON
	static PlayerManager _instance;
	
	public static PlayerManager Instance { get { return _instance; } }
	
	
	public static int AvatarID
	{
		get { return _avatarID; }
		set
		{
			// Assigning the same id does nothing, so the faction lookup runs only on a real
			// change.
			if (_avatarID != value) {
				_avatarID = value;
				
				// need to set the player's faction according to the avatar chosen
				_setFactionByAvatar(_avatarID);
			}
		}
	}
	
	public static GAMEFACTION Faction
	{
		get { return _gameFaction; }
		set
		{
			// Writes the backing field of AvatarID directly, so the avatar and faction setters do
			// not start each other again.
			if (_gameFaction != value) {
				_gameFaction = value;
				
				// set flag
				UISetFlag.SetFlag(1, 
				                  (_gameFaction == GAMEFACTION.HEAVEN), "Player Faction");
				
				// automatically assign avatar based on faction
				_setAvatarByFaction(_gameFaction);
			}
		}
	}
	
	public int DefaultAvatarID;
	
	public static long UID
	{
		get; set;		// set when login
	}

	void Awake()
	{
		if (PlayerManager.Instance != null) {
			return;
		}
		
		DontDestroyOnLoad(this);
		_instance = this;
	}

	public static void SetFaction(GAMEFACTION faction)
	{
		Faction = faction;
	}

	public static void SetAvatar(int avatarID, bool updateToServer = false)
	{
		AvatarID = avatarID;
		if (updateToServer) {
			GameClientMgr.ChangeAvatar(avatarID);
		}
	}
	
	public static void ConfirmAvatar()
	{
		GameClientMgr.ChangeAvatar(AvatarID);
	}
	
	public static void SetDefaultAvatarFaction()
	{
		// Instance must exist here; if DefaultAvatarID is missing from the avatar repo, this comes
		// back through _setFactionByAvatar and recurses with no end.
		SetAvatar(Instance.DefaultAvatarID, true);
	}
	
	static bool _setFactionByAvatar(int avatarID)
	{
		// GetRepoData returns null when the avatar repo is not registered, and .Count then throws.
		List<DATASET> avatarSet = RepoManager.GetRepoData(RepoManager.Instance.AvatarRepoID, avatarID);
		if (avatarSet.Count > 0 && avatarSet[0].ContainsKey("faction")) {
			// Sets the field, not Faction, so _setAvatarByFaction is not called and the avatar
			// just chosen is kept.
			_gameFaction = (GAMEFACTION)Convert.ToInt32(avatarSet[0]["faction"]);
			
			// set flag
			UISetFlag.SetFlag(1, 
			                  (_gameFaction == GAMEFACTION.HEAVEN), "Player Faction");
			
			return true;
			
		} else {
			// error, set default avatar and faction
			
			// let's just try default avatar
			SetDefaultAvatarFaction();
			
			return false;
		}
	}
	
	static bool _setAvatarByFaction(GAMEFACTION faction)
	{
		// find the first avatar in the list that corresponds to the faction
		// note: player could've just selected it to replace the previous one,
		// in which case it'll find the new one.
		List<DATASET> avatarSet = RepoManager.GetRepoData(RepoManager.Instance.AvatarRepoID);
		if (avatarSet.Count > 0) {
			int goalFaction = (int)faction;
			for (int i = 0; i < avatarSet.Count; i++) {
				// The first avatar whose faction matches wins, so the order of repo rows decides
				// which avatar a faction gets.
				if (avatarSet[i].ContainsKey("faction") && 
				    goalFaction == Convert.ToInt32(avatarSet[i]["faction"])) {
					_avatarID = Convert.ToInt32(avatarSet[i]["id"]);
					return true;
				}
			}
		}
		
		// if we're here, it means we somehow couldn't find an avatar to match faction
		// just set default
		SetDefaultAvatarFaction();
		return false;
	}
	
	public static void SetHeroSkin(int heroId, int skinId = 0, bool updateToServer = true)
	{
		// A skin only goes to the server when it differs from the cached one; a hero not yet
		// cached counts as changed even for skin 0.
		if (!_selectedHeroSkin.ContainsKey(heroId) || _selectedHeroSkin[heroId] != skinId) {
			_selectedHeroSkin[heroId] = skinId;
			
			// update to server if necessary
			if (updateToServer) {
				GameClientMgr.ChangeSkin(heroId, skinId);
			}
		}
	}
	
	public static int GetHeroSkinId(int heroId)
	{
		// A hero with no cached skin reads as skin 0, the same default SetHeroSkin uses.
		return _selectedHeroSkin.ContainsKey(heroId) ? _selectedHeroSkin[heroId] : 0;
	}
	
	public static Dictionary<int, int> GetHeroSkinDict()
	{
		// Returns the live cache, not a copy, so a caller's changes go straight into it.
		return _selectedHeroSkin;
	}
	
	public static List<int> GetHeroSkinListById(List<int> heroIdList)
	{
		List<int> seriesId = new List<int>();
		for (int i = 0; i < heroIdList.Count; i++) {
			seriesId.Add(_selectedHeroSkin.ContainsKey(heroIdList[i]) ? _selectedHeroSkin[heroIdList[i]] : 0);
		}
		return seriesId;
	}
	
	public static void DoneLogin()
	{
		Debug.Log("DONE LOGIN");
		
		// Local time minus server time; with a local clock 5 seconds ahead the difference is +5s.
		Helper.ServerTimeDifference = DateTime.Now - GameClientMgr.GetServerTime();
		
		GameManager.ClearFPVPWinLose();
		UIActionTutorialCommands.ClearTutorialBitFlag();
		
		GameInfo mygameData = GameClientMgr.GetMyGameInfo();
		if (mygameData != null) {
			// extract skin data from equipped heroes
			string heroName = string.Empty;
			foreach (KeyValuePair<string, HeroInfo.HeroSkins> e in mygameData.HeavenHeroesPurchased) {
				heroName = e.Key;
				if (!string.IsNullOrEmpty(heroName)) {
					// Keys are hero ids as strings; a key that is not numeric throws here. Passing
					// false loads the server's choice without sending it back.
					SetHeroSkin(Convert.ToInt32(e.Key), e.Value.CurrentSkin, false);
				}
			}

			foreach (KeyValuePair<string, HeroInfo.HeroSkins> e in mygameData.HellHeroesPurchased) {
				heroName = e.Key;
				if (!string.IsNullOrEmpty(heroName)) {
					SetHeroSkin(Convert.ToInt32(e.Key), e.Value.CurrentSkin, false);
				}
			}
		}
		
		ProfileInfo myprofileinfo = GameClientMgr.GetMyProfileInfo();
		UserInfo myuserinfo = GameClientMgr.GetMyUserInfo();
		if (myprofileinfo != null && myuserinfo != null) {
			UID = myuserinfo.UId;

			// clear out previously logged in guest account info in playerprefs
			if (myuserinfo.AccountType != UserType.AccountType.Guest) {
				GameClientMgr.ClearGuestAcc();
			}
			
			// clear out facebook account if there is previously stored fb user id, 
			// and if we're connected but the user id doesn't match
			if (!string.IsNullOrEmpty(myuserinfo.FbUserId) && FB.IsLoggedIn && FB.UserId != myuserinfo.FbUserId) {
				Debug.Log("Account was binded to FB but not this FB: ["
				          + myuserinfo.FbUserId + "][" + FB.UserId + "]");
				GameClientMgr.ClearFacebookAcc();
			}
			
			// update SD to the current profile's avatar
			// (it's okay to do this select here - the only time you can change avatars
			// is under Profile UI.)
			SetAvatar(myprofileinfo.AvatarId);
		} else {
			// error, the player doesn't have a profile and hence an avatar
			SetDefaultAvatarFaction();
		}

		// set flags for email
		if (myuserinfo != null) {
			// Flags are set only with user info, so a failed lookup keeps whatever flags were
			// there before.
			UISetFlag.SetFlag(Instance.EmailNotFilledFlagID, !Helper.IsValidEmail(myuserinfo.Email));
			UISetFlag.SetFlag(Instance.EmailNotVerifiedFlagID, !myuserinfo.EmailVerified);
		}
		
		// get shop items after done login
		GameClientMgr.GetPriceInfo(UserType.ItemType.HeroUnit, ShopManager.DoneGetLatestHeroPricing);
		GameClientMgr.GetPriceInfo(UserType.ItemType.HeroSkin, ShopManager.DoneGetLatestHeroSkinPricing);
		GameClientMgr.GetPriceInfo(UserType.ItemType.Portrait, ShopManager.DoneGetLatestPortraitPricing);


		//Get Donation Reward after logging in. 
		APIManager.GetDonationRewardList(new DATASET());

		// Raised last so listeners see the skins, avatar and flags already in place.
		UIRaiseEvent.RaiseEventByID(APIManager.Instance.EventID_Login);
		UIRaiseEvent.RaiseEventByID(APIManager.Instance.EventID_RefreshChatMsg);
	}
	
	public static void DoneLogout()
	{
		// cleanup ui flags
		UISetFlag.ClearAll();
		UIActionTutorialCommands.ClearTutorialBitFlag();
		
		// cache
		_selectedHeroSkin.Clear();
		// Faction is not reset, so the old faction lasts until the next avatar is set.
		_avatarID = -1;
		
		// game manager cleanup
		GameManager.Clear();
	}
	
	public static List<int> GetCollectedPortraits()
	{
		// Throws if no game info is loaded, for example before login.
		return GameClientMgr.GetMyGameInfo().PortraitsCollected;
	}
	
	public static List<int> GetCollectedHeroes(GAMEFACTION faction)
	{
		List<int> collectedHeroList = new List<int>();
		return collectedHeroList;
	}
	
	public static bool HeroInCollection(int id)
	{
		if (GameManager.SkipHeroCheck()) {
			return true;
		} else {
			return GameClientMgr.IsHeroCollected(id);
		}
	}
	
	public static bool HeroUnlocked(int id)
	{
		if (GameManager.SkipHeroCheck()) {
			return true;
		} else {
			return GameClientMgr.IsHeroUnlocked(id);
		}
	}
	
	public static bool CompletedStage(int id)
	{
		return GameClientMgr.IsLevelCompleted(id);
	}
	
	public static int GetNumCompletedStage(GAMEFACTION faction)
	{
		switch (faction) {
			case GAMEFACTION.HEAVEN:
				return GameClientMgr.GetMyHistoryRecord().CompletedHeavenStage.Count;
				
			case GAMEFACTION.HELL:
				return GameClientMgr.GetMyHistoryRecord().CompletedHellStage.Count;
				
			default:
				return 0;
		}
	}
	
	
	public static int MyDonationAmount;
}
