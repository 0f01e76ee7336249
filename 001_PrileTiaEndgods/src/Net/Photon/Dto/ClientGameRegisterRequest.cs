/*
 * The request sends a long match id, and the response returns an integer player index and a list
 * of Deck objects.
 */
using PrileTia.Endgods.Domain;
using System.Collections.Generic;

namespace PrileTia.Endgods.Net.Photon.Dto
{
    public class ClientGameRegisterRequest : BaseRequestMsg
    {
        public long MatchId;
    }
    public class ClientGameRegisterResponse : BaseResponseMsg
    {
        public int PlayerIndex;
        public List<Deck> PlayerDecks;
    }
}
