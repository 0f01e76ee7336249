/*
 * Models a path through ordered waypoints and maps a fraction of its total length to a point on
 * it. Both constructors store each waypoint's position, the offset to the next point, each
 * segment's length and the sum of those lengths. GetPositionByPercentage walks these cumulative
 * lengths, and the reverse and nearest-percentage lookups are built on it.
 */
using UnityEngine;

[System.Serializable]
public class SPPath
{
    private readonly Waypoint[] _waypoints;
    private readonly float[] _segLength;

    public SPPath(Vector3[] waypoints, int id = 0, int playerIndex = 0)
    {
        int pointCount = waypoints.Length;
        _waypoints = new Waypoint[pointCount];
        // One length is stored per segment, so n points give n-1 segments; an empty input makes
        // both arrays empty.
        _segLength = new float[Mathf.Max(pointCount - 1, 0)];

        // 无效路线
        if (pointCount == 0)
            return;

        PlayerIndex = playerIndex;
        ID = id;

        // 复制所有WAYPOINTS
        for (int i = 0; i < pointCount; i++)
        {
            _waypoints[i].position = waypoints[i];
        }

        if (pointCount == 1)
        {
            length = 0.0f;
        }
        else
        {
            // 存储每段PATH的距离
            Vector3 lastPoint = _waypoints[0].position;
            for (int i = 1; i < pointCount; i++)
            {
                Vector3 pt = _waypoints[i].position;
                Vector3 offset = pt - lastPoint;
                // The offset is kept unnormalized, so its magnitude equals the segment length; the
                // last waypoint's direction stays at its default. Example: (0,0,0), (3,4,0),
                // (3,4,5) gives segment lengths 5 and 5 and a total length of 10.
                _waypoints[i - 1].direction = offset;
                _segLength[i - 1] = offset.magnitude;
                length += _segLength[i - 1];
                lastPoint = pt;
            }
        }
        isEnabled = true;
    }

    public SPPath(GameObject visualPath, int id = 0, int playerIndex = 0)
    {
        // Points are taken from the SPWayPoint components under the given object.
        SPWayPoint[] wayPoints = visualPath.GetComponentsInChildren<SPWayPoint>();
        int pointCount = wayPoints.Length;

        // 无效路线
        if (pointCount <= 0)
            return;

        PlayerIndex = playerIndex;
        ID = id;

        _waypoints = new Waypoint[wayPoints.Length];
        _segLength = new float[pointCount - 1];

        // 复制所有WAYPOINTS
        for (int i = 0; i < pointCount; i++)
        {
            // Each point goes to the slot given by its index, not by hierarchy order, so the
            // indices must cover 0 to count-1 exactly once. An out-of-range index throws, and a
            // repeated index leaves some slot at its default.
            _waypoints[wayPoints[i].index].position = wayPoints[i].gameObject.transform.position;
            _waypoints[wayPoints[i].index].direction = Vector3.zero;
        }

        if (pointCount == 1)
        {
            length = 0.0f;
        }
        else
        {
            // 存储每段PATH的距离
            Vector3 lastPoint = _waypoints[0].position;
            for (int i = 1; i < pointCount; i++)
            {
                Vector3 pt = _waypoints[i].position;
                Vector3 offset = pt - lastPoint;
                _waypoints[i - 1].direction = offset;
                _segLength[i - 1] = offset.magnitude;
                length += _segLength[i - 1];
                lastPoint = pt;
            }
        }
    }

    public int PlayerIndex { get; protected set; }
    public int ID { get; protected set; }
    public bool isEnabled { get; set; }
    public float length { get; protected set; }
    public int WayPointCount
    {
        get
        {
            return _waypoints.Length;
        }
    }
    public Vector3 GetPositionByPercentage(float percent, bool reverse)
    {
        if (reverse)
            return GetPositionByPercentageReversed(percent);
        else
            return GetPositionByPercentage(percent);

    }

    public Vector3 GetPositionByPercentage(float percent)
    {
        // _waypoints is null when the GameObject constructor found no waypoints.
        if (_waypoints == null)
            return Vector3.zero;

        // 参数检查
        if (percent <= 0.0f || length <= 0.0f)
            return _waypoints[0].position;

        if (percent >= 1.0f)
            return _waypoints[_waypoints.Length - 1].position;

        // 计算距离
        float dis = length * percent;
        float distance = 0.0f;
        for (int i = 1; i < _waypoints.Length; i++)
        {
            Vector3 pt = _waypoints[i].position;

            // 该段长度
            float seglength = _segLength[i - 1];

            // 计算累积距离
            distance += seglength;

            // 判断PT位置
            if (distance >= dis)
            {
                if (distance == dis)
                    return pt;

                // 计算该点
                Vector3 direction = _waypoints[i - 1].direction;
                // Interpolates within the segment that holds the target. Example on the path
                // above: percent 0.7 gives 7 units; the second segment ends at 10, so 2 of its 5
                // units are used, and (3,4,0) + (0,0,5)*0.4 = (3,4,2).
                Vector3 offsetPt = direction * (dis - (distance - seglength)) / seglength;
                return offsetPt + _waypoints[i - 1].position;
            }
        }
        return Vector3.zero;
    }

    /// <summary>
    /// Samples the path every percentStep and returns the fraction of the closest sample, so the
    /// result is only as precise as the step. percentStep must be positive or the loop never ends.
    /// On equal distances the earlier sample is kept.
    /// </summary>
    public float GetPercentageWithPosition(Vector3 position, float percentStep = 0.01f)
    {
        float shortestPct = 0;
        float minSqrDist = float.MaxValue;
        for (float pct = 0; pct <= 1f; pct += percentStep)
        {
            float sqrDist = (position - GetPositionByPercentage(pct)).sqrMagnitude;
            if (sqrDist < minSqrDist)
            {
                shortestPct = pct;
                minSqrDist = sqrDist;
            }
        }
        return shortestPct;
    }

    public Vector3 GetPositionByPercentageReversed(float percent)
    {
        // Percent p on the reversed path equals 1-p on the forward path.
        return GetPositionByPercentage(1f - percent);
    }

    public Waypoint GetWayPoint(int index)
    {
        return _waypoints[index];
    }
}
