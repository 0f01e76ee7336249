/*
 * Request holding one integer avatar id, paired with an empty response.
 */
namespace PrileTia.Endgods.Net.Photon.Dto
{
    public class ChangeAvatarRequest : BaseRequestMsg
    {
        public int AvatarId;
    }

    public class ChangeAvatarResponse : BaseResponseMsg
    {
    }
}
