/*
 * Links a stage id to the id of the map it uses.
 */
namespace PrileTia.Endgods.Domain.Battle
{
    public class StageInfo
    {
        public int Id { get; set; }

        public int MapId { get; set; }
    }
}
