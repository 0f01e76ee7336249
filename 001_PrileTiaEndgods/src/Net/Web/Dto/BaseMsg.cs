using PrileTia.Endgods.Net.Result;

namespace PrileTia.Endgods.Net.Web.Dto
{
    /// <summary>
    /// Bases of the account web messages, sent as JSON by field name.
    /// </summary>
    public abstract class BaseRequest
    {
    }

    public abstract class BaseResponse
    {
        /// <summary>
        /// Outcome of the call; read it before trusting the other fields.
        /// </summary>
        public ServerResult Result;
    }
}
