/*
 * Sends a leave-matchmaking request over the Photon client and passes the server's reply back
 * through the base operation's Response. Request attaches a handler to the Photon response event
 * before it queues the request. The handler detaches itself on the first response it receives,
 * without checking the response code, and forwards that response's result and payload.
 */
using PrileTia.Endgods.Net.Chat;
using PrileTia.Endgods.Net.Chat.Dto;
using PrileTia.Endgods.Net.Payload;
using PrileTia.Endgods.Net.Photon;
using PrileTia.Endgods.Net.Photon.Dto;
using PrileTia.Endgods.Net.Photon.Enum;
using PrileTia.Endgods.Net.Result;
using PrileTia.Endgods.Net.Web;
using PrileTia.Endgods.Net.Web.Dto;
using PrileTia.Endgods.Net.Web.Enum;
using PrileTia.Endgods.UserType;

namespace PrileTia.Endgods.Net.Operation
{
	public class LeaveMatchMakingOperation : BaseOperation
	{
		public LeaveMatchMakingOperation (ServerManager parent) : base (parent)
		{
		}

		public override void Request()
		{
			Logger.Debug ("LeaveMatchMakingOperation::Request");
			// The handler is attached before the request is queued, so it is already in place when
			// the reply is raised.
			Manager.PhotonClient.OnResponseCallback += LeaveMatchMakingResponseResult;
			Manager.PhotonClient.QueueRequest<BaseRequestMsg, BaseResponseMsg> ((byte)ClientRequestCode.LeaveMatchMakingRequestCode, new BaseRequestMsg (), Manager.Token);
		}

		void LeaveMatchMakingResponseResult (ServerResult result, object payload)
		{
			Logger.Debug ("LeaveMatchMakingResponseResult::result"+result);
			// Unsubscribing here means later Photon responses do not reach this operation again.
			Manager.PhotonClient.OnResponseCallback -= LeaveMatchMakingResponseResult;
			Response (result, payload);
		}
	}
}
