/*
 * Two event messages, wrapping the BattleLogic arguments for an effect being applied and for one
 * being removed.
 */
using PrileTia.Endgods.BattleLogic;


namespace PrileTia.Endgods.Net.Photon.Dto
{
    public class BattleEffectAppliedEventMsg : BaseEventMsg
    {
        public BattleEffectAppliedEventArgs Args;
    }
    public class BattleEffectRemoveEventMsg : BaseEventMsg
    {
        public BattleEffectRemovedEventArgs Args;
    }
}
