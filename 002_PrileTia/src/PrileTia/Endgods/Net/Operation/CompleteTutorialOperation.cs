/*
 * Request sends TutorialLevel as the completed step in a CompleteTutorialRequest. It is queued
 * with the session token once CompleteTutorialResult listens on the Photon client's response
 * event.
 */
using PrileTia.Endgods.Net.Result;
using PrileTia.Endgods.Net.Photon.Dto;
using PrileTia.Endgods.Net.Photon.Enum;

namespace PrileTia.Endgods.Net.Operation
{
	/// <summary>
	/// Records the tutorial step the player has finished.
	/// </summary>
	public class CompleteTutorialOperation : BaseOperation
	{
		public CompleteTutorialOperation (ServerManager server) : base (server)
		{
		}

		public int TutorialLevel { get; set; }

		public override void Request ()
		{
			Logger.Debug("CompleteTutorialOperation::Request");
			CompleteTutorialRequest req = new CompleteTutorialRequest();
			req.CompletedTutorial = TutorialLevel;
			Manager.PhotonClient.OnResponseCallback += CompleteTutorialResult;
			Manager.PhotonClient.QueueRequest<CompleteTutorialRequest,CompleteTutorialResponse>((byte)ClientRequestCode.CompleteTutorialRequest, req, Manager.Token);
		}

		private void CompleteTutorialResult(ServerResult result,object param)
		{
			PhotonResponse response = param as PhotonResponse;
			// The handler sees every lobby response and acts only on CompleteTutorialResponse. It
			// removes itself first, so it cannot report twice, then passes on the result and
			// payload.
			if(response.ResponseCode == ClientResponseCode.CompleteTutorialResponse)
			{
				Manager.PhotonClient.OnResponseCallback -= CompleteTutorialResult;
				Response(result, response.Payload);
			}
		}
	}
}
