/*
 * Holds an empty request and a response that keeps one Chest in PrizeWon and a list of further
 * Chest objects in PrizeMiss.
 */
using System.Collections.Generic;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.UserType;

namespace PrileTia.Endgods.Net.Photon.Dto
{
    public class SpinBattleRewardRequest : BaseRequestMsg{
        
    }
    
    public class SpinBattleRewardResponse : BaseResponseMsg{
        public Chest PrizeWon { get; set; }
        public List<Chest> PrizeMiss { get; set; }
    }
}
