/*
 * Request sends the skin id in a BuyHeroSkinRequest through the Photon client with the session
 * token. It first hooks BuyHeroSkinResult onto the client's shared response event.
 */
using PrileTia.Endgods.Net.Result;
using PrileTia.Endgods.Net.Photon.Dto;
using PrileTia.Endgods.Net.Photon.Enum;

namespace PrileTia.Endgods.Net.Operation
{
	/// <summary>
	/// Buys a hero skin with the player's currency on the lobby server.
	/// </summary>
	public class BuyHeroSkinOperation : BaseOperation
	{
		public BuyHeroSkinOperation (ServerManager server) : base (server)
		{
		}

		public int HeroSkinId { get; set; }

		public override void Request ()
		{
			Logger.Debug("BuyHeroSkinOperation::Request");
			BuyHeroSkinRequest req = new BuyHeroSkinRequest();
			req.HeroSkinId = HeroSkinId;
			Manager.PhotonClient.OnResponseCallback += BuyHeroSkinResult;
			Manager.PhotonClient.QueueRequest<BuyHeroSkinRequest,BuyHeroSkinResponse>((byte)ClientRequestCode.BuyHeroSkinRequest, req, Manager.Token);
		}

		private void BuyHeroSkinResult(ServerResult result,object param)
		{
			PhotonResponse response = param as PhotonResponse;
			// The event carries every lobby response, so other responses are ignored. On its own
			// code the handler unhooks itself, so it runs once, then reports the result and
			// payload.
			if(response.ResponseCode == ClientResponseCode.BuyHeroSkinResponse)
			{
				Manager.PhotonClient.OnResponseCallback -= BuyHeroSkinResult;
				Response(result, response.Payload);
			}
		}
	}
}
