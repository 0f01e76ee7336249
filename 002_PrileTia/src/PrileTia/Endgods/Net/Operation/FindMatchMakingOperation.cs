using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Net.Result;
using PrileTia.Endgods.Net.Photon.Dto;
using PrileTia.Endgods.Net.Photon.Enum;

namespace PrileTia.Endgods.Net.Operation
{
	/// <summary>
	/// Enters random matchmaking in a PvP room with a deck. The server's answer only confirms the
	/// queueing; the operation ends when an opponent is found, with the FindMatchEvent as the
	/// payload, or when the queueing fails. Leaving matchmaking ends it without a report.
	/// </summary>
	public class FindMatchMakingOperation : BaseOperation
	{
		public FindMatchMakingOperation (ServerManager parent) : base (parent)
		{
		}

		public Deck Deck { get; set; }

		public int RoomTypeId { get; set; }

		public override void Request ()
		{
			Logger.Debug ("FindMatchMakingOperation::Request " + RoomTypeId);
			FindMatchRequest req = new FindMatchRequest ();
			req.RoomTypeId = RoomTypeId;
			req.Deck = Deck;
			Manager.PhotonClient.OnResponseCallback += FindMatchResult;
			Manager.PhotonClient.OnEventCallback += FindMatchEventResult;
			Manager.OnLeaveMatchMakingCallback += LeaveMatchMakingResult;
			Manager.PhotonClient.QueueRequest<FindMatchRequest, FindMatchResponse> ((byte)ClientRequestCode.FindMatchRequest, req, Manager.Token);
		}

		void FindMatchResult (ServerResult result, object param)
		{
			PhotonResponse response = param as PhotonResponse;
			if (response.ResponseCode == ClientResponseCode.FindMatchResponse) {
				Manager.PhotonClient.OnResponseCallback -= FindMatchResult;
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
				Manager.PhotonClient.OnResponseCallback -= FindMatchResult;
				Stop ();
				Response (result, photonEvent.Payload);
			}
		}

		void LeaveMatchMakingResult (ServerResult result, object param)
		{
			Manager.PhotonClient.OnResponseCallback -= FindMatchResult;
			Stop ();
		}

		void Stop ()
		{
			Manager.PhotonClient.OnEventCallback -= FindMatchEventResult;
			Manager.OnLeaveMatchMakingCallback -= LeaveMatchMakingResult;
		}
	}
}
