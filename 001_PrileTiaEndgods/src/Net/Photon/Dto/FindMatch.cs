/*
 * Holds the matchmaking messages. One request asks for a match by room type and Deck, and another
 * does the same against a given OpponentId. A third request accepts a MatchId. The events report a
 * found match, an accept carrying the server address and match id, and a reject with no data.
 */
using PrileTia.Endgods.Domain;

namespace PrileTia.Endgods.Net.Photon.Dto
{
    public class FindMatchRequest : BaseRequestMsg
    {
        public int RoomTypeId;
        public Deck Deck;
    }

    public class FindMatchResponse : BaseResponseMsg
    {
    }

    public class FindTargetMatchRequest : BaseRequestMsg
    {
        public long OpponentId;
        public int RoomTypeId;
        public Deck Deck;
    }

    public class FindTargetMatchResponse : BaseResponseMsg { }


    public class AcceptMatchRequest : BaseRequestMsg
    {
        public long MatchId { get; set; }
    }

    public class AcceptMatchResponse : BaseResponseMsg { }

    /// <summary>
    /// Bundles the opponent's level, name, battle tag, portrait, win and loss counts, Deck and team
    /// index, together with the GameServerIP and MatchId that identify the match.
    /// </summary>
    public class FindMatchEvent : BaseEventMsg
    {
        public long OpponentId;
        public string GameServerIP;
        public long MatchId;
        public int OpponentLevel;
        public string OpponentNickname;
        public string OpponentBattleTag;
        public int OpponentPortraitId;
        public int OpponentWins;
        public int OpponentLoses;
        public int Latency;
        public Deck OpponentDeck;
        public byte OpponentTeamIndex;
        public int AvatarId;
    }

    public class PvpAcceptEvent : BaseEventMsg
    {
        public string GameServerIP;
        public long MatchId;
    }
    public class PvpRejectEvent : BaseEventMsg { }
}
