/*
 * Event message wrapping one BattleArtifactHitEventArgs object in its Args field.
 */
using PrileTia.Endgods.BattleLogic;

namespace PrileTia.Endgods.Net.Photon.Dto
{
    public class BattleArtifactHitEventMsg : BaseEventMsg
    {
        public BattleArtifactHitEventArgs Args;
    }
}
