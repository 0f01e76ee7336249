/*
 * Mutable leaderboard row holding rank, user id, name, wins, losses, net wins, portrait and rank
 * change. Each property reads and writes a private field with no checks.
 */
namespace PrileTia.Endgods.Domain
{
    public class LeaderboardEntry
    {
        private int rank;
        private long uId;
        private string name;
        private int win;
        private int loss;
        private int netWin;
        private int portraitId;
        private int rankChange;

        public int Rank
        {
            get { return rank; }
            set { rank = value; }
        }

        public long UId
        {
            get { return uId; }
            set { uId = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public int Win
        {
            get { return win; }
            set { win = value; }
        }

        public int Loss
        {
            get { return loss; }
            set { loss = value; }
        }

        /// <summary>
        /// Stored as given; nothing here computes it from Win and Loss.
        /// </summary>
        public int NetWin
        {
            get { return netWin; }
            set { netWin = value; }
        }

        public int PortraitId
        {
            get { return portraitId; }
            set { portraitId = value; }
        }

        public int RankChange
        {
            get { return rankChange; }
            set { rankChange = value; }
        }
    }
}
