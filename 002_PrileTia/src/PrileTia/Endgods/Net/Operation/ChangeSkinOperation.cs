/*
 * Request sends HeroId and SkinId together in one ChangeHeroSkinRequest. It is queued with the
 * session token after ChangeSkinResult is hooked onto the Photon client's response event.
 */
using PrileTia.Endgods.Net.Result;
using PrileTia.Endgods.Net.Photon.Dto;
using PrileTia.Endgods.Net.Photon.Enum;

namespace PrileTia.Endgods.Net.Operation
{
	/// <summary>
	/// Selects the skin a hero is shown with.
	/// </summary>
	public class ChangeSkinOperation : BaseOperation
	{
		public ChangeSkinOperation (ServerManager server) : base (server)
		{
		}

		public int HeroId { get; set; }

		public int SkinId { get; set; }

		public override void Request ()
		{
			Logger.Debug("ChangeSkinOperation::Request");
			ChangeHeroSkinRequest req = new ChangeHeroSkinRequest();
			req.HeroID = HeroId;
			req.SkinID = SkinId;
			Manager.PhotonClient.OnResponseCallback += ChangeSkinResult;
			Manager.PhotonClient.QueueRequest<ChangeHeroSkinRequest,ChangeHeroSkinResponse>((byte)ClientRequestCode.ChangeHeroSkinRequest, req, Manager.Token);
		}

		private void ChangeSkinResult(ServerResult result,object param)
		{
			PhotonResponse response = param as PhotonResponse;
			// Other responses on the shared event are ignored. ChangeHeroSkinResponse unhooks the
			// handler before the result and payload are reported, so it fires only once.
			if(response.ResponseCode == ClientResponseCode.ChangeHeroSkinResponse)
			{
				Manager.PhotonClient.OnResponseCallback -= ChangeSkinResult;
				Response(result, response.Payload);
			}
		}
	}
}
