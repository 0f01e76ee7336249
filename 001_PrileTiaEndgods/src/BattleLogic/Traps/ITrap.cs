/*
 * Declares a trap's contract: info, a uint id, team, player and lane indices, lane and world
 * position, and a dirty flag. Init takes an owner hero and attack index; Simulate and Remove
 * follow.
 */
using PrileTia.Endgods.BattleLogic.Heroes;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Domain.Battle;

namespace PrileTia.Endgods.BattleLogic.Traps
{
    public interface ITrap
    {
        TrapInfo Info { get; }

        uint UniqueId { get; }

        int TeamIndex { get; set; }

        int PlayerIndex { get; set; }

        bool WantsRemove { get; }

        int LaneIndex { get; set; }

        float LanePosition { get; set; }

        Vector3D WorldPosition { get; set; }

        bool IsDirty { get; set; }

        void Init(uint uniqueId, IHero owner, byte attackIndex, int laneIndex);

        void Simulate(float deltaTime);

        void Remove();
    }
}
