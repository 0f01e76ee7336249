using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Net.Result;
using PrileTia.Endgods.Net.Photon.Dto;
using PrileTia.Endgods.Net.Photon.Enum;

namespace PrileTia.Endgods.Net.Operation
{
	/// <summary>
	/// Invites an online friend to a PvP match: the invitation goes to the friend over chat, and a
	/// targeted matchmaking request to the lobby. The operation ends when the friend has accepted
	/// and joined too, with the FindMatchEvent as the payload, or when the request fails. A
	/// rejection by the friend, or leaving matchmaking, ends it without a report.
	/// </summary>
	public class FriendInvitePVPOperation : BaseOperation
	{
		public FriendInvitePVPOperation (ServerManager parent) : base (parent)
		{
		}

		public Deck Deck { get; set; }

		public long OpponentId { get; set; }

		public int RoomTypeId { get; set; }

		public override void Request ()
		{
			Logger.Debug ("FriendInvitePVPOperation::Request " + OpponentId + " " + RoomTypeId);
			Manager.ChatClient.SendSpecialMessage_Online (OpponentId, "FriendPvp_Invite", RoomTypeId.ToString ());

			FindTargetMatchRequest req = new FindTargetMatchRequest ();
			req.OpponentId = OpponentId;
			req.RoomTypeId = RoomTypeId;
			req.Deck = Deck;
			Manager.PhotonClient.OnResponseCallback += FindTargetMatchResult;
			Manager.PhotonClient.OnEventCallback += FindMatchEventResult;
			Manager.OnLeaveMatchMakingCallback += InviteEnded;
			Manager.OnIncomingFriendPvpRejectCallback += InviteEnded;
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

		void InviteEnded (ServerResult result, object param)
		{
			Manager.PhotonClient.OnResponseCallback -= FindTargetMatchResult;
			Stop ();
		}

		void Stop ()
		{
			Manager.PhotonClient.OnEventCallback -= FindMatchEventResult;
			Manager.OnLeaveMatchMakingCallback -= InviteEnded;
			Manager.OnIncomingFriendPvpRejectCallback -= InviteEnded;
		}
	}
}
