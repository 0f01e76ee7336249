/*
 * Sends an empty request for the PvP rooms to the game server over Photon and answers with the
 * RoomList unpacked from the reply.
 */
using PrileTia.Endgods.Net.Result;
using PrileTia.Endgods.Net.Photon.Dto;
using PrileTia.Endgods.Net.Photon.Enum;

namespace PrileTia.Endgods.Net.Operation
{
	/// <summary>
	/// Fetches the PvP rooms and their opening hours; the payload is the list of RoomEntry.
	/// </summary>
	public class GetPVPRoomsOperation : BaseOperation
	{
		public GetPVPRoomsOperation (ServerManager server) : base (server)
		{
		}

		public override void Request ()
		{
			Logger.Debug("GetPVPRoomsOperation::Request");
			GetPVPRoomsRequest req = new GetPVPRoomsRequest();
			Manager.PhotonClient.OnResponseCallback += GetPVPRoomsResult;
			Manager.PhotonClient.QueueRequest<GetPVPRoomsRequest,GetPVPRoomsResponse>((byte)ClientRequestCode.GetPVPRoomsRequest, req, Manager.Token);
		}

		private void GetPVPRoomsResult(ServerResult result,object param)
		{
			PhotonResponse response = param as PhotonResponse;
			// Replies with other codes leave the handler attached.
			if(response.ResponseCode == ClientResponseCode.GetPVPRoomsResponse)
			{
				Manager.PhotonClient.OnResponseCallback -= GetPVPRoomsResult;
				GetPVPRoomsResponse r = response.Payload as GetPVPRoomsResponse;
				// When the payload is not a GetPVPRoomsResponse, the caller receives null with the
				// server's result, so callers must handle a null list.
				Response(result, r != null ? r.RoomList : null);
			}
		}
	}
}
