using System.Collections.Generic;
using PrileTia.Endgods.BattleLogic;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Domain.Battle;
using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.Domain.HeroInfo;
using PrileTia.Endgods.Net;
using PrileTia.Endgods.Net.Photon.Dto;
using PrileTia.Endgods.Net.Photon.Enum;
using PrileTia.Endgods.Net.Result;

namespace Assets.Scripts.ClientBattleTest
{
	/// <summary>
	/// A PvP match played on the game server the client registered with. Ready, Spawn and Quit go
	/// to the server as requests; the server's battle events come back through the PhotonClient
	/// and are raised here as IMatch events. The players, their health and mana, the heroes and
	/// the end all come from the server; this client only keeps the time since the start.
	/// </summary>
	public class RemoteMatch : EventMatch, IMatch
	{
		protected ServerManager Manager;

		protected List<Player> Players = new List<Player>();

		private float _timeSinceBattleStart;
		private bool _isPaused;
		private int _endedCount;
		private bool _listening;

		public RemoteMatch(ServerManager manager)
		{
			Manager = manager;
			Status = MatchStatus.Create;
			Manager.PhotonClient.OnEventCallback += HandleEvent;
			_listening = true;
		}

		#region Methods

		public void Init(bool isSingleplayer, MapInfo map)
		{
			Map = map;
			Map.Initialize();
		}

		/// <summary>
		/// The players are the server's, given with the ready event, so none can be added here.
		/// </summary>
		public int AddPlayer(int teamIndex, int health, int mana, List<HeroStats> heroes, List<ComboInfo> chosenCombos, int healthRegen = 0, int manaRegen = 2)
		{
			return -1;
		}

		public Player GetPlayer(int playerIndex)
		{
			return Players[playerIndex];
		}

		public virtual void Ready(int playerIndex)
		{
			Logger.Debug("RemoteMatch::Ready " + playerIndex);
			BattleReadyRequestMsg request = new BattleReadyRequestMsg();
			request.PlayerIndex = (byte)playerIndex;
			Manager.PhotonClient.QueueRequest<BattleReadyRequestMsg, BattleReadyResponseMsg>((byte)ClientRequestCode.BattleReadyRequest, request, Manager.Token);
		}

		public void Simulate(float deltaTime)
		{
			if (!_isPaused)
			{
				_timeSinceBattleStart += deltaTime;
			}
		}

		/// <summary>
		/// The server sends the periodic updates.
		/// </summary>
		public void GetPeriodicalUpdate()
		{
		}

		/// <summary>
		/// The server regenerates the players.
		/// </summary>
		public void PlayerRegen()
		{
		}

		public virtual void Spawn(int playerIndex, int slotIndex, int laneIndex, bool force, Vector3D worldPos)
		{
			SendSpawn(playerIndex, slotIndex, laneIndex, false, worldPos);
		}

		public virtual void SpawnCombo(int playerIndex, int slotIndex, int laneIndex, Vector3D worldPos, bool force)
		{
			SendSpawn(playerIndex, slotIndex, laneIndex, true, worldPos);
		}

		private void SendSpawn(int playerIndex, int slotIndex, int laneIndex, bool isCombo, Vector3D worldPos)
		{
			BattleSpawnRequestMsg request = new BattleSpawnRequestMsg();
			request.PlayerIndex = (byte)playerIndex;
			request.SlotIndex = (byte)slotIndex;
			request.LaneIndex = (byte)laneIndex;
			request.IsCombo = isCombo;
			request.WorldPos = worldPos;
			Manager.PhotonClient.QueueRequest<BattleSpawnRequestMsg, BattleSpawnResponseMsg>((byte)ClientRequestCode.BattleSpawnRequest, request, Manager.Token);
		}

		/// <summary>
		/// Bosses are only fought in local matches.
		/// </summary>
		public void SpawnBoss(int playerIndex, int heroId, int laneIndex, Vector3D worldPos)
		{
		}

		/// <summary>
		/// Only the server pauses a PvP match, through its pause event.
		/// </summary>
		public void Pause(bool isPaused)
		{
		}

		public virtual void Quit(byte playerIndex)
		{
			Logger.Debug("RemoteMatch::Quit " + playerIndex);
			Manager.PhotonClient.QueueRequest<BattleQuitRequestMsg, BattleQuitResponseMsg>((byte)ClientRequestCode.BattleQuitRequest, new BattleQuitRequestMsg(), Manager.Token);
		}

		public float GetTimeSinceBattleStart()
		{
			return _timeSinceBattleStart;
		}

		public void Destroy()
		{
			StopListening();
			Map = null;
		}

		public void Reset()
		{
			_timeSinceBattleStart = 0;
			if (BattleReset != null)
			{
				BattleReset(this, new BattleResetEventArgs());
			}
		}

		#endregion

		protected void StopListening()
		{
			if (_listening)
			{
				_listening = false;
				Manager.PhotonClient.OnEventCallback -= HandleEvent;
			}
		}

		/// <summary>
		/// Events with a codec carry their args as the payload and are raised as they are; the
		/// others carry a message around the args. Lobby events are not for the match.
		/// </summary>
		private void HandleEvent(ServerResult result, object param)
		{
			PhotonEvent photonEvent = param as PhotonEvent;
			switch (photonEvent.EventCode)
			{
			case ClientEventCode.BattleReadyEvent:
				BattleReadyEventMsg ready = (BattleReadyEventMsg)photonEvent.Payload;
				if (ready.Args.Players != null)
				{
					Players = ready.Args.Players;
				}
				Status = MatchStatus.Ready;
				RaiseEvent(ready.Args);
				break;
			case ClientEventCode.BattleStartEvent:
				Status = MatchStatus.Started;
				RaiseEvent(new BattleStartedEventArgs());
				break;
			case ClientEventCode.BattleMatchUpdateEvent:
				// The server's periodic update carries the player's state, which the views read from the player.
				BattleMatchUpdateEventArgs update = (BattleMatchUpdateEventArgs)photonEvent.Payload;
				Player player = Players[update.PlayerIndex];
				player.CurrentHealth = update.Health;
				player.CurrentMana = update.Mana;
				player.Cooldown = update.CooldownValues;
				player.ComboCooldown = update.ComboCooldownValues;
				RaiseEvent(update);
				break;
			case ClientEventCode.BattleHeroSpawnFailedEvent:
				RaiseEvent(((BattleHeroSpawnedFailedEventMsg)photonEvent.Payload).Args);
				break;
			case ClientEventCode.BattleMatchPauseEvent:
				BattlePausedEventArgs paused = ((BattlePauseEventMsg)photonEvent.Payload).Args;
				_isPaused = paused.IsPaused;
				RaiseEvent(paused);
				break;
			case ClientEventCode.BattleHeroPlayerIndexChanged:
				RaiseEvent(((BattleHeroPlayerIndexChangedMsg)photonEvent.Payload).Args);
				break;
			case ClientEventCode.BattleEndEvent:
				Status = MatchStatus.Ended;
				_endedCount++;
				RaiseEvent(((BattleEndEventMsg)photonEvent.Payload).Args);
				// Every player gets an end event; after the last one nothing more comes.
				if (_endedCount >= Players.Count)
				{
					StopListening();
				}
				break;
			default:
				if (photonEvent.Payload is System.EventArgs)
				{
					RaiseEvent(photonEvent.Payload);
				}
				break;
			}
		}
	}
}
