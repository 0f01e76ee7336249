/*
 * Asks the web server to send a verification mail for the signed-in account and reports the
 * server's result with the whole response as payload. The only field set on the request is the
 * session token.
 */
using PrileTia.Endgods.Net.Result;
using PrileTia.Endgods.Net.Web;
using PrileTia.Endgods.Net.Web.Dto;

namespace PrileTia.Endgods.Net.Operation
{
	/// <summary>
	/// Asks the account server to mail a verification link to the account's address.
	/// </summary>
	public class SendVerificationEmailOperation : BaseOperation
	{
		public SendVerificationEmailOperation (ServerManager parent) : base (parent)
		{
		}

		public override void Request ()
		{
			Logger.Debug ("SendVerificationEmailOperation::Request");
			SendVerificationEmailRequest request = new SendVerificationEmailRequest ();
			// The token rides inside the request body, so this has to run after a sign-in has
			// stored Manager.Token.
			request.Token = Manager.Token;
			Manager.WebClient.QueueRequest<SendVerificationEmailRequest, SendVerificationEmailResponse> ("SendVerificationEmailRequest", request, SendVerificationEmailResult, ErrorCallback);
		}

		void SendVerificationEmailResult (GenericWebResponse response)
		{
			SendVerificationEmailResponse r = response.Object as SendVerificationEmailResponse;
			Logger.Debug ("SendVerificationEmailOperation::SendVerificationEmailResult:" + r.Result);
			Response (r.Result, r);
		}
	}
}
