/*
 * Asks the game server over Photon for the summary of the donation whose id the caller put in
 * DonationId, and passes the reply's payload through Response unchanged.
 */
using PrileTia.Endgods.Net.Result;
using PrileTia.Endgods.Net.Photon.Dto;
using PrileTia.Endgods.Net.Photon.Enum;

namespace PrileTia.Endgods.Net.Operation
{
	/// <summary>
	/// Fetches the donations made to a community goal.
	/// </summary>
	public class GetDonationSummaryOperation : BaseOperation
	{
		public GetDonationSummaryOperation (ServerManager server) : base (server)
		{
		}

		/// <summary>
		/// Must be set before Request. It is copied into the request only when Request runs, so
		/// changing it afterwards does not affect a request already queued.
		/// </summary>
		public int DonationId { get; set; }

		public override void Request ()
		{
			Logger.Debug("GetDonationSummaryOperation::Request");
			GetDonationSummaryRequest req = new GetDonationSummaryRequest();
			req.DonationId = DonationId;
			Manager.PhotonClient.OnResponseCallback += GetDonationSummaryResult;
			Manager.PhotonClient.QueueRequest<GetDonationSummaryRequest,GetDonationSummaryResponse>((byte)ClientRequestCode.GetDonationSummaryRequest, req, Manager.Token);
		}

		private void GetDonationSummaryResult(ServerResult result,object param)
		{
			PhotonResponse response = param as PhotonResponse;
			if(response.ResponseCode == ClientResponseCode.GetDonationSummaryResponse)
			{
				Manager.PhotonClient.OnResponseCallback -= GetDonationSummaryResult;
				Response(result, response.Payload);
			}
		}
	}
}
