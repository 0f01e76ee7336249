/*
 * Request holding an integer item id, an ItemType and an IsAdd flag, paired with an empty
 * response.
 */
using PrileTia.Endgods.UserType;

namespace PrileTia.Endgods.Net.Photon.Dto
{
    public class UpdateWishlistRequest : BaseRequestMsg
    {
        public int ItemId;
        public ItemType ItemType;
        public bool IsAdd;
    }

    public class UpdateWishlistResponse : BaseResponseMsg
    {
    }
}
