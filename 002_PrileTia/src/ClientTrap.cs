/*
 * Places a trap object from the server's spawn event and then moves it to each server-sent
 * position until removal. When UseLaneLookAt is set, it finds the lane path with the trap's player
 * and lane index and turns toward a point 0.1 further along that path.
 */
using System.Collections.Generic;
using PrileTia.Endgods.BattleLogic;
using PrileTia.Endgods.BattleLogic.Traps;
using PrileTia.Endgods.Domain.Battle;
using PrileTia.Endgods.Domain.Enum;
using UnityEngine;

public class ClientTrap : MonoBehaviour
{
    public int UniqueId { get; set; }
    public byte LaneIndex { get; set; }

    private ClientHero _owner;
    private TrapInfo _stats;
    private ITrap _trap;
    private int _playerIndex;

    public bool UseLaneLookAt = true;

    public void Spawn(BattleTrapSpawnedEventArgs arg, List<ClientHero> activeHeroes)
    {
        UniqueId = arg.UniqueId;
        LaneIndex = arg.LaneIndex;
        _playerIndex = arg.PlayerIndex;
        // If several heroes match OwnerId the last one wins, and _owner stays null when none
        // match.
        for (int i = 0; i < activeHeroes.Count; i++)
        {
            if (activeHeroes[i].UniqueID == arg.OwnerId)
            {
                _owner = activeHeroes[i];
            }
        }

        transform.position = VectorUtil.FromVector3D(arg.WorldPos);

        if (UseLaneLookAt)
        {
            PathInfo curPath = null;
            foreach (var pathInfo in ClientBattleManager.Instance.Paths)
            {
                if (pathInfo.PlayerIndex == _playerIndex && pathInfo.LaneIndex == LaneIndex)
                {
                    curPath = pathInfo;
                    break;
                }
            }

            if (curPath != null)
            {
                // Converts the spawn point to a fraction along the lane, then looks at the point
                // 0.1 further on. If no lane matches, the facing is left unchanged.
                var curPercet = curPath.GetPercentageWithPosition(arg.WorldPos);
                var lookPos = VectorUtil.FromVector3D(curPath.GetPositionByPercentage(curPercet+0.1f));
                transform.LookAt(lookPos);
            }
        }
    }

    /// <summary>
    /// Snaps a reference position onto the lane by converting it to a path fraction and back, and
    /// optionally faces along the lane. It returns without change when no lane matches the trap's
    /// player and lane index.
    /// </summary>
    private void SetPosition(Vector3 refPos)
    {
        PathInfo curPath = null;
        foreach (var pathInfo in ClientBattleManager.Instance.Paths)
        {
            if (pathInfo.PlayerIndex == _playerIndex && pathInfo.LaneIndex == LaneIndex)
            {
                curPath = pathInfo;
                break;
            }
        }

        if (curPath == null)
            return;

        var curPercet = curPath.GetPercentageWithPosition(VectorUtil.ToVector3D(refPos));
        var launchPos = VectorUtil.FromVector3D(curPath.GetPositionByPercentage(curPercet));
        transform.position = launchPos;
        if (UseLaneLookAt)
        {
            var lookPos = VectorUtil.FromVector3D(curPath.GetPositionByPercentage(curPercet+0.1f));
            transform.LookAt(lookPos);
        }
    }

    public void ServerUpdate(BattleTrapUpdateEventArgs args)
    {
        // Only the position follows server updates, and the facing set at spawn is kept.
        transform.position = VectorUtil.FromVector3D(args.Position3D);
    }

    public virtual void ServerRemove()
    {
        Destroy(gameObject);
    }
}
