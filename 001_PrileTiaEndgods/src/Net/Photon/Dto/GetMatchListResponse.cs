/*
 * Response holding a list of MatchInfo objects. No constructor sets the list, so it stays null
 * until something assigns it.
 */
using PrileTia.Endgods.Domain;
using System.Collections.Generic;

namespace PrileTia.Endgods.Net.Photon.Dto
{
    public class GetMatchListResponse : BaseResponseMsg
    {
        private List<MatchInfo> _matchList;
        public List<MatchInfo> MatchList
        {
            get { return _matchList; }
            set { _matchList = value; }
        }
    }
}
