/*
 * Places the hero at the transform of the first ThroneMarker whose PlayerIndex matches the
 * spawning player. It keeps the hero there by ignoring every SetPosition call.
 */
using PrileTia.Endgods.BattleLogic;
using UnityEngine;

public class ClientZeus : ClientHero
{
    public override void Spawn(BattleHeroSpawnSucceedEventArgs arg)
    {
        base.Spawn(arg);

        ThroneMarker[] markers = FindObjectsOfType<ThroneMarker>();
        foreach (ThroneMarker marker in markers)
        {
            if (marker.PlayerIndex == arg.PlayerIndex)
            {
                CachedTransform.position = marker.transform.position;
                CachedTransform.rotation = marker.transform.rotation;
                break;
            }
        }
    }

    public override void SetPosition(float dist, float lookAhead = 0.1f)
    {
    }
}
