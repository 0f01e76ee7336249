/*
 * Asks the game server over Photon for the match list of the room type in RoomTypeId and forwards
 * the raw payload to Response.
 */
using PrileTia.Endgods.Net.Result;
using PrileTia.Endgods.Net.Photon.Dto;
using PrileTia.Endgods.Net.Photon.Enum;

namespace PrileTia.Endgods.Net.Operation
{
	/// <summary>
	/// Fetches the PvP matches being played in a room type, for spectating.
	/// </summary>
	public class GetMatchListOperation : BaseOperation
	{
		public GetMatchListOperation (ServerManager server) : base (server)
		{
		}

		public int RoomTypeId { get; set; }

		public override void Request ()
		{
			Logger.Debug("GetMatchListOperation::Request");
			GetMatchListRequest req = new GetMatchListRequest();
			req.RoomTypeId = RoomTypeId;
			// The handler is attached to the shared response event before queuing. It ignores
			// other codes and removes itself on the first GetMatchListResponse, so Response runs
			// once.
			Manager.PhotonClient.OnResponseCallback += GetMatchListResult;
			Manager.PhotonClient.QueueRequest<GetMatchListRequest,GetMatchListResponse>((byte)ClientRequestCode.GetMatchListRequest, req, Manager.Token);
		}

		private void GetMatchListResult(ServerResult result,object param)
		{
			PhotonResponse response = param as PhotonResponse;
			if(response.ResponseCode == ClientResponseCode.GetMatchListResponse)
			{
				Manager.PhotonClient.OnResponseCallback -= GetMatchListResult;
				Response(result, response.Payload);
			}
		}
	}
}
