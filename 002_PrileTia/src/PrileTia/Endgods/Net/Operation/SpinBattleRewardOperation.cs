/*
 * Queues a reward spin on the lobby connection and reports the server's result with the
 * SpinBattleRewardResponse payload. The request sets no fields of its own. The handler detaches on
 * the first spin response it receives.
 */
using PrileTia.Endgods.Net.Result;
using PrileTia.Endgods.Net.Photon.Dto;
using PrileTia.Endgods.Net.Photon.Enum;

namespace PrileTia.Endgods.Net.Operation
{
	/// <summary>
	/// Spins the reward wheel after a won battle; the payload is the SpinBattleRewardResponse.
	/// </summary>
	public class SpinBattleRewardOperation : BaseOperation
	{
		public SpinBattleRewardOperation (ServerManager server) : base (server)
		{
		}

		public override void Request ()
		{
			Logger.Debug("SpinBattleRewardOperation::Request");
			SpinBattleRewardRequest req = new SpinBattleRewardRequest();
			Manager.PhotonClient.OnResponseCallback += SpinBattleRewardResult;
			// Manager.Token is passed alongside the queued request, not inside it; it is the only
			// player detail sent.
			Manager.PhotonClient.QueueRequest<SpinBattleRewardRequest,SpinBattleRewardResponse>((byte)ClientRequestCode.SpinBattleRewardRequest, req, Manager.Token);
		}

		private void SpinBattleRewardResult(ServerResult result,object param)
		{
			PhotonResponse response = param as PhotonResponse;
			if(response.ResponseCode == ClientResponseCode.SpinBattleRewardResponse)
			{
				Manager.PhotonClient.OnResponseCallback -= SpinBattleRewardResult;
				Response(result, response.Payload);
			}
		}
	}
}
