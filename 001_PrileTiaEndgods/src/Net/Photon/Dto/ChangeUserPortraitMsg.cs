/*
 * Request holding one integer portrait id, paired with an empty response.
 */
namespace PrileTia.Endgods.Net.Photon.Dto
{
    public class ChangeUserPortraitRequest : BaseRequestMsg
    {
        public int PortraitID;
    }

    public class ChangeUserPortraitResponse : BaseResponseMsg
    {
    }
}
