/*
 * Asks the game server over Photon for the history record of the player in UId and answers with
 * only the HistoryRecord taken out of the response.
 */
using PrileTia.Endgods.Net.Result;
using PrileTia.Endgods.Net.Photon.Dto;
using PrileTia.Endgods.Net.Photon.Enum;

namespace PrileTia.Endgods.Net.Operation
{
	/// <summary>
	/// Fetches another player's levels and completed stages; the payload is the HistoryRecord.
	/// </summary>
	public class GetHistoryRecordByUIdOperation : BaseOperation
	{
		public GetHistoryRecordByUIdOperation (ServerManager server) : base (server)
		{
		}

		/// <summary>
		/// Read when Request runs, so set it first; an unset long sends 0.
		/// </summary>
		public long UId { get; set; }

		public override void Request ()
		{
			Logger.Debug("GetHistoryRecordByUIdOperation::Request");
			HistoryRecordRequest req = new HistoryRecordRequest();
			req.UId = UId;
			Manager.PhotonClient.OnResponseCallback += GetHistoryRecordByUIdResult;
			Manager.PhotonClient.QueueRequest<HistoryRecordRequest,HistoryRecordResponse>((byte)ClientRequestCode.GetHistoryRecordRequest, req, Manager.Token);
		}

		private void GetHistoryRecordByUIdResult(ServerResult result,object param)
		{
			PhotonResponse response = param as PhotonResponse;
			if(response.ResponseCode == ClientResponseCode.GetHistoryRecordResponse)
			{
				Manager.PhotonClient.OnResponseCallback -= GetHistoryRecordByUIdResult;
				HistoryRecordResponse r = response.Payload as HistoryRecordResponse;
				// If the payload is not a HistoryRecordResponse, the caller gets null alongside
				// the server's result.
				Response(result, r != null ? r.HistoryRecord : null);
			}
		}
	}
}
