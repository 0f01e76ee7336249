/*
 * Request naming a game server host string and a long match id, paired with a response that adds
 * no fields.
 */
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.UserType;

namespace PrileTia.Endgods.Net.Photon.Dto
{
    public class DeclineMatchRequest:BaseRequestMsg
    {
        public string GameServerHost { get; set; }
        public long MatchId { get; set; }
        
    }

    public class DeclineMatchResponse: BaseResponseMsg
    {
    }
}
