/*
 * When the hero becomes Ready, places it at the start of its player's path with the highest lane
 * index. Any other state change goes only through the base handling.
 */
using PrileTia.Endgods.BattleLogic;

public class ClientDragonKing: ClientHero
{
    public override void ChangeState(BattleHeroStateChangeEventArgs args)
    {
        base.ChangeState(args);
        
        if (args.CurrentState == PrileTia.Endgods.Domain.Enum.HeroStatus.Ready)
        {
            PrileTia.Endgods.Domain.Battle.PathInfo[] paths = ClientBattleManager.Instance.Paths;
            PrileTia.Endgods.Domain.Battle.PathInfo somePath = null;
            // Among this player's paths, the largest LaneIndex wins, and on a tie the first one
            // found is kept. If no path matches, the position is left unchanged.
            foreach (PrileTia.Endgods.Domain.Battle.PathInfo path in paths)
                if (path.PlayerIndex == this.PlayerNo)
                    if (somePath == null)
                    {
                        somePath = path;
                    }
                    else if (somePath.LaneIndex < path.LaneIndex)
                    {
                        somePath = path;
                    }

            if (somePath != null)
            {
                CachedTransform.position = somePath.GetPositionByPercentage(0f).FromVector3D();
            }
        }
    }
}
