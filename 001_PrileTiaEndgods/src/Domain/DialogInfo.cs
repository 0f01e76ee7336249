/*
 * Describes a dialog by id together with a time, two players' health values, pre-start and pre-end
 * flags, and whether it pauses the game.
 */
namespace PrileTia.Endgods.Domain
{
    public class DialogInfo
    {
        public int     DialogId    { get; set; }

        public float   Time        { get; set; }
        public float   P1Health    { get; set; }
        public float   P2Health    { get; set; }

        public bool    IsPreStart  { get; set; }
        public bool    IsPreEnd    { get; set; }
        public bool    PauseGame   { get; set; }
    }
}
