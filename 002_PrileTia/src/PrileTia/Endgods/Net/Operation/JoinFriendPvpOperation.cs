using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Net.Result;
using PrileTia.Endgods.Net.Photon.Dto;
using PrileTia.Endgods.Net.Photon.Enum;

namespace PrileTia.Endgods.Net.Operation
{
	/// <summary>
	/// Answers a friend's PvP invitation, once accepted over chat, with a targeted matchmaking
	/// request naming the inviter. The lobby pairs the two requests; the operation ends with the
	/// FindMatchEvent as the payload, or when the request fails. Leaving matchmaking ends it
	/// without a report.
	/// </summary>
	public class JoinFriendPvpOperation : BaseOperation
	{
		public JoinFriendPvpOperation (ServerManager parent) : base (parent)
		{
		}

		public Deck Deck { get; set; }

		public long OpponentId { get; set; }

		public int RoomTypeId { get; set; }

		public override void Request ()
		{
			Logger.Debug ("JoinFriendPvpOperation::Request " + OpponentId + " " + RoomTypeId);
			FindTargetMatchRequest req = new FindTargetMatchRequest ();
			req.OpponentId = OpponentId;
			req.RoomTypeId = RoomTypeId;
			req.Deck = Deck;
			Manager.PhotonClient.OnResponseCallback += FindTargetMatchResult;
			Manager.PhotonClient.OnEventCallback += FindMatchEventResult;
			Manager.OnLeaveMatchMakingCallback += LeaveMatchMakingResult;
			Manager.PhotonClient.QueueRequest<FindTargetMatchRequest, FindTargetMatchResponse> ((byte)ClientRequestCode.FindTargetMatchRequest, req, Manager.Token);
		}

		void FindTargetMatchResult (ServerResult result, object param)
		{
			PhotonResponse response = param as PhotonResponse;
			if (response.ResponseCode == ClientResponseCode.FindTargetMatchResponse) {
				Manager.PhotonClient.OnResponseCallback -= FindTargetMatchResult;
				if (result != ServerResult.Success) {
					Stop ();
					Response (result);
				}
			}
		}

		void FindMatchEventResult (ServerResult result, object param)
		{
			PhotonEvent photonEvent = param as PhotonEvent;
			if (photonEvent.EventCode == ClientEventCode.FindMatchEvent) {
				Manager.PhotonClient.OnResponseCallback -= FindTargetMatchResult;
				Stop ();
				Response (result, photonEvent.Payload);
			}
		}

		void LeaveMatchMakingResult (ServerResult result, object param)
		{
			Manager.PhotonClient.OnResponseCallback -= FindTargetMatchResult;
			Stop ();
		}

		void Stop ()
		{
			Manager.PhotonClient.OnEventCallback -= FindMatchEventResult;
			Manager.OnLeaveMatchMakingCallback -= LeaveMatchMakingResult;
		}
	}
}
