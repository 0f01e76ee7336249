/*
 * Sends an empty price request for heroes to the game server over Photon and returns the raw
 * payload through Response.
 */
using PrileTia.Endgods.Net.Result;
using PrileTia.Endgods.Net.Photon.Dto;
using PrileTia.Endgods.Net.Photon.Enum;

namespace PrileTia.Endgods.Net.Operation
{
	/// <summary>
	/// Fetches the current hero prices; the payload is the GetLatestPriceHeroResponse.
	/// </summary>
	public class GetLatestPriceHeroOperation : BaseOperation
	{
		public GetLatestPriceHeroOperation (ServerManager server) : base (server)
		{
		}

		public override void Request ()
		{
			Logger.Debug("GetLatestPriceHeroOperation::Request");
			GetLatestPriceHeroRequest req = new GetLatestPriceHeroRequest();
			// Subscribing before queuing puts the handler in place before any reply can be
			// dispatched. It removes itself once a GetLatestPriceHeroResponse comes.
			Manager.PhotonClient.OnResponseCallback += GetLatestPriceHeroResult;
			Manager.PhotonClient.QueueRequest<GetLatestPriceHeroRequest,GetLatestPriceHeroResponse>((byte)ClientRequestCode.GetLatestPriceHeroRequest, req, Manager.Token);
		}

		private void GetLatestPriceHeroResult(ServerResult result,object param)
		{
			PhotonResponse response = param as PhotonResponse;
			if(response.ResponseCode == ClientResponseCode.GetLatestPriceHeroResponse)
			{
				// Without this removal, each later reply with this code would call Response again.
				Manager.PhotonClient.OnResponseCallback -= GetLatestPriceHeroResult;
				Response(result, response.Payload);
			}
		}
	}
}
