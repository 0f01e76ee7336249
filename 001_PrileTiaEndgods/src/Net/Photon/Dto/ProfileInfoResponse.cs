/*
 * Response wrapping one ProfileInfo domain object in a public field.
 */
using PrileTia.Endgods.Domain;

namespace PrileTia.Endgods.Net.Photon.Dto
{
    public class ProfileInfoResponse : BaseResponseMsg
    {
        public ProfileInfo ProfileInfo;
    }
}
