// Stand-in for the game's servers (not the real server): the Photon lobby's requests (registration,
// player data, decks, shop, gifts, PvE progress, PvP rooms and matchmaking, battle rewards).
// Teams, donations and boss fights are in Community.cs, the game server's requests in GameRoom.cs.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.Domain.HeroInfo;
using PrileTia.Endgods.Net.Photon.Dto;
using PrileTia.Endgods.Net.Photon.Enum;
using PrileTia.Endgods.Net.Result;
using PrileTia.Endgods.UserType;

namespace GameServer
{
	/// <summary>Two players offered a match, waiting for both to accept.</summary>
	public class PendingMatch
	{
		public long MatchId;
		public int RoomTypeId;
		public Account[] Players = new Account[2];
		public Deck[] Decks = new Deck[2];
		public bool[] Accepted = new bool[2];
		/// <summary>The entrance fee each player paid (gold, gems).</summary>
		public int[] Fee = new int[2];
	}

	public partial class Lobby
	{
		private class Seeker
		{
			public Session Session;
			public int RoomTypeId;
			public Deck Deck;
			/// <summary>The friend a targeted (friend PvP) request waits for; 0 for random matchmaking.</summary>
			public long Target;
		}

		private readonly Server _server;
		private readonly Random _random = new Random();
		private readonly List<Seeker> _queue = new List<Seeker>();
		private readonly List<PendingMatch> _pending = new List<PendingMatch>();
		private long _nextMatchId = 1;

		public Lobby(Server server)
		{
			_server = server;
		}

		private PhotonServer Photon
		{
			get { return _server.Photon; }
		}

		private static T Read<T>(string json) where T : new()
		{
			return string.IsNullOrEmpty(json) ? new T() : JsonConvert.DeserializeObject<T>(json) ?? new T();
		}

		/// <summary>Runs one request of a session; the answer's payload goes to response.</summary>
		public ServerResult Handle(Session s, byte code, string json, string token, out object response)
		{
			response = null;
			ClientRequestCode request = (ClientRequestCode)code;
			if (request == ClientRequestCode.RegisterRequest)
			{
				return Register(s, token);
			}
			if (request == ClientRequestCode.ClientGameRegisterRequest)
			{
				return _server.Rooms.Register(s, Read<ClientGameRegisterRequest>(json), token, out response);
			}
			if (s.Account == null)
			{
				return ServerResult.USER_IS_NOT_REGISTERED;
			}
			if (!string.IsNullOrEmpty(token) && _server.FromToken(token) != s.Account)
			{
				// The session outlived its token: the client is asked to log in again.
				Photon.Push(s, ClientEventCode.ReLoginNewLobby, new ReLoginEvent());
				return ServerResult.INVALID_TOKEN;
			}
			Account a = s.Account;
			switch (request)
			{
			case ClientRequestCode.UnregisterRequest:
				Left(s);
				s.Account = null;
				response = new UnregisterResponse();
				return ServerResult.SUCCESS;
			case ClientRequestCode.GetPlayerInfoRequest:
				return PlayerData(a, Read<PlayerInfoRequest>(json).UId, x => { x.Player.Ranking = _server.Rank(x); return new PlayerInfoResponse() { PlayerInfo = x.Player }; }, out response);
			case ClientRequestCode.GetGameInfoRequest:
				return PlayerData(a, Read<GameInfoRequest>(json).UId, x => new GameInfoResponse() { GameInfo = x.Game }, out response);
			case ClientRequestCode.GetHistoryRecordRequest:
				return PlayerData(a, Read<HistoryRecordRequest>(json).UId, x => new HistoryRecordResponse() { HistoryRecord = x.History }, out response);
			case ClientRequestCode.GetProfileInfoRequest:
				return PlayerData(a, Read<ProfileInfoRequest>(json).UId, x => new ProfileInfoResponse() { ProfileInfo = _server.Profile(x) }, out response);
			case ClientRequestCode.GetTeamMemberInfoRequest:
				return PlayerData(a, Read<GetTeamMemberInfoRequest>(json).TeamMemberID, x => new GetTeamMemberInfoResponse() { TeamMemberInfo = x.TeamMember }, out response);
			case ClientRequestCode.GetUnlockHeroConditionRequest:
			{
				HeroUnlockConditions condition;
				if (!_server.Data.UnlockConditions.TryGetValue(Read<UnlockHeroConditionRequest>(json).HeroId, out condition))
				{
					return ServerResult.INVALID_ITEMID;
				}
				response = new UnlockHeroConditionResponse() { condition = condition };
				return ServerResult.SUCCESS;
			}
			case ClientRequestCode.UnlockHeroRequest:
				response = new UnlockHeroResponse();
				return UnlockHero(a, Read<UnlockHeroRequest>(json));
			case ClientRequestCode.SaveCompletedPVELevelRequest:
				response = new SaveCompletedPVELevelResponse();
				return SaveLevel(a, Read<SaveCompletedPVELevelRequest>(json));
			case ClientRequestCode.BuyHeroRequest:
				response = new BuyHeroResponse();
				return Buy(a, ItemType.HERO, Read<BuyHeroRequest>(json).HeroId);
			case ClientRequestCode.BuyHeroSkinRequest:
				response = new BuyHeroSkinResponse();
				return Buy(a, ItemType.SKIN, Read<BuyHeroSkinRequest>(json).HeroSkinId);
			case ClientRequestCode.BuyPortraitRequest:
				response = new BuyPortraitResponse();
				return Buy(a, ItemType.PORTRAIT, Read<BuyPortraitRequest>(json).PortraitId);
			case ClientRequestCode.GiftItemRequest:
				response = new GiftItemResponse();
				return Gift(a, Read<GiftItemRequest>(json));
			case ClientRequestCode.RecieveGiftRequest:
				response = new RecieveGiftResponse();
				return ReceiveGift(a, Read<RecieveGiftRequest>(json).giftPos);
			case ClientRequestCode.RemoveHeroesDeckRequest:
			{
				response = new RemoveHeroesDeckResponse();
				string name = Read<RemoveHeroesDeckRequest>(json).DeckName ?? "";
				if (!a.Game.HeroesDeck.Remove(name))
				{
					return ServerResult.HEROES_DECK_IS_EMPTY;
				}
				_server.Invalidate(a, UpdateDataType.GAMEINFO);
				return ServerResult.SUCCESS;
			}
			case ClientRequestCode.OverwriteHeroesDeckRequest:
			{
				response = new OverwriteHeroesDeckResponse();
				OverwriteHeroesDeckRequest r = Read<OverwriteHeroesDeckRequest>(json);
				ServerResult check = CheckDeck(a, r.Deck);
				if (check != ServerResult.SUCCESS)
				{
					return check;
				}
				a.Game.HeroesDeck[r.DeckName ?? ""] = r.Deck;
				_server.Invalidate(a, UpdateDataType.GAMEINFO);
				return ServerResult.SUCCESS;
			}
			case ClientRequestCode.UpdateWishlistRequest:
			{
				response = new UpdateWishlistResponse();
				UpdateWishlistRequest r = Read<UpdateWishlistRequest>(json);
				string key = r.ItemType + ":" + r.ItemId;
				if (r.IsAdd && a.Wishlist.Contains(key))
				{
					return ServerResult.WISHLIST_ITEM_ALREADY_ADDED;
				}
				if (r.IsAdd)
				{
					a.Wishlist.Add(key);
				}
				else if (!a.Wishlist.Remove(key))
				{
					return ServerResult.INVALID_ITEMID;
				}
				return ServerResult.SUCCESS;
			}
			case ClientRequestCode.ChangeHeroSkinRequest:
			{
				response = new ChangeHeroSkinResponse();
				ChangeHeroSkinRequest r = Read<ChangeHeroSkinRequest>(json);
				HeroSkins skins;
				if (!a.Game.HeavenHeroesPurchased.TryGetValue(r.HeroID.ToString(), out skins) && !a.Game.HellHeroesPurchased.TryGetValue(r.HeroID.ToString(), out skins))
				{
					return ServerResult.ITEM_NOT_PURCHASED;
				}
				if (r.SkinID != 0 && !a.Game.HeroSkinCollected.Contains(r.SkinID))
				{
					return ServerResult.ITEM_NOT_PURCHASED;
				}
				skins.CurrentSkin = r.SkinID;
				_server.Invalidate(a, UpdateDataType.GAMEINFO);
				return ServerResult.SUCCESS;
			}
			case ClientRequestCode.ChangeUserPortraitRequest:
			{
				response = new ChangeUserPortraitResponse();
				int portrait = Read<ChangeUserPortraitRequest>(json).PortraitID;
				if (portrait != _server.Settings.NewPlayer.Portrait && !a.Game.PortraitsCollected.Contains(portrait))
				{
					return ServerResult.ITEM_NOT_PURCHASED;
				}
				a.Profile.Portrait = portrait;
				_server.Invalidate(a, UpdateDataType.PROFILEINFO);
				return ServerResult.SUCCESS;
			}
			case ClientRequestCode.ChangeAvatarRequest:
			{
				response = new ChangeAvatarResponse();
				int avatar = Read<ChangeAvatarRequest>(json).AvatarId;
				if (_server.Data.Avatars.Count > 0 && !_server.Data.Avatars.Any(x => x.AvatarId == avatar))
				{
					return ServerResult.INVALID_ITEMID;
				}
				a.Profile.AvatarId = avatar;
				_server.Invalidate(a, UpdateDataType.PROFILEINFO);
				return ServerResult.SUCCESS;
			}
			case ClientRequestCode.ChangeNickNameRequest:
				response = new ChangeNickNameResponse();
				return _server.ChangeNickname(a, Read<ChangeNickNameRequest>(json).NickName);
			case ClientRequestCode.CompleteTutorialRequest:
				response = new CompleteTutorialResponse();
				a.CompletedTutorial = Math.Max(a.CompletedTutorial, Read<CompleteTutorialRequest>(json).CompletedTutorial);
				return ServerResult.SUCCESS;
			case ClientRequestCode.GetLatestPriceHeroRequest:
				response = new GetLatestPriceHeroResponse() { LatestHeroPriceInfos = _server.Data.HeroPrices.Select(p => HeroPrice(p)).ToList() };
				return ServerResult.SUCCESS;
			case ClientRequestCode.GetLatestPriceItemRequest:
			{
				ItemType type = Read<GetLatestPriceItemRequest>(json).itemType;
				List<ItemPriceInfo> prices = type == ItemType.SKIN ? _server.Data.SkinPrices : type == ItemType.PORTRAIT ? _server.Data.PortraitPrices : new List<ItemPriceInfo>();
				response = new GetLatestPriceItemResponse() { itemType = type, LatestItemPriceInfos = prices.Select(p => ItemPrice(type, p)).ToList() };
				return ServerResult.SUCCESS;
			}
			case ClientRequestCode.GetPVPRoomsRequest:
				response = new GetPVPRoomsResponse() { RoomList = Rooms() };
				return ServerResult.SUCCESS;
			case ClientRequestCode.FindMatchRequest:
			{
				response = new FindMatchResponse();
				FindMatchRequest r = Read<FindMatchRequest>(json);
				return Seek(s, r.RoomTypeId, r.Deck, 0);
			}
			case ClientRequestCode.FindTargetMatchRequest:
			{
				response = new FindTargetMatchResponse();
				FindTargetMatchRequest r = Read<FindTargetMatchRequest>(json);
				return r.OpponentId == 0 || r.OpponentId == a.UId ? ServerResult.INVALID_USERID : Seek(s, r.RoomTypeId, r.Deck, r.OpponentId);
			}
			case ClientRequestCode.AcceptMatchRequest:
				response = new AcceptMatchResponse();
				return Accept(a, Read<AcceptMatchRequest>(json).MatchId);
			case ClientRequestCode.DeclineMatchRequest:
			{
				response = new DeclineMatchResponse();
				PendingMatch match = _pending.FirstOrDefault(m => m.MatchId == Read<DeclineMatchRequest>(json).MatchId && m.Players.Contains(a));
				if (match == null)
				{
					return ServerResult.MATCH_NOT_FOUND;
				}
				Cancel(match, a);
				return ServerResult.SUCCESS;
			}
			case ClientRequestCode.LeaveMatchMakingRequest:
				Left(s);
				return ServerResult.SUCCESS;
			case ClientRequestCode.GetMatchListRequest:
				response = new GetMatchListResponse() { MatchList = _server.Rooms.List(Read<GetMatchListRequest>(json).RoomTypeId) };
				return ServerResult.SUCCESS;
			case ClientRequestCode.AddBattleRewardRequest:
				if (a.LastBattle == null)
				{
					return ServerResult.FAILURE;
				}
				response = new AddBattleRewardResponse() { PrizeWon = a.LastBattle.Prize };
				return ServerResult.SUCCESS;
			case ClientRequestCode.SpinBattleRewardRequest:
				return Spin(a, out response);
			case ClientRequestCode.BattleReadyRequest:
			case ClientRequestCode.BattleSpawnRequest:
			case ClientRequestCode.BattleQuitRequest:
			case ClientRequestCode.GetMatchSyncDataRequest:
				if (s.Room == null)
				{
					return ServerResult.MATCH_NOT_FOUND;
				}
				return s.Room.Handle(s, request, json, out response);
			default:
				return HandleCommunity(a, request, json, out response);
			}
		}

		#region Registration and player data

		/// <summary>Binds the session to the token's account; a second lobby session of the account is kicked: it is told
		/// so and no longer stands for the account, but stays connected (the kicked client logs out when its player
		/// closes the notice; a dropped connection would make it reconnect and take the account back).</summary>
		private ServerResult Register(Session s, string token)
		{
			Account a = _server.FromToken(token);
			if (a == null)
			{
				return ServerResult.INVALID_TOKEN;
			}
			Session old = Photon.LobbySession(a.UId);
			if (old != null && old != s)
			{
				Photon.Push(old, ClientEventCode.DuplicatedRegistration, null);
				Left(old);
				old.Account = null;
			}
			s.Account = a;
			return ServerResult.SUCCESS;
		}

		private ServerResult PlayerData(Account a, long uid, Func<Account, object> answer, out object response)
		{
			Account subject = uid == 0 || uid == a.UId ? a : _server.Find(uid);
			response = subject != null ? answer(subject) : null;
			return subject != null ? ServerResult.SUCCESS : ServerResult.INVALID_USERID;
		}

		/// <summary>Called when a session closes or leaves matchmaking: its queue place and offered match end.</summary>
		public void Left(Session s)
		{
			_queue.RemoveAll(x => x.Session == s);
			if (s.Account != null && !s.OnGamePort)
			{
				foreach (PendingMatch match in _pending.Where(m => m.Players.Contains(s.Account)).ToList())
				{
					Cancel(match, s.Account);
				}
			}
		}

		#endregion

		#region Heroes, shop, gifts

		private ServerResult UnlockHero(Account a, UnlockHeroRequest r)
		{
			if (!_server.Data.Heroes.ContainsKey(r.HeroId))
			{
				return ServerResult.INVALID_ITEMID;
			}
			List<int> unlocked = _server.Data.HeroFaction(r.HeroId) == Faction.HELL ? a.Game.HellHeroesUnlocked : a.Game.HeavenHeroesUnlocked;
			if (unlocked.Contains(r.HeroId))
			{
				return ServerResult.ITEM_ALREADY_ADDED;
			}
			HeroUnlockConditions condition;
			if (!r.isForce && _server.Data.UnlockConditions.TryGetValue(r.HeroId, out condition))
			{
				HeroUnlockConditions progress = null;
				if (!HeroUnlockConditions.HasFulfill_ReqPlayerLevelInfo(condition, ref progress, a.History, a.Game))
				{
					return ServerResult.LEVEL_NOT_ALLOWED;
				}
				if (!HeroUnlockConditions.HasFulfill_ReqHeroInfo(condition, ref progress, a.Game))
				{
					return ServerResult.INVALID_HERO_NOT_UNLOCKED;
				}
			}
			unlocked.Add(r.HeroId);
			_server.Invalidate(a, UpdateDataType.GAMEINFO);
			return ServerResult.SUCCESS;
		}

		private bool Unlocked(Account a, int heroId)
		{
			return !_server.Data.UnlockConditions.ContainsKey(heroId) || a.Game.HeavenHeroesUnlocked.Contains(heroId) || a.Game.HellHeroesUnlocked.Contains(heroId);
		}

		private int UnitsLeft(ItemType type, int id, int units)
		{
			int sold;
			_server.UnitsSold.TryGetValue(type + ":" + id, out sold);
			return Math.Max(0, units - sold);
		}

		private HeroPriceInfo HeroPrice(HeroPriceInfo p)
		{
			return new HeroPriceInfo() { HeroId = p.HeroId, Gold = p.Gold, Gem = p.Gem, BuyNowGem = p.BuyNowGem, GiftGem = p.GiftGem,
				isLimitedEdition = p.isLimitedEdition, UnitAvailable = p.isLimitedEdition ? UnitsLeft(ItemType.HERO, p.HeroId, p.UnitAvailable) : p.UnitAvailable,
				AvailableBefore = p.AvailableBefore };
		}

		private ItemPriceInfo ItemPrice(ItemType type, ItemPriceInfo p)
		{
			return new ItemPriceInfo() { ItemId = p.ItemId, Gold = p.Gold, Gem = p.Gem, GiftGem = p.GiftGem, isLimitedEdition = p.isLimitedEdition,
				UnitAvailable = p.isLimitedEdition ? UnitsLeft(type, p.ItemId, p.UnitAvailable) : p.UnitAvailable, AvailableBefore = p.AvailableBefore };
		}

		/// <summary>The offer of an item: gold, gem, gift gem, limited, units left, available before; null when not on sale.</summary>
		private object[] Offer(ItemType type, int id)
		{
			if (type == ItemType.HERO)
			{
				HeroPriceInfo hero = _server.Data.HeroPrice(id);
				return hero == null || !_server.Data.Heroes.ContainsKey(id) ? null : new object[] { hero.Gold, hero.Gem, hero.GiftGem, hero.isLimitedEdition,
					UnitsLeft(type, id, hero.UnitAvailable), hero.AvailableBefore };
			}
			ItemPriceInfo item = _server.Data.ItemPrice(type, id);
			return item == null ? null : new object[] { item.Gold, item.Gem, item.GiftGem, item.isLimitedEdition, UnitsLeft(type, id, item.UnitAvailable), (DateTime?)item.AvailableBefore };
		}

		private ServerResult CheckOffer(object[] offer, ItemType type, int id)
		{
			if (offer == null)
			{
				return ServerResult.INVALID_ITEMID;
			}
			if ((bool)offer[3] && (int)offer[4] <= 0)
			{
				return ServerResult.INVALID_NO_UNIT_AVAILABLE;
			}
			DateTime? before = (DateTime?)offer[5];
			if (before.HasValue && before.Value > DateTime.MinValue && before.Value < DateTime.UtcNow)
			{
				return ServerResult.INVAILD_LIMIT_REACHED;
			}
			return ServerResult.SUCCESS;
		}

		private void Sold(ItemType type, int id)
		{
			string key = type + ":" + id;
			int sold;
			_server.UnitsSold.TryGetValue(key, out sold);
			_server.UnitsSold[key] = sold + 1;
		}

		/// <summary>Buys a hero at its gem price, a skin or portrait at its gold price (as the client's shop checks).</summary>
		private ServerResult Buy(Account a, ItemType type, int id)
		{
			object[] offer = Offer(type, id);
			ServerResult check = CheckOffer(offer, type, id);
			if (check != ServerResult.SUCCESS)
			{
				return check;
			}
			if (_server.Owns(a, type, id))
			{
				return ServerResult.ITEM_ALREADY_PURCHASED;
			}
			if (type == ItemType.HERO && !Unlocked(a, id))
			{
				return ServerResult.INVALID_HERO_NOT_UNLOCKED;
			}
			if (!(type == ItemType.HERO ? _server.Charge(a, 0, (int)offer[1]) : _server.Charge(a, (int)offer[0], 0)))
			{
				return ServerResult.INSUFFICENT_GOLDS_OR_GEMS;
			}
			Sold(type, id);
			_server.GiveItem(a, type, id);
			a.Wishlist.Remove(type + ":" + id);
			_server.Invalidate(a, UpdateDataType.PLAYERINFO | UpdateDataType.GAMEINFO);
			return ServerResult.SUCCESS;
		}

		/// <summary>Sends a hero, skin or portrait to another player for its gift gem price; it waits in their gift list.</summary>
		private ServerResult Gift(Account a, GiftItemRequest r)
		{
			Account receiver = _server.Find(r.RecieverUId);
			if (receiver == null || receiver == a)
			{
				return ServerResult.INVALID_USERID;
			}
			object[] offer = Offer(r.ItemType, r.ItemId);
			ServerResult check = CheckOffer(offer, r.ItemType, r.ItemId);
			if (check != ServerResult.SUCCESS)
			{
				return check;
			}
			if (_server.Owns(receiver, r.ItemType, r.ItemId))
			{
				return ServerResult.ITEM_ALREADY_PURCHASED;
			}
			if (receiver.Game.GiftsList.Any(g => g.ItemType == r.ItemType && g.ItemId == r.ItemId))
			{
				return ServerResult.ITEM_ALREADY_ADDED;
			}
			int gem = (int)offer[2] > 0 ? (int)offer[2] : (int)offer[1];
			if (!_server.Charge(a, 0, gem))
			{
				return ServerResult.INSUFFICENT_GOLDS_OR_GEMS;
			}
			Sold(r.ItemType, r.ItemId);
			receiver.Game.GiftsList.Add(new GiftListItem() { SenderId = a.UId, ItemType = r.ItemType, ItemId = r.ItemId, ItemQuantity = 1, Message = r.message, SentDate = DateTime.UtcNow });
			_server.Invalidate(a, UpdateDataType.PLAYERINFO);
			_server.Invalidate(receiver, UpdateDataType.GAMEINFO);
			Photon.Push(Photon.LobbySession(receiver.UId), ClientEventCode.ReceiveGiftEvent, null);
			return ServerResult.SUCCESS;
		}

		private ServerResult ReceiveGift(Account a, int position)
		{
			if (a.Game.GiftsList.Count == 0)
			{
				return ServerResult.GIFTLIST_IS_EMPTY;
			}
			if (position < 0 || position >= a.Game.GiftsList.Count)
			{
				return ServerResult.GIFT_DOES_NOT_EXIST;
			}
			GiftListItem gift = a.Game.GiftsList[position];
			a.Game.GiftsList.RemoveAt(position);
			_server.GiveItem(a, gift.ItemType, gift.ItemId, gift.ItemQuantity);
			a.Wishlist.Remove(gift.ItemType + ":" + gift.ItemId);
			_server.Invalidate(a, UpdateDataType.GAMEINFO | UpdateDataType.PLAYERINFO);
			return ServerResult.SUCCESS;
		}

		private ServerResult CheckDeck(Account a, Deck deck)
		{
			if (deck == null || deck.SelectedHeroes == null || deck.SelectedHeroes.Count == 0)
			{
				return ServerResult.HEROES_DECK_IS_EMPTY;
			}
			foreach (int hero in deck.SelectedHeroes)
			{
				if (!_server.Owns(a, ItemType.HERO, hero))
				{
					return ServerResult.ITEM_NOT_PURCHASED;
				}
			}
			return ServerResult.SUCCESS;
		}

		#endregion

		#region PvE

		/// <summary>Records the stage and its stars and grants the level's reward (the replay reward after the first time);
		/// a lost level (no star) is not completed and gets nothing, as the client shows.</summary>
		private ServerResult SaveLevel(Account a, SaveCompletedPVELevelRequest r)
		{
			if (r.StarRating <= 0)
			{
				return ServerResult.SUCCESS;
			}
			Dictionary<string, int> completed = r.Faction == Faction.HELL ? a.History.CompletedHellStage : a.History.CompletedHeavenStage;
			string key = r.StageId.ToString();
			bool first = !completed.ContainsKey(key);
			completed[key] = first ? r.StarRating : Math.Max(completed[key], r.StarRating);
			LevelInfo level = _server.Data.Levels.FirstOrDefault(l => l.LevelId == r.StageId);
			if (level != null)
			{
				a.Player.Gold += first ? level.Gold : level.ReplayGold;
				a.Player.Gem += first ? level.Gem : level.ReplayGem;
				_server.AddExp(a, r.Faction, first ? level.Exp : level.ReplayExp);
			}
			_server.Invalidate(a, UpdateDataType.HISTORYRECORDINFO | UpdateDataType.PLAYERINFO | UpdateDataType.GAMEINFO);
			return ServerResult.SUCCESS;
		}

		#endregion

		#region PvP rooms and matchmaking

		/// <summary>The rooms with their players; a room without a schedule is open all of today.</summary>
		private List<RoomEntry> Rooms()
		{
			DateTime today = DateTime.UtcNow.Date;
			List<RoomEntry> rooms = new List<RoomEntry>();
			foreach (RoomEntry room in _server.Data.Rooms)
			{
				RoomEntry copy = JsonConvert.DeserializeObject<RoomEntry>(JsonConvert.SerializeObject(room));
				if (copy.OpenTime == DateTime.MinValue)
				{
					copy.OpenTime = today;
					copy.NextOpenTime = today.AddDays(1);
				}
				copy.PlayerCount = _queue.Count(x => x.RoomTypeId == room.RoomTypeId) + _server.Rooms.PlayerCount(room.RoomTypeId);
				rooms.Add(copy);
			}
			return rooms;
		}

		private bool Open(RoomEntry room)
		{
			DateTime now = DateTime.UtcNow;
			if (now >= room.OpenTime && now < room.OpenTime.AddMinutes(room.OpenDuration))
			{
				return true;
			}
			return room.NextOpenTime.HasValue && now >= room.NextOpenTime.Value && now < room.NextOpenTime.Value.AddMinutes(room.NextOpenDuration);
		}

		private int[] EntranceFee(int roomTypeId)
		{
			JObject row = _server.Data.Row(GameData.PVPRoomRepoID, roomTypeId);
			return new int[] { GameData.RowInt(row, "cost_gold"), GameData.RowInt(row, "cost_gems") };
		}

		private ServerResult Seek(Session s, int roomTypeId, Deck deck, long target)
		{
			Account a = s.Account;
			RoomEntry room = Rooms().FirstOrDefault(x => x.RoomTypeId == roomTypeId);
			if (room == null)
			{
				return ServerResult.INVALID_ITEMID;
			}
			if (!Open(room))
			{
				return ServerResult.ROOM_CLOSED;
			}
			ServerResult check = room.SkipHeroCheck && deck != null ? ServerResult.SUCCESS : CheckDeck(a, deck);
			if (check != ServerResult.SUCCESS)
			{
				return check;
			}
			JObject row = _server.Data.Row(GameData.PVPRoomRepoID, roomTypeId);
			int level = deck != null && deck.Faction == Faction.HELL ? a.History.HellLevel : a.History.HeavenLevel;
			if ((row != null && row["min_level"] != null && level < GameData.RowInt(row, "min_level")) || (row != null && row["max_level"] != null && level > GameData.RowInt(row, "max_level")))
			{
				return ServerResult.LEVEL_NOT_ALLOWED;
			}
			int[] fee = EntranceFee(roomTypeId);
			if (a.Player.Gold < fee[0] || a.Player.Gem < fee[1])
			{
				return ServerResult.INSUFFICENT_GOLDS_OR_GEMS;
			}
			if (_pending.Any(m => m.Players.Contains(a)) || _server.Rooms.Playing(a))
			{
				return ServerResult.MATCHMAKING_FAIL_DUE_TO_EXISTING_MATCH;
			}
			_queue.RemoveAll(x => x.Session.Account == a);
			Seeker me = new Seeker() { Session = s, RoomTypeId = roomTypeId, Deck = deck, Target = target };
			Seeker partner = _queue.FirstOrDefault(x => x.RoomTypeId == roomTypeId && x.Session.Account != a
				&& (target == 0 ? x.Target == 0 : x.Target == a.UId && x.Session.Account.UId == target));
			if (partner == null)
			{
				_queue.Add(me);
				return ServerResult.SUCCESS;
			}
			_queue.Remove(partner);
			PendingMatch match = new PendingMatch() { MatchId = _nextMatchId++, RoomTypeId = roomTypeId };
			match.Players[0] = partner.Session.Account;
			match.Decks[0] = partner.Deck;
			match.Players[1] = a;
			match.Decks[1] = deck;
			_pending.Add(match);
			for (int i = 0; i < 2; i++)
			{
				Account other = match.Players[1 - i];
				Deck otherDeck = match.Decks[1 - i];
				FindMatchEvent offer = new FindMatchEvent() { OpponentId = other.UId, GameServerIP = _server.Settings.GameServerHost, MatchId = match.MatchId,
					OpponentLevel = otherDeck.Faction == Faction.HELL ? other.History.HellLevel : other.History.HeavenLevel,
					OpponentNickname = other.Profile.Nickname, OpponentBattleTag = other.Profile.BattleTag, OpponentPortraitId = other.Profile.Portrait,
					OpponentWins = other.Wins, OpponentLoses = other.Losses, OpponentDeck = otherDeck, OpponentTeamIndex = (byte)(1 - i), AvatarId = other.Profile.AvatarId };
				Session session = Photon.LobbySession(match.Players[i].UId);
				Photon.Later(delegate { Photon.Push(session, ClientEventCode.FindMatchEvent, offer); });
			}
			return ServerResult.SUCCESS;
		}

		/// <summary>Once both players accept, the entrance fees are paid and the match waits on the game server.</summary>
		private ServerResult Accept(Account a, long matchId)
		{
			PendingMatch match = _pending.FirstOrDefault(m => m.MatchId == matchId && m.Players.Contains(a));
			if (match == null)
			{
				return ServerResult.MATCH_NOT_FOUND;
			}
			match.Accepted[Array.IndexOf(match.Players, a)] = true;
			if (!match.Accepted[0] || !match.Accepted[1])
			{
				return ServerResult.SUCCESS;
			}
			_pending.Remove(match);
			int[] fee = EntranceFee(match.RoomTypeId);
			if (match.Players.Any(p => p.Player.Gold < fee[0] || p.Player.Gem < fee[1]))
			{
				Cancel(match, null);
				return ServerResult.INSUFFICENT_GOLDS_OR_GEMS;
			}
			match.Fee = fee;
			foreach (Account player in match.Players)
			{
				_server.Charge(player, fee[0], fee[1]);
				_server.Invalidate(player, UpdateDataType.PLAYERINFO);
			}
			_server.Rooms.Create(match);
			foreach (Account player in match.Players)
			{
				Session session = Photon.LobbySession(player.UId);
				PvpAcceptEvent accepted = new PvpAcceptEvent() { GameServerIP = _server.Settings.GameServerHost, MatchId = match.MatchId };
				Photon.Later(delegate { Photon.Push(session, ClientEventCode.PvpAccepted, accepted); });
			}
			return ServerResult.SUCCESS;
		}

		/// <summary>Ends an offered match; the players other than the one who declined hear of it.</summary>
		private void Cancel(PendingMatch match, Account by)
		{
			_pending.Remove(match);
			foreach (Account player in match.Players)
			{
				if (player != by)
				{
					Session session = Photon.LobbySession(player.UId);
					Photon.Later(delegate { Photon.Push(session, ClientEventCode.PvpRejected, new PvpRejectEvent()); });
				}
			}
		}

		/// <summary>After a win in a room whose row has spinreward, one spin of the settings' SpinPrizes.</summary>
		private ServerResult Spin(Account a, out object response)
		{
			response = null;
			List<Chest> prizes = _server.Settings.SpinPrizes;
			JObject room = a.LastBattle != null ? _server.Data.Row(GameData.PVPRoomRepoID, a.LastBattle.RoomTypeId) : null;
			if (a.LastBattle == null || a.LastBattle.Result != BattleResult.Win || a.LastBattle.Spun || prizes.Count == 0
				|| (room != null && room["spinreward"] != null && GameData.RowString(room, "spinreward") != "true"))
			{
				return ServerResult.FAILURE;
			}
			a.LastBattle.Spun = true;
			Chest won = prizes[_random.Next(prizes.Count)];
			switch (won.rewardItemType)
			{
			case BattleRewardType.Gold:
				a.Player.Gold += won.rewardAmount;
				break;
			case BattleRewardType.Gem:
				a.Player.Gem += won.rewardAmount;
				break;
			case BattleRewardType.Hero:
				_server.GiveItem(a, ItemType.HERO, won.itemID);
				break;
			case BattleRewardType.Skin:
				_server.GiveItem(a, ItemType.SKIN, won.itemID);
				break;
			}
			_server.Invalidate(a, UpdateDataType.PLAYERINFO | UpdateDataType.GAMEINFO);
			response = new SpinBattleRewardResponse() { PrizeWon = won, PrizeMiss = prizes.Where(p => p != won).ToList() };
			return ServerResult.SUCCESS;
		}

		#endregion
	}
}
