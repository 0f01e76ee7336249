/*
 * Sends a finished stage, its faction and star rating over the lobby connection and reports the
 * server's result with the response payload. The handler sees every response on the client and
 * acts only on the one code it waits for. It detaches when that code arrives.
 */
using PrileTia.Endgods.Net.Result;
using PrileTia.Endgods.Net.Photon.Dto;
using PrileTia.Endgods.Net.Photon.Enum;
using PrileTia.Endgods.UserType;

namespace PrileTia.Endgods.Net.Operation
{
	/// <summary>
	/// Records a finished campaign stage and its star rating; the server grants the rewards.
	/// </summary>
	public class SaveCompletedPVELevelOperation : BaseOperation
	{
		public SaveCompletedPVELevelOperation (ServerManager server) : base (server)
		{
		}

		public Faction Faction { get; set; }

		public int StageId { get; set; }

		public int StarRating { get; set; }

		public override void Request ()
		{
			Logger.Debug("SaveCompletedPVELevelOperation::Request");
			SaveCompletedPVELevelRequest req = new SaveCompletedPVELevelRequest();
			// Faction, stage and star rating go out as given; no range check on StarRating happens
			// on this side.
			req.Faction = Faction;
			req.StageId = StageId;
			req.StarRating = StarRating;
			Manager.PhotonClient.OnResponseCallback += SaveCompletedPVELevelResult;
			Manager.PhotonClient.QueueRequest<SaveCompletedPVELevelRequest,SaveCompletedPVELevelResponse>((byte)ClientRequestCode.SaveCompletedPVELevelRequest, req, Manager.Token);
		}

		private void SaveCompletedPVELevelResult(ServerResult result,object param)
		{
			PhotonResponse response = param as PhotonResponse;
			// Responses with other codes are ignored and leave the handler attached until the
			// matching one comes.
			if(response.ResponseCode == ClientResponseCode.SaveCompletedPVELevelResponse)
			{
				Manager.PhotonClient.OnResponseCallback -= SaveCompletedPVELevelResult;
				Response(result, response.Payload);
			}
		}
	}
}
