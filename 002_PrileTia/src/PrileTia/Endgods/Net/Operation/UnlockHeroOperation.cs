/*
 * Queues a hero unlock on the lobby connection and reports the server's result with the response
 * payload. The handler filters the shared response stream by the unlock response code and removes
 * itself when that response arrives.
 */
using PrileTia.Endgods.Net.Result;
using PrileTia.Endgods.Net.Photon.Dto;
using PrileTia.Endgods.Net.Photon.Enum;

namespace PrileTia.Endgods.Net.Operation
{
	/// <summary>
	/// Unlocks a hero whose conditions are met, or at once for gems when isForce is set.
	/// </summary>
	public class UnlockHeroOperation : BaseOperation
	{
		public UnlockHeroOperation (ServerManager server) : base (server)
		{
		}

		public int HeroId { get; set; }

		public bool isForce { get; set; }

		public override void Request ()
		{
			Logger.Debug("UnlockHeroOperation::Request");
			UnlockHeroRequest req = new UnlockHeroRequest();
			req.HeroId = HeroId;
			// isForce is copied straight through and stays false unless the caller set it.
			req.isForce = isForce;
			Manager.PhotonClient.OnResponseCallback += UnlockHeroResult;
			Manager.PhotonClient.QueueRequest<UnlockHeroRequest,UnlockHeroResponse>((byte)ClientRequestCode.UnlockHeroRequest, req, Manager.Token);
		}

		private void UnlockHeroResult(ServerResult result,object param)
		{
			PhotonResponse response = param as PhotonResponse;
			if(response.ResponseCode == ClientResponseCode.UnlockHeroResponse)
			{
				Manager.PhotonClient.OnResponseCallback -= UnlockHeroResult;
				Response(result, response.Payload);
			}
		}
	}
}
