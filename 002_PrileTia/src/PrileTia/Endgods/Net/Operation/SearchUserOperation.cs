using PrileTia.Endgods.Net.Result;
using PrileTia.Endgods.Net.Web;
using PrileTia.Endgods.Net.Web.Dto;

namespace PrileTia.Endgods.Net.Operation
{
	/// <summary>
	/// Looks players up by name or battle tag; the payload is the list of ProfileInfo found.
	/// </summary>
	public class SearchUserOperation : BaseOperation
	{
		public SearchUserOperation (ServerManager parent) : base (parent)
		{
		}

		public string Keyword { get; set; }

		public override void Request ()
		{
			Logger.Debug ("SearchUserOperation::Request");
			SearchUserRequest request = new SearchUserRequest ();
			request.KeyWord = Keyword;
			Manager.WebClient.QueueRequest<SearchUserRequest, SearchUserResponse> ("SearchUserRequest", request, SearchUserResult, ErrorCallback);
		}

		void SearchUserResult (GenericWebResponse response)
		{
			SearchUserResponse r = response.Object as SearchUserResponse;
			Logger.Debug ("SearchUserOperation::SearchUserResult:" + r.Result);
			Response (r.Result, r.UserResults);
		}
	}
}
