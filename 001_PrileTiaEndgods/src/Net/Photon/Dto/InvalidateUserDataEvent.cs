/*
 * Event carrying a single UpdateDataType value in a public field.
 */
using PrileTia.Endgods.UserType;

namespace PrileTia.Endgods.Net.Photon.Dto
{
    public class InvalidateUserDataEvent : BaseEventMsg
    {
        public UpdateDataType UpdateDataType;
    }
}
