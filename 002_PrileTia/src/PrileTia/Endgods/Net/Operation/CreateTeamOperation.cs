/*
 * Request copies name, logo and mode into a CreateTeamRequest, subscribes CreateTeamResult to the
 * Photon client's shared response event and queues the request with the session token.
 */
using PrileTia.Endgods.Net.Result;
using PrileTia.Endgods.Net.Photon.Dto;
using PrileTia.Endgods.Net.Photon.Enum;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Domain.Enum;

namespace PrileTia.Endgods.Net.Operation
{
	/// <summary>
	/// Creates a team led by this player.
	/// </summary>
	public class CreateTeamOperation : BaseOperation
	{
		public CreateTeamOperation (ServerManager server) : base (server)
		{
		}

		public string Name { get; set; }

		public TeamLogo Logo { get; set; }

		public TeamMode Mode { get; set; }

		public override void Request ()
		{
			Logger.Debug("CreateTeamOperation::Request");
			CreateTeamRequest req = new CreateTeamRequest();
			req.Name = Name;
			req.Logo = Logo;
			req.Mode = Mode;
			Manager.PhotonClient.OnResponseCallback += CreateTeamResult;
			Manager.PhotonClient.QueueRequest<CreateTeamRequest,CreateTeamResponse>((byte)ClientRequestCode.CreateTeamRequest, req, Manager.Token);
		}

		private void CreateTeamResult(ServerResult result,object param)
		{
			PhotonResponse response = param as PhotonResponse;
			// Every lobby response reaches this handler; others are left for their own handlers.
			// Only CreateTeamResponse unsubscribes it and reports the server result with the
			// response payload.
			if(response.ResponseCode == ClientResponseCode.CreateTeamResponse)
			{
				Manager.PhotonClient.OnResponseCallback -= CreateTeamResult;
				Response(result, response.Payload);
			}
		}
	}
}
