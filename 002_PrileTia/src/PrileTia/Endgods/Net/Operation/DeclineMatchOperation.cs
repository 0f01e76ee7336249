using PrileTia.Endgods.Net.Result;
using PrileTia.Endgods.Net.Photon.Dto;
using PrileTia.Endgods.Net.Photon.Enum;

namespace PrileTia.Endgods.Net.Operation
{
	/// <summary>
	/// Turns down a match offer: the lobby is told, so it can tell the opponent's client, and the
	/// opponent gets this player's name over chat for the notice it shows.
	/// </summary>
	public class DeclineMatchOperation : BaseOperation
	{
		public DeclineMatchOperation (ServerManager parent) : base (parent)
		{
		}

		public string GameServerHost { get; set; }

		public long MatchId { get; set; }

		public long OpponentId { get; set; }

		/// <summary>
		/// This player's nickname, shown to the opponent.
		/// </summary>
		public string Name { get; set; }

		public override void Request ()
		{
			Logger.Debug ("DeclineMatchOperation::Request " + MatchId);
			Manager.ChatClient.SendSpecialMessage_Online (OpponentId, "PvpMatch_Reject", Name);

			DeclineMatchRequest req = new DeclineMatchRequest ();
			req.GameServerHost = GameServerHost;
			req.MatchId = MatchId;
			Manager.PhotonClient.OnResponseCallback += DeclineMatchResult;
			Manager.PhotonClient.QueueRequest<DeclineMatchRequest, DeclineMatchResponse> ((byte)ClientRequestCode.DeclineMatchRequest, req, Manager.Token);
		}

		void DeclineMatchResult (ServerResult result, object param)
		{
			PhotonResponse response = param as PhotonResponse;
			if (response.ResponseCode == ClientResponseCode.DeclineMatchResponse) {
				Manager.PhotonClient.OnResponseCallback -= DeclineMatchResult;
				Response (result, response.Payload);
			}
		}
	}
}
