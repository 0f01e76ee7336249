/*
 * Sends a team settings change over the lobby connection and reports the server's result with the
 * response payload. The handler waits for the team settings response code among all responses on
 * the client. It detaches when that code comes.
 */
using PrileTia.Endgods.Net.Result;
using PrileTia.Endgods.Net.Photon.Dto;
using PrileTia.Endgods.Net.Photon.Enum;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Domain.Enum;

namespace PrileTia.Endgods.Net.Operation
{
	/// <summary>
	/// Changes the team settings named by Flags (logo, join mode).
	/// </summary>
	public class UpdateTeamSettingOperation : BaseOperation
	{
		public UpdateTeamSettingOperation (ServerManager server) : base (server)
		{
		}

		public int TeamID { get; set; }

		public TeamLogo Logo { get; set; }

		public TeamMode Mode { get; set; }

		public TeamSettingFlags Flags { get; set; }

		public override void Request ()
		{
			Logger.Debug("UpdateTeamSettingOperation::Request");
			UpdateTeamSettingRequest req = new UpdateTeamSettingRequest();
			req.TeamID = TeamID;
			// Logo and Mode are always sent together with Flags. A value whose flag is not set
			// still travels, holding its default unless the caller set it.
			req.Flags = Flags;
			req.Logo = Logo;
			req.Mode = Mode;
			Manager.PhotonClient.OnResponseCallback += UpdateTeamSettingResult;
			Manager.PhotonClient.QueueRequest<UpdateTeamSettingRequest,UpdateTeamSettingResponse>((byte)ClientRequestCode.UpdateTeamSettingRequest, req, Manager.Token);
		}

		private void UpdateTeamSettingResult(ServerResult result,object param)
		{
			PhotonResponse response = param as PhotonResponse;
			if(response.ResponseCode == ClientResponseCode.UpdateTeamSettingResponse)
			{
				Manager.PhotonClient.OnResponseCallback -= UpdateTeamSettingResult;
				Response(result, response.Payload);
			}
		}
	}
}
