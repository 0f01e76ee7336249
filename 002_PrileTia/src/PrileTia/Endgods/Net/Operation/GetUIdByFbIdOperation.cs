using PrileTia.Endgods.Net.Result;
using PrileTia.Endgods.Net.Web;
using PrileTia.Endgods.Net.Web.Dto;

namespace PrileTia.Endgods.Net.Operation
{
	/// <summary>
	/// Finds which Facebook friends play the game; the payload maps their Facebook id to their user id.
	/// autoAdd is read by the caller, which then adds them as friends.
	/// </summary>
	public class GetUIdByFbIdOperation : BaseOperation
	{
		public GetUIdByFbIdOperation (ServerManager parent) : base (parent)
		{
		}

		public string[] FbId { get; set; }

		public bool autoAdd { get; set; }

		public override void Request ()
		{
			Logger.Debug ("GetUIdByFbIdOperation::Request");
			GetUIdByFbIdRequest request = new GetUIdByFbIdRequest ();
			request.Token = Manager.Token;
			request.FbId = FbId;
			Manager.WebClient.QueueRequest<GetUIdByFbIdRequest, GetUIdByFbIdResponse> ("GetUIdByFbIdRequest", request, GetUIdByFbIdResult, ErrorCallback);
		}

		void GetUIdByFbIdResult (GenericWebResponse response)
		{
			GetUIdByFbIdResponse r = response.Object as GetUIdByFbIdResponse;
			Logger.Debug ("GetUIdByFbIdOperation::GetUIdByFbIdResult:" + r.Result);
			Response (r.Result, r.UId);
		}
	}
}
