// Stand-in for the game's servers (not the real server): the game server, which runs the battle
// library's Match for the two players of an accepted match and sends its events to them and to
// spectators.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using PrileTia.Endgods.BattleLogic;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Domain.Battle;
using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.Domain.HeroInfo;
using PrileTia.Endgods.Net.Photon.Dto;
using PrileTia.Endgods.Net.Photon.Enum;
using PrileTia.Endgods.Net.Result;
using PrileTia.Endgods.UserType;

namespace GameServer
{
	/// <summary>The matches waiting for or running on the game server, by MatchId.</summary>
	public class GameRooms
	{
		private readonly Server _server;
		private readonly Dictionary<long, GameRoom> _rooms = new Dictionary<long, GameRoom>();

		public GameRooms(Server server)
		{
			_server = server;
		}

		public void Create(PendingMatch match)
		{
			GameRoom room = new GameRoom(_server, this, match);
			_rooms[match.MatchId] = room;
			room.Start();
		}

		public void Remove(GameRoom room)
		{
			_rooms.Remove(room.Match.MatchId);
		}

		/// <summary>A player of the match takes its place; anyone else watches.</summary>
		public ServerResult Register(Session s, ClientGameRegisterRequest r, string token, out object response)
		{
			response = null;
			Account a = _server.FromToken(token);
			if (a == null)
			{
				return ServerResult.INVALID_TOKEN;
			}
			GameRoom room;
			if (!_rooms.TryGetValue(r.MatchId, out room))
			{
				return ServerResult.MATCH_NOT_FOUND;
			}
			if (s.Room != null && s.Room != room)
			{
				s.Room.Left(s);
			}
			s.Account = a;
			return room.Join(s, out response);
		}

		public List<MatchInfo> List(int roomTypeId)
		{
			return _rooms.Values.Where(r => roomTypeId == 0 || r.Match.RoomTypeId == roomTypeId).Select(r => r.Info()).ToList();
		}

		public int PlayerCount(int roomTypeId)
		{
			return _rooms.Values.Where(r => r.Match.RoomTypeId == roomTypeId && r.Status != MatchStatus.Ended).Sum(r => 2);
		}

		public bool Playing(Account a)
		{
			return _rooms.Values.Any(r => r.Status != MatchStatus.Ended && r.Match.Players.Contains(a));
		}
	}

	public class GameRoom
	{
		public readonly PendingMatch Match;

		private readonly Server _server;
		private readonly GameRooms _rooms;
		private readonly Session[] _players = new Session[2];
		private readonly bool[] _ready = new bool[2];
		private readonly bool[] _ended = new bool[2];
		private readonly List<Session> _spectators = new List<Session>();
		private readonly DateTime _created = DateTime.UtcNow;
		private DateTime _endedAt;
		private Match _match;
		private bool _closed;

		public GameRoom(Server server, GameRooms rooms, PendingMatch match)
		{
			_server = server;
			_rooms = rooms;
			Match = match;
		}

		public MatchStatus Status
		{
			get { return _match != null ? _match.Status : MatchStatus.Create; }
		}

		private PhotonServer Photon
		{
			get { return _server.Photon; }
		}

		public MatchInfo Info()
		{
			MatchInfo info = new MatchInfo() { MatchId = Match.MatchId, RoomTypeId = Match.RoomTypeId, MatchMode = MatchMode.OneOnOne, MatchStatus = Status,
				GameServerIP = _server.Settings.GameServerHost };
			info.Players.AddRange(Match.Players.Select(p => _server.Profile(p)));
			return info;
		}

		public void Start()
		{
			Thread tick = new Thread(TickLoop);
			tick.IsBackground = true;
			tick.Name = "Game room " + Match.MatchId;
			tick.Start();
		}

		public ServerResult Join(Session s, out object response)
		{
			int index = Array.IndexOf(Match.Players, s.Account);
			if (index >= 0)
			{
				// A player coming back on a new connection takes over from the old one.
				Session old = _players[index];
				_players[index] = s;
				if (old != null && old != s)
				{
					old.Room = null;
					Photon.Close(old);
				}
			}
			s.Room = this;
			s.PlayerIndex = index;
			// A spectator is set up as watching from player 0's side.
			response = new ClientGameRegisterResponse() { PlayerIndex = Math.Max(0, index), PlayerDecks = Match.Decks.ToList() };
			BattleJoinSucceedEventMsg joined = new BattleJoinSucceedEventMsg() { Success = true, RoomTypeId = Match.RoomTypeId, RoomId = (int)Match.MatchId, PlayerIndex = index };
			Photon.Later(delegate { Photon.Push(s, ClientEventCode.BattleRoomJoinSucceedEvent, joined); });
			if (_match == null && _players[0] != null && _players[1] != null)
			{
				CreateMatch();
			}
			return ServerResult.SUCCESS;
		}

		/// <summary>A session closed or went to another match: a player who leaves a running battle quits it.</summary>
		public void Left(Session s)
		{
			_spectators.Remove(s);
			int index = Array.IndexOf(_players, s);
			if (index >= 0)
			{
				_players[index] = null;
				if (_match != null && _match.Status != MatchStatus.Ended)
				{
					Quit(index);
				}
			}
			s.Room = null;
		}

		#region Match

		private void CreateMatch()
		{
			GameData data = _server.Data;
			MapInfo map = data.LoadMap(Match.RoomTypeId);
			if (map == null)
			{
				Console.WriteLine("GameServer: no map for PvP room " + Match.RoomTypeId);
				Broadcast(ClientEventCode.BattleRoomJoinFailedEvent, new BattleJoinSucceedEventMsg() { Success = false, Message = "No map", RoomTypeId = Match.RoomTypeId });
				CallOff(-1);
				return;
			}
			map.Id = Match.RoomTypeId;
			Match match = new Match(data.Heroes, data.Combos, data.Projectiles, data.Traps);
			match.Init(false, map);
			BattleSettings battle = _server.Settings.Battle;
			for (int i = 0; i < 2; i++)
			{
				Deck deck = Match.Decks[i] ?? new Deck();
				List<HeroStats> heroes = deck.SelectedHeroes.Where(data.Heroes.ContainsKey).Select(h => data.Heroes[h]).ToList();
				List<int> heroIds = heroes.Select(h => h.HeroId).ToList();
				List<ComboInfo> combos = deck.SelectedCombos.Where(data.Combos.ContainsKey).Select(c => data.Combos[c]).Where(c => c.HeroIds.All(heroIds.Contains)).ToList();
				match.AddPlayer(i, battle.Health, battle.Mana, heroes, combos, 0, battle.ManaRegen);
				match.Players[i].ChosenSkins = deck.SelectedSkins;
			}
			Subscribe(match);
			_match = match;
			for (int i = 0; i < 2; i++)
			{
				if (_ready[i])
				{
					_match.Ready(i);
				}
			}
		}

		public ServerResult Handle(Session s, ClientRequestCode request, string json, out object response)
		{
			response = null;
			int index = s.PlayerIndex;
			if (request == ClientRequestCode.GetMatchSyncDataRequest)
			{
				if (index < 0 && !_spectators.Contains(s))
				{
					// A spectator asks once its battle scene is up; from then on it hears the battle, first of its start,
					// with the players, if the battle runs already.
					_spectators.Add(s);
					if (_match != null && _match.Status == MatchStatus.Started)
					{
						Photon.Push(s, ClientEventCode.BattleReadyEvent, new BattleReadyEventMsg() { Args = new BattleReadyEventArgs() { Players = _match.Players } });
						Photon.Push(s, ClientEventCode.BattleStartEvent, new BattleStartEventMsg());
					}
				}
				response = new BattleSyncRespondMsg() { SyncData = _match != null ? _match.GetMatchSyncData() : new MatchSyncDataArgs() };
				return ServerResult.SUCCESS;
			}
			if (index < 0)
			{
				return ServerResult.USER_IS_NOT_REGISTERED;
			}
			switch (request)
			{
			case ClientRequestCode.BattleReadyRequest:
				response = new BattleReadyResponseMsg();
				if (!_ready[index])
				{
					_ready[index] = true;
					if (_match != null)
					{
						_match.Ready(index);
					}
				}
				return ServerResult.SUCCESS;
			case ClientRequestCode.BattleSpawnRequest:
			{
				response = new BattleSpawnResponseMsg();
				if (_match == null || _match.Status != MatchStatus.Started)
				{
					return ServerResult.MATCH_NOT_FOUND;
				}
				BattleSpawnRequestMsg r = string.IsNullOrEmpty(json) ? new BattleSpawnRequestMsg() : JsonConvert.DeserializeObject<BattleSpawnRequestMsg>(json);
				if (r.IsCombo)
				{
					_match.SpawnCombo(index, r.SlotIndex, r.LaneIndex, r.WorldPos, false);
				}
				else
				{
					_match.Spawn(index, r.SlotIndex, r.LaneIndex, false, r.WorldPos);
				}
				return ServerResult.SUCCESS;
			}
			case ClientRequestCode.BattleQuitRequest:
				response = new BattleQuitResponseMsg();
				Quit(index);
				return ServerResult.SUCCESS;
			}
			return ServerResult.INVALID_OPCODE;
		}

		private void Quit(int index)
		{
			if (_match == null)
			{
				CallOff(index);
				return;
			}
			if (_match.Status == MatchStatus.Ended)
			{
				return;
			}
			foreach (Session other in Sessions().Where(x => x != _players[index]))
			{
				Photon.Push(other, ClientEventCode.BattleQuitEvent, new BattleQuitEventMsg());
			}
			_match.Quit((byte)index);
		}

		/// <summary>Steps the battle as the client's ClientBattleManager does: every tick, and regen and updates each second.</summary>
		private void TickLoop()
		{
			int step = Math.Max(10, _server.Settings.Battle.TickMs);
			float second = 0;
			DateTime last = DateTime.UtcNow;
			while (true)
			{
				Thread.Sleep(step);
				lock (_server.Sync)
				{
					if (_closed)
					{
						return;
					}
					DateTime now = DateTime.UtcNow;
					float dt = (float)(now - last).TotalSeconds;
					last = now;
					if (_match != null && _match.Status == MatchStatus.Started)
					{
						_match.Simulate(dt);
						second += dt;
						if (second >= 1f && _match.Status == MatchStatus.Started)
						{
							second -= 1f;
							_match.PlayerRegen();
							_match.GetPeriodicalUpdate();
						}
					}
					bool over = _match != null && _match.Status == MatchStatus.Ended;
					if (over && _endedAt == DateTime.MinValue)
					{
						_endedAt = now;
					}
					if (_match == null && (now - _created).TotalSeconds > _server.Settings.Battle.StartTimeout)
					{
						CallOff(-1);
						return;
					}
					if (over && (!Sessions().Any() || (now - _endedAt).TotalSeconds > 120))
					{
						Close();
						return;
					}
				}
			}
		}

		/// <summary>The battle will not begin (a player quit or never came): the players get their entrance fees back.</summary>
		private void CallOff(int index)
		{
			Broadcast(ClientEventCode.BattleEndEvent, new BattleEndEventMsg() { Args = new BattleEndedEventArgs() { PlayerIndex = index, Result = BattleResult.Cancel } });
			foreach (Account player in Match.Players)
			{
				player.Player.Gold += Match.Fee[0];
				player.Player.Gem += Match.Fee[1];
				_server.Invalidate(player, UpdateDataType.PLAYERINFO);
			}
			Close();
		}

		private void Close()
		{
			_closed = true;
			_rooms.Remove(this);
		}

		#endregion

		#region Events

		private IEnumerable<Session> Sessions()
		{
			return _players.Where(s => s != null).Concat(_spectators);
		}

		private void Broadcast(ClientEventCode code, object payload)
		{
			foreach (Session s in Sessions().ToList())
			{
				Photon.Push(s, code, payload);
			}
		}

		private void Subscribe(Match match)
		{
			match.BattleHeroSpawnSucceed += (o, e) => Broadcast(e.IsCombo ? ClientEventCode.BattleComboSpawnEvent : ClientEventCode.BattleHeroSpawnEvent, e);
			match.BattleHeroSpawnFailed += (o, e) => Broadcast(ClientEventCode.BattleHeroSpawnFailedEvent, new BattleHeroSpawnedFailedEventMsg() { Args = e });
			match.BattleHeroUpdated += (o, e) => Broadcast(ClientEventCode.BattleHeroUpdateEvent, e);
			match.BattleHeroStateChanged += (o, e) => Broadcast(ClientEventCode.BattleHeroStateChangeEvent, e);
			match.BattleReady += (o, e) =>
			{
				foreach (Session s in Sessions().ToList())
				{
					Photon.Push(s, ClientEventCode.BattleReadyEvent, new BattleReadyEventMsg() { Args = e, PlayerIndex = (byte)Math.Max(0, s.PlayerIndex),
						TeamIndex = (byte)Math.Max(0, s.PlayerIndex) });
				}
			};
			match.BattleStarted += (o, e) => Broadcast(ClientEventCode.BattleStartEvent, new BattleStartEventMsg());
			match.BattlePaused += (o, e) => Broadcast(ClientEventCode.BattleMatchPauseEvent, new BattlePauseEventMsg() { Args = e });
			match.BattleEnded += (o, e) => Ended(e);
			match.BattleUpdated += (o, e) => Broadcast(ClientEventCode.BattleMatchUpdateEvent, e);
			match.BattleObjectRemoved += (o, e) => Broadcast(ClientEventCode.BattleObjectRemovedEvent, e);
			match.BattleProjectileSpawned += (o, e) => Broadcast(ClientEventCode.BattleProjectileSpawnEvent, e);
			match.BattleProjectileUpdated += (o, e) => Broadcast(ClientEventCode.BattleProjectileUpdateEvent, e);
			match.BattleProjectileHit += (o, e) => Broadcast(ClientEventCode.BattleProjectileHitEvent, e);
			match.BattleTrapSpawned += (o, e) => Broadcast(ClientEventCode.BattleTrapSpawned, e);
			match.BattleTrapUpdated += (o, e) => Broadcast(ClientEventCode.BattleTrapUpdated, e);
			match.BattleEffectApplied += (o, e) => Broadcast(ClientEventCode.BattleEffectAppliedEvent, e);
			match.BattleEffectRemoved += (o, e) => Broadcast(ClientEventCode.BattleEffectRemovedEvent, e);
			match.BattleArtifactHit += (o, e) => Broadcast(ClientEventCode.BattleArtifactHitEvent, e);
			match.BattleHeroHit += (o, e) => Broadcast(ClientEventCode.BattleHeroHitEvent, e);
			match.BattleHeroPlayerIndexChanged += (o, e) => Broadcast(ClientEventCode.BattleHeroPlayerIndexChanged, new BattleHeroPlayerIndexChangedMsg() { Args = e });
		}

		/// <summary>
		/// One player's result: counted on the leaderboards, its reward (gold and exp in the deck's
		/// faction) granted and written into the end event, and kept for AddBattleReward and the spin.
		/// </summary>
		private void Ended(BattleEndedEventArgs e)
		{
			int index = e.PlayerIndex;
			if (index >= 0 && index < 2 && !_ended[index] && e.Result != BattleResult.Invalid && e.Result != BattleResult.Cancel)
			{
				_ended[index] = true;
				Account a = Match.Players[index];
				RewardSettings reward = _server.Settings.PvpReward;
				bool win = e.Result == BattleResult.Win;
				if (win || e.Result == BattleResult.Lose)
				{
					_server.CountBattle(a, win);
				}
				e.RewardType = BattleRewardType.Gold;
				e.RewardAmount = win ? reward.WinGold : reward.LoseGold;
				e.Exp = win ? reward.WinExp : reward.LoseExp;
				a.Player.Gold += e.RewardAmount;
				_server.AddExp(a, Match.Decks[index] != null ? Match.Decks[index].Faction : Faction.HEAVEN, e.Exp);
				a.LastBattle = new BattleOutcome() { RoomTypeId = Match.RoomTypeId, Result = e.Result,
					Prize = new Chest() { rewardItemType = BattleRewardType.Gold, rewardAmount = e.RewardAmount } };
				_server.Invalidate(a, UpdateDataType.PLAYERINFO | UpdateDataType.HISTORYRECORDINFO | UpdateDataType.GAMEINFO);
			}
			Broadcast(ClientEventCode.BattleEndEvent, new BattleEndEventMsg() { Args = e });
		}

		#endregion
	}
}
