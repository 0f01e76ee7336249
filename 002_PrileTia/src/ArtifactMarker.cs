using UnityEngine;

/// <summary>
/// Marks where a player's artifact legion stands on one lane; guards spawned by the artifact start
/// from here.
/// </summary>
public class ArtifactMarker : MonoBehaviour
{
    public int PlayerIndex;
    public byte LaneIndex;
}
