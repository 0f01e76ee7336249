using System.Collections.Generic;

namespace PrileTia.Endgods.Domain
{
    /// <summary>
    /// A player's progress in each faction. Exp is the running total; the completed-stage tables
    /// are keyed by the stage id as a string and hold the best star rating.
    /// </summary>
    public class HistoryRecord
    {
        public int HeavenLevel { get; set; }
        public int HellLevel { get; set; }
        public int HeavenExp { get; set; }
        public int HellExp { get; set; }
        public Dictionary<string, int> CompletedHeavenStage { get; set; }
        public Dictionary<string, int> CompletedHellStage { get; set; }

        public HistoryRecord()
        {
            CompletedHeavenStage = new Dictionary<string, int>();
            CompletedHellStage = new Dictionary<string, int>();
        }
    }
}
