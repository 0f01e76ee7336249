/*
 * Asks the account web service for this player's account info, using Manager.UId and the session
 * token. It answers with the whole GetAccountInfoResponse; failures go to the inherited
 * ErrorCallback.
 */
using PrileTia.Endgods.Net.Result;
using PrileTia.Endgods.Net.Web;
using PrileTia.Endgods.Net.Web.Dto;

namespace PrileTia.Endgods.Net.Operation
{
	/// <summary>
	/// Fetches this player's account (type, e-mail, bound ids), for the player data cache.
	/// </summary>
	public class GetUserInfoOperation : BaseOperation
	{
		public GetUserInfoOperation (ServerManager parent) : base (parent)
		{
		}

		public override void Request ()
		{
			Logger.Debug ("GetUserInfoOperation::Request");
			GetAccountInfoRequest request = new GetAccountInfoRequest ();
			request.UId = Manager.UId;
			request.Token = Manager.Token;
			Manager.WebClient.QueueRequest<GetAccountInfoRequest, GetAccountInfoResponse> ("GetAccountInfoRequest", request, GetUserInfoResult, ErrorCallback);
		}

		void GetUserInfoResult (GenericWebResponse response)
		{
			GetAccountInfoResponse r = response.Object as GetAccountInfoResponse;
			Logger.Debug ("GetUserInfoOperation::GetUserInfoResult:" + r.Result);
			// The whole response object is the payload, so callers read its fields themselves
			// rather than getting one unpacked value.
			Response (r.Result, r);
		}
	}
}
