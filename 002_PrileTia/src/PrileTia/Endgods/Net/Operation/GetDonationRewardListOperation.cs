/*
 * Sends an empty request for the donation reward list to the game server over Photon and passes
 * the reply's payload, uncast, to the base class's Response. The reply arrives through the
 * client's shared response event, so the handler has to filter by response code.
 */
using PrileTia.Endgods.Net.Result;
using PrileTia.Endgods.Net.Photon.Dto;
using PrileTia.Endgods.Net.Photon.Enum;

namespace PrileTia.Endgods.Net.Operation
{
	/// <summary>
	/// Fetches the community goals and this player's donations to them.
	/// </summary>
	public class GetDonationRewardListOperation : BaseOperation
	{
		public GetDonationRewardListOperation (ServerManager server) : base (server)
		{
		}

		public override void Request ()
		{
			Logger.Debug("GetDonationRewardListOperation::Request");
			GetDonationRewardListRequest req = new GetDonationRewardListRequest();
			Manager.PhotonClient.OnResponseCallback += GetDonationRewardListResult;
			Manager.PhotonClient.QueueRequest<GetDonationRewardListRequest,GetDonationRewardListResponse>((byte)ClientRequestCode.GetDonationRewardListRequest, req, Manager.Token);
		}

		private void GetDonationRewardListResult(ServerResult result,object param)
		{
			PhotonResponse response = param as PhotonResponse;
			// Replies to other operations also arrive on this event. They are ignored, and the
			// handler stays attached until a reply with its own code arrives.
			if(response.ResponseCode == ClientResponseCode.GetDonationRewardListResponse)
			{
				Manager.PhotonClient.OnResponseCallback -= GetDonationRewardListResult;
				Response(result, response.Payload);
			}
		}
	}
}
