using System;

namespace PrileTia.Endgods.Domain
{
    /// <summary>
    /// One PvP room as listed to players. Durations are in minutes; NextOpenTime is null when no
    /// further opening is planned.
    /// </summary>
    public class RoomEntry
    {
        public int RoomTypeId { get; set; }
        public int PlayerCount { get; set; }
        public bool SkipHeroCheck { get; set; }
        public DateTime OpenTime { get; set; }
        public double OpenDuration { get; set; }
        public DateTime? NextOpenTime { get; set; }
        public double NextOpenDuration { get; set; }
    }
}
