/*
 * Request builds a BuyHeroRequest, hooks BuyHeroResult onto the Photon client's shared response
 * event, then queues the request with the session token. Every lobby response passes through the
 * handler. It acts only on BuyHeroResponse, unhooks itself and reports the result and payload.
 */
using PrileTia.Endgods.Net.Result;
using PrileTia.Endgods.Net.Photon.Dto;
using PrileTia.Endgods.Net.Photon.Enum;

namespace PrileTia.Endgods.Net.Operation
{
	/// <summary>
	/// Buys a hero with the player's currency on the lobby server, for the hero's own faction.
	/// </summary>
	public class BuyHeroOperation : BaseOperation
	{
		public BuyHeroOperation (ServerManager server) : base (server)
		{
		}

		public int HeroId { get; set; }

		public override void Request ()
		{
			Logger.Debug("BuyHeroOperation::Request");
			BuyHeroRequest req = new BuyHeroRequest();
			req.HeroId = HeroId;
			// Heroes missing from the stats repo are sent with the faction left unset.
			if (global::GameDataRepo.Repo_HeroStats.ContainsKey(HeroId))
			{
				req.Faction = global::GameDataRepo.Repo_HeroStats[HeroId].Faction;
			}
			Manager.PhotonClient.OnResponseCallback += BuyHeroResult;
			Manager.PhotonClient.QueueRequest<BuyHeroRequest,BuyHeroResponse>((byte)ClientRequestCode.BuyHeroRequest, req, Manager.Token);
		}

		private void BuyHeroResult(ServerResult result,object param)
		{
			PhotonResponse response = param as PhotonResponse;
			if(response.ResponseCode == ClientResponseCode.BuyHeroResponse)
			{
				Manager.PhotonClient.OnResponseCallback -= BuyHeroResult;
				Response(result, response.Payload);
			}
		}
	}
}
