namespace PrileTia.Endgods.Domain
{
    /// <summary>
    /// What other players see of a player. Portrait is the portrait id.
    /// </summary>
    public class ProfileInfo
    {
        public long UId { get; set; }
        public string Nickname { get; set; }
        public string BattleTag { get; set; }
        public int AvatarId { get; set; }
        public int Portrait { get; set; }
        public UserStatus Status { get; set; }
    }
}
