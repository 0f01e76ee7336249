/*
 * Request and response shapes for a PVP match. Both carry a MatchAction and a long MatchId. The
 * request adds mode, room type, deck and battle tag, and the response adds MatchInfo.
 */
namespace PrileTia.Endgods.Net.Photon.Dto
{
    using Domain;
    using Domain.Enum;
    using UserType;

    public class PvpMatchRequest : BaseRequestMsg
    {
		public MatchAction Action { get; set; }

		public long MatchId { get; set; }

	    public MatchMode Mode { get; set; }

		public int RoomTypeId { get; set; }

		public Deck Deck { get; set; }

        public string BattleTag { get; set; }
    }
	
    public class PvpMatchResponse : BaseResponseMsg
    {
		public MatchAction Action { get; set; }

		public long MatchId { get; set; }

        public MatchInfo MatchInfo { get; set; }
    }
}
