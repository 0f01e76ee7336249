/*
 * Request holding a Faction, an integer stage id and an integer star rating, paired with an empty
 * response.
 */
using PrileTia.Endgods.UserType;

namespace PrileTia.Endgods.Net.Photon.Dto
{
    public class SaveCompletedPVELevelRequest : BaseRequestMsg
    {
        public Faction Faction;
        public int StageId;
        public int StarRating;
    }
    public class SaveCompletedPVELevelResponse : BaseResponseMsg
    {
    }
}
