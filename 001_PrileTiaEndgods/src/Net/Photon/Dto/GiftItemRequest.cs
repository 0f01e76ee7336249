/*
 * Gift request naming GiftedUId and RecieverUId, an integer item id, an ItemType, a Faction and a
 * message string, paired with an empty response.
 */
using PrileTia.Endgods.UserType;

namespace PrileTia.Endgods.Net.Photon.Dto
{
    public class GiftItemRequest : BaseRequestMsg
    {
        public long GiftedUId;
        public long RecieverUId;
        public int ItemId;
        public ItemType ItemType;
        public Faction Faction;
        public string message;
    }

    public class GiftItemResponse : BaseResponseMsg
    {

    }
}
