using System.Collections.Generic;
using PrileTia.Endgods.BattleLogic;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Domain.Battle;
using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.Domain.HeroInfo;

namespace Assets.Scripts.ClientBattleTest
{
	/// <summary>
	/// A saved match played back: each event the Replay recorded is raised again when the playback
	/// clock reaches the battle time it happened at. Playback starts when player 1 is reported
	/// ready, which the client does once the replay's heroes are loaded (at once in a single
	/// player replay); the events of time 0, the ready and start among them, are raised then.
	/// </summary>
	public class ReplayMatch : EventMatch, IMatch
	{
		private readonly Replay _replay;
		private bool _isPaused;

		public ReplayMatch(Replay replay)
		{
			_replay = replay;
			Status = MatchStatus.Create;
		}

		#region Methods

		public void Init(bool isSingleplayer, MapInfo map)
		{
			Map = map;
			Map.Initialize();
		}

		/// <summary>
		/// The players are the recorded ones, so none can be added.
		/// </summary>
		public int AddPlayer(int teamIndex, int health, int mana, List<HeroStats> heroes, List<ComboInfo> chosenCombos, int healthRegen = 0, int manaRegen = 2)
		{
			return -1;
		}

		public Player GetPlayer(int playerIndex)
		{
			return _replay.Players[playerIndex];
		}

		public void Ready(int playerIndex)
		{
			if (playerIndex == 1 && Status == MatchStatus.Create)
			{
				_replay.Rewind();
				Status = MatchStatus.Started;
				Play(0);
			}
		}

		/// <summary>
		/// Recorded pauses are raised but do not stop the clock: the recorded times leave paused
		/// time out already.
		/// </summary>
		public void Simulate(float deltaTime)
		{
			if (Status == MatchStatus.Started && !_isPaused)
			{
				Play(deltaTime);
			}
		}

		private void Play(float deltaTime)
		{
			List<object> due = _replay.Advance(deltaTime);
			for (int i = 0; i < due.Count; i++)
			{
				if (!RaiseEvent(due[i]))
				{
					Logger.WarnFormat("ReplayMatch: recorded event {0} has no IMatch event", due[i]);
				}
			}
			if (_replay.IsFinished())
			{
				Status = MatchStatus.Ended;
			}
		}

		/// <summary>
		/// The recording holds the periodic updates.
		/// </summary>
		public void GetPeriodicalUpdate()
		{
		}

		public void PlayerRegen()
		{
		}

		public void Spawn(int playerIndex, int slotIndex, int laneIndex, bool force, Vector3D worldPos)
		{
		}

		public void SpawnCombo(int playerIndex, int slotIndex, int laneIndex, Vector3D worldPos, bool force)
		{
		}

		public void SpawnBoss(int playerIndex, int heroId, int laneIndex, Vector3D worldPos)
		{
		}

		public void Pause(bool isPaused)
		{
			_isPaused = isPaused;
			RaiseEvent(new BattlePausedEventArgs() { IsPaused = isPaused });
		}

		/// <summary>
		/// Stops the playback, reported as a local quit like a local match does.
		/// </summary>
		public void Quit(byte playerIndex)
		{
			if (Status == MatchStatus.Started)
			{
				Status = MatchStatus.Ended;
				RaiseEvent(new BattleEndedEventArgs() { PlayerIndex = playerIndex, Result = BattleResult.QuitLocal });
			}
		}

		public float GetTimeSinceBattleStart()
		{
			return _replay.GetCurrentTime();
		}

		public void Destroy()
		{
			Map = null;
		}

		public void Reset()
		{
			_replay.Rewind();
			Status = MatchStatus.Create;
			RaiseEvent(new BattleResetEventArgs());
		}

		#endregion
	}
}
