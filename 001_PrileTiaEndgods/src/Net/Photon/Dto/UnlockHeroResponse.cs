/*
 * Response type that adds no fields to BaseResponseMsg.
 */
using PrileTia.Endgods.Domain;

namespace PrileTia.Endgods.Net.Photon.Dto
{
    public class UnlockHeroResponse : BaseResponseMsg
    {
    }
}
