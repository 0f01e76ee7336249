/*
 * Saves a deck under a name by sending it over the Photon client, then reports the matching reply.
 * The handler stays attached through unrelated Photon responses and detaches only when it sees
 * OverwriteHeroesDeckResponseCode, then forwards that response's payload.
 */
using PrileTia.Endgods.Net.Photon;
using PrileTia.Endgods.Net.Photon.Dto;
using PrileTia.Endgods.Net.Photon.Enum;
using PrileTia.Endgods.Net.Result;
using PrileTia.Endgods.Domain;

namespace PrileTia.Endgods.Net.Operation
{
	public class OverwriteDeckOperation : BaseOperation
	{
		public OverwriteDeckOperation (ServerManager server) : base (server)
		{
		}
		
		public string DeckName { get; set; }
		
		public Deck Deck {get;set;}
		
		public override void Request ()
		{
			Logger.Debug("OverwriteDeckOperation::Request");
			OverwriteHeroesDeckRequest req = new OverwriteHeroesDeckRequest();
			req.DeckName = DeckName;
			req.Deck = Deck;
			// The handler is attached before queuing, so it is in place when the reply is raised.
			Manager.PhotonClient.OnResponseCallback += OverwriteHeroesDeckResult;
			Manager.PhotonClient.QueueRequest<OverwriteHeroesDeckRequest,OverwriteHeroesDeckResponse>((byte)ClientRequestCode.OverwriteHeroesDeckRequestCode, req, Manager.Token);			
		}
		
		private void OverwriteHeroesDeckResult(ServerResult result,object param)
		{
			PhotonResponse response = param as PhotonResponse;
			// Other responses share this event, so those with a different code are skipped and the
			// handler stays subscribed.
			if(response.ResponseCode == ClientResponseCode.OverwriteHeroesDeckResponseCode)
			{
				Manager.PhotonClient.OnResponseCallback -= OverwriteHeroesDeckResult;
				Response(result, response.Payload);
			}
		}
	}
}
