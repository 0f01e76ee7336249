/*
 * Claims a gift by position over the Photon client. The response handler ignores Photon responses
 * with other codes, detaches on the RecieveGiftResponseCode response, and forwards its result and
 * payload.
 */
using PrileTia.Endgods.Net.Result;
using PrileTia.Endgods.Net.Chat.Dto;
using PrileTia.Endgods.Net.Photon.Dto;
using PrileTia.Endgods.Net.Photon.Enum;
using PrileTia.Endgods.UserType;
using PrileTia.Endgods.Domain;

namespace PrileTia.Endgods.Net.Operation
{
	public class RecieveGiftOperation : BaseOperation
	{
		public RecieveGiftOperation (ServerManager server) : base (server)
		{
		}

		/// <summary>
		/// Sent to the server as giftPos; no range check is made here.
		/// </summary>
		public int GiftPos{get;set;}
		
		public override void Request ()
		{
			Logger.Debug("RecieveGiftOperation::Request");
			RecieveGiftRequest req = new RecieveGiftRequest();
			req.giftPos = GiftPos;
			Manager.PhotonClient.OnResponseCallback += RecieveGiftResponseResult;
			Manager.PhotonClient.QueueRequest<RecieveGiftRequest,RecieveGiftResponse>((byte)ClientRequestCode.RecieveGiftRequestCode, req, Manager.Token);
		}
		
		private void RecieveGiftResponseResult(ServerResult result,object param)
		{
			PhotonResponse response = param as PhotonResponse;
			// Only the gift response ends the operation; any other response passing through the
			// shared event is ignored.
			if(response.ResponseCode == ClientResponseCode.RecieveGiftResponseCode)
			{
				Manager.PhotonClient.OnResponseCallback -= RecieveGiftResponseResult;
				Response(result, response.Payload);
			}
		}

	}
}
