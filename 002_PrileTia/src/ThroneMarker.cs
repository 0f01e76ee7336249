using UnityEngine;

/// <summary>
/// Marks where a player's throne stands on the battle map; heroes that sit on the throne and
/// effects that fly to it take its transform.
/// </summary>
public class ThroneMarker : MonoBehaviour
{
    public int PlayerIndex;

    /// <summary>
    /// Transform of the first marker of the given player, or null when the map has none.
    /// </summary>
    public static Transform GetTransform(int playerIndex)
    {
        ThroneMarker[] markers = FindObjectsOfType<ThroneMarker>();
        for (int i = 0; i < markers.Length; i++)
        {
            if (markers[i].PlayerIndex == playerIndex)
                return markers[i].transform;
        }
        return null;
    }
}
