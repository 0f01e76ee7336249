/*
 * Holds an empty request and a response whose single Chest sits in PrizeWon.
 */
using PrileTia.Endgods.Domain;

namespace PrileTia.Endgods.Net.Photon.Dto
{
    public class AddBattleRewardRequest : BaseRequestMsg
    {
        
    }

    public class AddBattleRewardResponse : BaseResponseMsg
    {
        public Chest PrizeWon;
    }
}
