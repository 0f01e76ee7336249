/*
 * Builds a boss fight request from its properties, queues it on the PhotonClient and waits on the
 * shared response event until the boss fight answer arrives, then reports it.
 */
using PrileTia.Endgods.Net.Result;
using PrileTia.Endgods.Net.Photon.Dto;
using PrileTia.Endgods.Net.Photon.Enum;
using PrileTia.Endgods.UserType;

namespace PrileTia.Endgods.Net.Operation
{
	/// <summary>
	/// One boss fight step, by Action: 0 lists the bosses, 1 starts a fight, 2 reports its end
	/// (damage dealt and duration). The payload is the BossFightResponse.
	/// </summary>
	public class BossFightOperation : BaseOperation
	{
		public BossFightOperation (ServerManager server) : base (server)
		{
		}

		public int Action { get; set; }

		public int BossId { get; set; }

		public int Damage { get; set; }

		public int Duration { get; set; }

		public Faction Faction { get; set; }

		public override void Request ()
		{
			Logger.Debug("BossFightOperation::Request");
			BossFightRequest req = new BossFightRequest();
			req.Action = Action;
			req.BossId = BossId;
			req.Damage = Damage;
			req.Duration = Duration;
			req.Faction = Faction;
			// Subscribed before queueing; the answer is dispatched later in PhotonClient.Update,
			// so the handler is in place when it arrives.
			Manager.PhotonClient.OnResponseCallback += BossFightResult;
			Manager.PhotonClient.QueueRequest<BossFightRequest,BossFightResponse>((byte)ClientRequestCode.BossFightRequest, req, Manager.Token);
		}

		private void BossFightResult(ServerResult result,object param)
		{
			PhotonResponse response = param as PhotonResponse;
			// Answers to other requests pass through here too and are ignored; unsubscribing marks
			// this answer as taken, so later handlers don't see it.
			if(response.ResponseCode == ClientResponseCode.BossFightResponse)
			{
				Manager.PhotonClient.OnResponseCallback -= BossFightResult;
				Response(result, response.Payload);
			}
		}
	}
}
