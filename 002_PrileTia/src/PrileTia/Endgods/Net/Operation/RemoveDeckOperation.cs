/*
 * Queues a deck removal by name on the lobby connection and reports the server's result with the
 * response payload. The handler hears every Photon response on the client, acts only on the
 * removal response code and detaches on the first one it sees.
 */
using PrileTia.Endgods.Net.Result;
using PrileTia.Endgods.Net.Photon.Dto;
using PrileTia.Endgods.Net.Photon.Enum;

namespace PrileTia.Endgods.Net.Operation
{
	/// <summary>
	/// Deletes a named hero deck on the lobby server.
	/// </summary>
	public class RemoveDeckOperation : BaseOperation
	{
		public RemoveDeckOperation (ServerManager server) : base (server)
		{
		}

		public string DeckName { get; set; }

		public override void Request ()
		{
			Logger.Debug("RemoveDeckOperation::Request");
			RemoveHeroesDeckRequest req = new RemoveHeroesDeckRequest();
			req.DeckName = DeckName;
			// Attached before queuing so it is already listening when the response comes back.
			Manager.PhotonClient.OnResponseCallback += RemoveDeckResult;
			Manager.PhotonClient.QueueRequest<RemoveHeroesDeckRequest,RemoveHeroesDeckResponse>((byte)ClientRequestCode.RemoveHeroesDeckRequest, req, Manager.Token);
		}

		private void RemoveDeckResult(ServerResult result,object param)
		{
			PhotonResponse response = param as PhotonResponse;
			if(response.ResponseCode == ClientResponseCode.RemoveHeroesDeckResponse)
			{
				Manager.PhotonClient.OnResponseCallback -= RemoveDeckResult;
				Response(result, response.Payload);
			}
		}
	}
}
