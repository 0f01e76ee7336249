/*
 * Request holding a single nickname string, paired with an empty response.
 */
namespace PrileTia.Endgods.Net.Photon.Dto
{
    public class ChangeNickNameRequest: BaseRequestMsg
    {
        public string NickName;
    }

    public class ChangeNickNameResponse : BaseResponseMsg
    {
    }
}
