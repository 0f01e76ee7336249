/*
 * Queues a gem donation toward the goal named by DonationId on the lobby connection. It reports
 * the server's result with the response payload. The handler filters the shared response stream by
 * the donation response code and detaches once that response arrives.
 */
using PrileTia.Endgods.Net.Result;
using PrileTia.Endgods.Net.Photon.Dto;
using PrileTia.Endgods.Net.Photon.Enum;

namespace PrileTia.Endgods.Net.Operation
{
	/// <summary>
	/// Donates gems to a community goal; the payload is the SendDonationResponse with the gold reward.
	/// </summary>
	public class SendDonationOperation : BaseOperation
	{
		public SendDonationOperation (ServerManager server) : base (server)
		{
		}

		public int DonationId { get; set; }

		public int Amount { get; set; }

		public override void Request ()
		{
			Logger.Debug("SendDonationOperation::Request");
			SendDonationRequest req = new SendDonationRequest();
			req.DonationId = DonationId;
			// Amount is sent as given; no check of it against the player's gems happens on this
			// side.
			req.Amount = Amount;
			Manager.PhotonClient.OnResponseCallback += SendDonationResult;
			Manager.PhotonClient.QueueRequest<SendDonationRequest,SendDonationResponse>((byte)ClientRequestCode.SendDonationRequest, req, Manager.Token);
		}

		private void SendDonationResult(ServerResult result,object param)
		{
			PhotonResponse response = param as PhotonResponse;
			if(response.ResponseCode == ClientResponseCode.SendDonationResponse)
			{
				Manager.PhotonClient.OnResponseCallback -= SendDonationResult;
				Response(result, response.Payload);
			}
		}
	}
}
