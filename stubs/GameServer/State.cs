// Stand-in for the game's servers (not the real server): the state kept in memory (accounts and
// their player data, teams, donations, bosses) and the rules shared by the web API and the lobby.
using System;
using System.Collections.Generic;
using System.Linq;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.Domain.HeroInfo;
using PrileTia.Endgods.Net.Result;
using PrileTia.Endgods.Security.Token;
using PrileTia.Endgods.UserType;

namespace GameServer
{
	public class Account
	{
		public long UId;
		public AccountType Type;
		/// <summary>Actual accounts only.</summary>
		public string Username;
		/// <summary>A guest's password is the token it was registered with.</summary>
		public string Password;
		public string Email = "";
		public bool EmailVerified;
		public string FbUserId;
		public string GTokenId;
		public ProfileInfo Profile = new ProfileInfo();
		public PlayerInfo Player = new PlayerInfo();
		public GameInfo Game = new GameInfo();
		public HistoryRecord History = new HistoryRecord() { HeavenLevel = 1, HellLevel = 1 };
		/// <summary>"ItemType:id" entries.</summary>
		public List<string> Wishlist = new List<string>();
		public int CompletedTutorial;
		public int Wins;
		public int Losses;
		/// <summary>Wins and losses by month, "yyyy-MM".</summary>
		public Dictionary<string, int[]> Months = new Dictionary<string, int[]>();
		/// <summary>The account's membership record; null when it never had a team.</summary>
		public TeamMemberInfo TeamMember;
		/// <summary>The last PvP battle, for its reward and spin.</summary>
		public BattleOutcome LastBattle;
		/// <summary>Verification and reset mails "sent" to the account, newest last.</summary>
		public List<string> Mails = new List<string>();
		public DateTime BossDay;
		public int BossTries;
	}

	public class BattleOutcome
	{
		public int RoomTypeId;
		public BattleResult Result;
		public Chest Prize;
		public bool Spun;
	}

	public class Team
	{
		public TeamInfo Info;
		/// <summary>Members and pending requests/invitations, by UId.</summary>
		public Dictionary<long, TeamMemberInfo> Members = new Dictionary<long, TeamMemberInfo>();
	}

	public class BossScore
	{
		public long UId;
		public int Damage;
		public int Duration;
		public int Matches;
	}

	/// <summary>
	/// The servers' shared state. Every part works on it under Sync, one request at a time.
	/// </summary>
	public partial class Server
	{
		public readonly object Sync = new object();
		public readonly Settings Settings;
		public readonly GameData Data;

		public readonly Dictionary<long, Account> Accounts = new Dictionary<long, Account>();
		public readonly Dictionary<int, Team> Teams = new Dictionary<int, Team>();
		public readonly List<DonationReward> Donations = new List<DonationReward>();
		public readonly List<DonationLog> DonationLogs = new List<DonationLog>();
		public readonly List<BossInfo> Bosses = new List<BossInfo>();
		public readonly Dictionary<int, Dictionary<long, BossScore>> BossScores = new Dictionary<int, Dictionary<long, BossScore>>();
		/// <summary>Units left of limited-edition offers, by "ItemType:id".</summary>
		public readonly Dictionary<string, int> UnitsSold = new Dictionary<string, int>();

		private long _nextUId;
		private int _nextTeamId = 1;
		private long _nextDonationLogId = 1;

		public Server(Settings settings)
		{
			Settings = settings;
			Data = new GameData(settings);
			_nextUId = settings.FirstUId;
			Donations.AddRange(settings.Donations);
			Bosses.AddRange(Data.Bosses);
		}

		public void Log(string text)
		{
			if (Settings.Verbose)
			{
				Console.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " " + text);
			}
		}

		#region Accounts

		public Account NewAccount(AccountType type, string nickname)
		{
			Account a = new Account();
			a.UId = _nextUId++;
			a.Type = type;
			a.Profile.UId = a.UId;
			a.Profile.Nickname = string.IsNullOrEmpty(nickname) ? "Player" + a.UId : nickname;
			a.Profile.BattleTag = a.Profile.Nickname + "#" + a.UId;
			a.Profile.AvatarId = Settings.NewPlayer.AvatarId;
			a.Profile.Portrait = Settings.NewPlayer.Portrait;
			a.Profile.Status = UserStatus.OFFLINE;
			a.Player.Gold = Settings.NewPlayer.Gold;
			a.Player.Gem = Settings.NewPlayer.Gem;
			foreach (int heroId in Settings.NewPlayer.Heroes)
			{
				GiveItem(a, ItemType.HERO, heroId);
			}
			foreach (HeroShopInfo shop in Data.HeroShop)
			{
				if (shop.DefaultUnlocked)
				{
					List<int> unlocked = Data.HeroFaction(shop.HeroId) == Faction.HELL ? a.Game.HellHeroesUnlocked : a.Game.HeavenHeroesUnlocked;
					if (!unlocked.Contains(shop.HeroId))
					{
						unlocked.Add(shop.HeroId);
					}
				}
			}
			foreach (int portraitId in Settings.NewPlayer.Portraits)
			{
				GiveItem(a, ItemType.PORTRAIT, portraitId);
			}
			Accounts[a.UId] = a;
			return a;
		}

		/// <summary>
		/// A new session token for the account; its TokenPass (the same for every token of the
		/// account) becomes the account's chat password.
		/// </summary>
		public string IssueToken(Account a)
		{
			TokenData td = TokenData.CreateToken(a.UId, DateTime.UtcNow);
			if (Chat != null)
			{
				Chat.SetAccount(a.UId.ToString(), td.TokenPass);
			}
			return TokenData.EncodeToken(td);
		}

		/// <summary>The account of a valid, unexpired token; null otherwise.</summary>
		public Account FromToken(string token)
		{
			if (string.IsNullOrEmpty(token))
			{
				return null;
			}
			try
			{
				TokenData td = TokenData.DecodeToken(token);
				Account a;
				return td != null && TokenData.IsValid(td) && Accounts.TryGetValue(td.UId, out a) ? a : null;
			}
			catch (Exception)
			{
				return null;
			}
		}

		public Account Find(long uid)
		{
			Account a;
			return Accounts.TryGetValue(uid, out a) ? a : null;
		}

		public Account FindByUsername(string username)
		{
			return string.IsNullOrEmpty(username) ? null
				: Accounts.Values.FirstOrDefault(a => string.Equals(a.Username, username, StringComparison.OrdinalIgnoreCase));
		}

		public UserInfo UserInfo(Account a)
		{
			return new UserInfo() { UId = a.UId, AccountType = a.Type, Email = a.Email, EmailVerified = a.EmailVerified, FbUserId = a.FbUserId, GTokenId = a.GTokenId };
		}

		public ProfileInfo Profile(Account a)
		{
			a.Profile.Status = Photon != null && Photon.LobbySession(a.UId) != null ? UserStatus.ONLINE : UserStatus.OFFLINE;
			return a.Profile;
		}

		#endregion

		#region Player data

		/// <summary>Tells the account's lobby session that parts of its data changed.</summary>
		public void Invalidate(Account a, UpdateDataType types)
		{
			if (Photon != null)
			{
				Photon.Invalidate(a, types);
			}
		}

		public bool Charge(Account a, int gold, int gem)
		{
			if (a.Player.Gold < gold || a.Player.Gem < gem)
			{
				return false;
			}
			a.Player.Gold -= gold;
			a.Player.Gem -= gem;
			return true;
		}

		public bool Owns(Account a, ItemType type, int id)
		{
			switch (type)
			{
			case ItemType.HERO:
				return a.Game.HeavenHeroesPurchased.ContainsKey(id.ToString()) || a.Game.HellHeroesPurchased.ContainsKey(id.ToString());
			case ItemType.SKIN:
				return a.Game.HeroSkinCollected.Contains(id);
			case ItemType.PORTRAIT:
				return a.Game.PortraitsCollected.Contains(id);
			}
			return false;
		}

		/// <summary>Adds an item (a hero is bought and unlocked in its faction) or an amount of gold or gems.</summary>
		public void GiveItem(Account a, ItemType type, int id, int quantity = 1)
		{
			switch (type)
			{
			case ItemType.HERO:
				bool hell = Data.HeroFaction(id) == Faction.HELL;
				Dictionary<string, HeroSkins> bought = hell ? a.Game.HellHeroesPurchased : a.Game.HeavenHeroesPurchased;
				List<int> unlocked = hell ? a.Game.HellHeroesUnlocked : a.Game.HeavenHeroesUnlocked;
				if (!bought.ContainsKey(id.ToString()))
				{
					bought[id.ToString()] = new HeroSkins();
				}
				if (!unlocked.Contains(id))
				{
					unlocked.Add(id);
				}
				UnlockHeroes(a);
				break;
			case ItemType.SKIN:
				if (!a.Game.HeroSkinCollected.Contains(id))
				{
					a.Game.HeroSkinCollected.Add(id);
				}
				break;
			case ItemType.PORTRAIT:
				if (!a.Game.PortraitsCollected.Contains(id))
				{
					a.Game.PortraitsCollected.Add(id);
				}
				break;
			case ItemType.GOLD:
				a.Player.Gold += quantity;
				break;
			case ItemType.GEM:
				a.Player.Gem += quantity;
				break;
			}
		}

		/// <summary>Adds faction exp; each level reached grants its FactionLevelReward.</summary>
		public void AddExp(Account a, Faction faction, int exp)
		{
			bool hell = faction == Faction.HELL;
			int before = hell ? a.History.HellLevel : a.History.HeavenLevel;
			int total = (hell ? a.History.HellExp : a.History.HeavenExp) + exp;
			int after = Math.Max(before, Data.LevelForExp(total));
			if (hell)
			{
				a.History.HellExp = total;
				a.History.HellLevel = after;
			}
			else
			{
				a.History.HeavenExp = total;
				a.History.HeavenLevel = after;
			}
			foreach (FactionLevelReward reward in Data.LevelRewards)
			{
				if (reward.Faction == (hell ? Faction.HELL : Faction.HEAVEN) && reward.Level > before && reward.Level <= after)
				{
					a.Player.Gold += reward.Gold;
					a.Player.Gem += reward.Gem;
					foreach (int skin in reward.Skin ?? new List<int>())
					{
						GiveItem(a, ItemType.SKIN, skin);
					}
					foreach (int portrait in reward.Portrait ?? new List<int>())
					{
						GiveItem(a, ItemType.PORTRAIT, portrait);
					}
				}
			}
			UnlockHeroes(a);
		}

		/// <summary>
		/// Unlocks each hero whose unlock conditions the account now fulfils (its faction level and
		/// the heroes it owns). Called where levels and owned heroes change; those callers push GAMEINFO.
		/// </summary>
		public void UnlockHeroes(Account a)
		{
			foreach (HeroUnlockConditions condition in Data.UnlockConditions.Values)
			{
				List<int> unlocked = Data.HeroFaction(condition.HeroId) == Faction.HELL ? a.Game.HellHeroesUnlocked : a.Game.HeavenHeroesUnlocked;
				HeroUnlockConditions progress = null;
				if (!unlocked.Contains(condition.HeroId) && HeroUnlockConditions.HasFulfill_ReqPlayerLevelInfo(condition, ref progress, a.History, a.Game)
					&& HeroUnlockConditions.HasFulfill_ReqHeroInfo(condition, ref progress, a.Game))
				{
					unlocked.Add(condition.HeroId);
				}
			}
		}

		public ServerResult ChangeNickname(Account a, string nickname)
		{
			nickname = (nickname ?? "").Trim();
			if (nickname.Length < 3 || nickname.Length > 30 || nickname.IndexOf('#') >= 0 || nickname == a.Profile.Nickname)
			{
				return ServerResult.INVAILD_NICKNAME;
			}
			a.Profile.Nickname = nickname;
			a.Profile.BattleTag = nickname + "#" + a.UId;
			Invalidate(a, UpdateDataType.PROFILEINFO);
			return ServerResult.SUCCESS;
		}

		public void CountBattle(Account a, bool win)
		{
			string month = DateTime.UtcNow.ToString("yyyy-MM");
			int[] counts;
			if (!a.Months.TryGetValue(month, out counts))
			{
				counts = new int[2];
				a.Months[month] = counts;
			}
			counts[win ? 0 : 1]++;
			if (win)
			{
				a.Wins++;
			}
			else
			{
				a.Losses++;
			}
			if (a.TeamMember != null && a.TeamMember.Status == TeamMemberStatus.Active)
			{
				Team team;
				if (Teams.TryGetValue(a.TeamMember.TeamID, out team))
				{
					team.Info.Win += win ? 1 : 0;
					team.Info.Lose += win ? 0 : 1;
					team.Info.NetWin = team.Info.Win - team.Info.Lose;
				}
				a.TeamMember.Win += win ? 1 : 0;
				a.TeamMember.Lose += win ? 0 : 1;
				a.TeamMember.NetWin = a.TeamMember.Win - a.TeamMember.Lose;
			}
		}

		#endregion

		#region Rankings

		public static string ThisMonth()
		{
			return DateTime.UtcNow.ToString("yyyy-MM");
		}

		/// <summary>Every account by net wins, of all time or of one month ("yyyy-MM").</summary>
		public List<LeaderboardEntry> Standings(string month)
		{
			List<LeaderboardEntry> entries = new List<LeaderboardEntry>();
			foreach (Account a in Accounts.Values)
			{
				int[] counts;
				int win = a.Wins, loss = a.Losses;
				if (month != null)
				{
					if (!a.Months.TryGetValue(month, out counts))
					{
						continue;
					}
					win = counts[0];
					loss = counts[1];
				}
				entries.Add(new LeaderboardEntry() { UId = a.UId, Name = a.Profile.Nickname, Win = win, Loss = loss, NetWin = win - loss, PortraitId = a.Profile.Portrait });
			}
			entries = entries.OrderByDescending(e => e.NetWin).ThenByDescending(e => e.Win).ThenBy(e => e.UId).ToList();
			for (int i = 0; i < entries.Count; i++)
			{
				entries[i].Rank = i + 1;
			}
			return entries;
		}

		/// <summary>World: all-time place; League: place this month (0 before a battle this month).</summary>
		public Rank Rank(Account a)
		{
			LeaderboardEntry world = Standings(null).FirstOrDefault(e => e.UId == a.UId);
			LeaderboardEntry league = Standings(ThisMonth()).FirstOrDefault(e => e.UId == a.UId);
			return new Rank() { World = world != null ? world.Rank : 0, League = league != null ? league.Rank : 0 };
		}

		#endregion

		public int NewTeamId()
		{
			return _nextTeamId++;
		}

		public long NewDonationLogId()
		{
			return _nextDonationLogId++;
		}
	}
}
