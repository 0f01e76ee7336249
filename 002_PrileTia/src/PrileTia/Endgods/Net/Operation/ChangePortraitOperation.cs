/*
 * Request hooks ChangePortraitResult onto the Photon client's response event and queues a
 * ChangeUserPortraitRequest holding PortraitId and the session token.
 */
using PrileTia.Endgods.Net.Result;
using PrileTia.Endgods.Net.Photon.Dto;
using PrileTia.Endgods.Net.Photon.Enum;

namespace PrileTia.Endgods.Net.Operation
{
	/// <summary>
	/// Sets the player's portrait on the lobby server.
	/// </summary>
	public class ChangePortraitOperation : BaseOperation
	{
		public ChangePortraitOperation (ServerManager server) : base (server)
		{
		}

		public int PortraitId { get; set; }

		public override void Request ()
		{
			Logger.Debug("ChangePortraitOperation::Request");
			ChangeUserPortraitRequest req = new ChangeUserPortraitRequest();
			req.PortraitID = PortraitId;
			Manager.PhotonClient.OnResponseCallback += ChangePortraitResult;
			Manager.PhotonClient.QueueRequest<ChangeUserPortraitRequest,ChangeUserPortraitResponse>((byte)ClientRequestCode.ChangeUserPortraitRequest, req, Manager.Token);
		}

		private void ChangePortraitResult(ServerResult result,object param)
		{
			PhotonResponse response = param as PhotonResponse;
			// Filtering on ChangeUserPortraitResponse is needed because the event carries every
			// lobby response. A match unhooks the handler, so it runs once, and reports the result
			// and payload.
			if(response.ResponseCode == ClientResponseCode.ChangeUserPortraitResponse)
			{
				Manager.PhotonClient.OnResponseCallback -= ChangePortraitResult;
				Response(result, response.Payload);
			}
		}
	}
}
