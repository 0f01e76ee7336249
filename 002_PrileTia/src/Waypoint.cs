using UnityEngine;

/// <summary>
/// One point of an SPPath. A struct, so a new array of them is ready to fill; direction is the
/// vector to the next point.
/// </summary>
public struct Waypoint
{
    public Vector3 position;
    public Vector3 direction;
}
