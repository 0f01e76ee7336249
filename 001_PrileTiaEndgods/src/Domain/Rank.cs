namespace PrileTia.Endgods.Domain
{
    /// <summary>
    /// A player's place on the world board and in its league.
    /// </summary>
    public class Rank
    {
        public int World { get; set; }
        public int League { get; set; }
    }
}
