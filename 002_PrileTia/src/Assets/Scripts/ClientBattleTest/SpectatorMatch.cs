using PrileTia.Endgods.BattleLogic;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.Net;
using PrileTia.Endgods.Net.Photon.Dto;
using PrileTia.Endgods.Net.Photon.Enum;
using PrileTia.Endgods.Net.Result;

namespace Assets.Scripts.ClientBattleTest
{
	/// <summary>
	/// A live PvP match watched on its game server. Nothing is sent for the players: Ready asks the
	/// server for the match as it stands (request 42), whose heroes, traps and projectiles are then
	/// raised as spawn events, and from there on the server's battle events come in as for a
	/// player. Quitting only stops watching.
	/// </summary>
	public class SpectatorMatch : RemoteMatch
	{
		public SpectatorMatch(ServerManager manager)
			: base(manager)
		{
		}

		public override void Ready(int playerIndex)
		{
			Logger.Debug("SpectatorMatch::Ready");
			Manager.PhotonClient.OnResponseCallback += MatchSyncDataResult;
			Manager.PhotonClient.QueueRequest<BaseRequestMsg, BattleSyncRespondMsg>((byte)ClientRequestCode.GetMatchSyncDataRequest, new BaseRequestMsg(), Manager.Token);
		}

		public override void Spawn(int playerIndex, int slotIndex, int laneIndex, bool force, Vector3D worldPos)
		{
		}

		public override void SpawnCombo(int playerIndex, int slotIndex, int laneIndex, Vector3D worldPos, bool force)
		{
		}

		public override void Quit(byte playerIndex)
		{
			StopListening();
			if (Status != MatchStatus.Ended)
			{
				Status = MatchStatus.Ended;
				RaiseEvent(new BattleEndedEventArgs() { PlayerIndex = playerIndex, Result = BattleResult.QuitLocal });
			}
		}

		private void MatchSyncDataResult(ServerResult result, object param)
		{
			PhotonResponse response = param as PhotonResponse;
			if (response.ResponseCode != ClientResponseCode.GetMatchSyncDataRespond)
			{
				return;
			}
			Manager.PhotonClient.OnResponseCallback -= MatchSyncDataResult;

			BattleSyncRespondMsg sync = response.Payload as BattleSyncRespondMsg;
			if (result != ServerResult.Success || sync == null || sync.SyncData == null)
			{
				Logger.Warn("SpectatorMatch: no match data: " + result);
				return;
			}
			foreach (MatchSyncDataArgs.Hero hero in sync.SyncData.Heroes)
			{
				RaiseEvent(new BattleHeroSpawnSucceedEventArgs()
				{
					UniqueId = hero.UniqueId,
					HeroId = hero.HeroId,
					LaneIndex = hero.LaneIndex,
					PlayerIndex = hero.PlayerIndex,
					State = hero.State
				});
			}
			foreach (MatchSyncDataArgs.Trap trap in sync.SyncData.Traps)
			{
				RaiseEvent(new BattleTrapSpawnedEventArgs()
				{
					UniqueId = trap.UniqueId,
					TrapId = trap.TrapId,
					PlayerIndex = trap.PlayerIndex,
					WorldPos = trap.WorldPos
				});
			}
			foreach (MatchSyncDataArgs.Projectile projectile in sync.SyncData.Projectiles)
			{
				RaiseEvent(new BattleProjectileSpawnedEventArgs()
				{
					UniqueId = projectile.UniqueId,
					ProjectileTypeId = projectile.ProjectileId,
					PlayerIndex = projectile.PlayerIndex
				});
			}
		}
	}
}
