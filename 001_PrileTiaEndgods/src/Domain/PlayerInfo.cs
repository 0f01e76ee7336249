namespace PrileTia.Endgods.Domain
{
    /// <summary>
    /// A player's currencies and ranking.
    /// </summary>
    public class PlayerInfo
    {
        public int Gold { get; set; }
        public int Gem { get; set; }
        public Rank Ranking { get; set; }

        /// <summary>
        /// Ranking starts set, so a rank answer can be copied into it.
        /// </summary>
        public PlayerInfo()
        {
            Ranking = new Rank();
        }
    }
}
