/*
 * Marks a path point; SPPath uses index as its slot in the path.
 */
using UnityEngine;

public class SPWayPoint : MonoBehaviour
{
    public int index;
}
