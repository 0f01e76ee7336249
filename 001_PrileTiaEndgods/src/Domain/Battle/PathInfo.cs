/*
 * Lane path of waypoints that converts between a 0–1 fraction of travelled length and a world
 * position. Init precomputes each segment's vector and length and the total Length.
 * GetPositionByPercentage walks those segments to interpolate, and the two GetPercentage methods
 * invert it by sampling fractions and keeping the closest.
 */
namespace PrileTia.Endgods.Domain.Battle
{
    public class PathInfo
    {
        public int PlayerIndex;
        public int LaneIndex;
        public Vector3D[] Waypoints;

        public float Length { get; private set; }

        [Newtonsoft.Json.JsonIgnore]
        public Vector3D[] Directions;
        private float[] _segmentLength;

        public void Init()
        {
            // With no waypoints, Init leaves Directions and the segment lengths unset and Length
            // at 0.
            if (Waypoints.Length == 0)
                return;

            Directions = new Vector3D[Waypoints.Length];
            _segmentLength = new float[Waypoints.Length - 1];

            if (Waypoints.Length > 1)
            {
                var last = new Vector3D(Waypoints[0]);
                for (int i = 1; i < Waypoints.Length; i++)
                {
                    var curr = Waypoints[i];
                    var dirAndDistance = curr - last;
                    Directions[i - 1] = dirAndDistance;
                    _segmentLength[i - 1] = dirAndDistance.Length;
                    Length += _segmentLength[i - 1];
                    last = curr;
                }
            }
        }

        public Vector3D GetPositionByPercentage(float percent)
        {
            if (Waypoints == null)
                return Vector3D.Zero;

            // A zero Length, as with a single waypoint, yields the first waypoint for any
            // fraction.
            if (percent <= 0f || Length <= 0)
                return Waypoints[0];

            if (percent >= 1f)
                return Waypoints[Waypoints.Length - 1];

            float aimedDistance = Length * percent;

            float distance = 0f;

            for (int i = 1; i < Waypoints.Length; i++)
            {
                Vector3D waypoint = Waypoints[i];

                float newDistance = _segmentLength[i - 1];
                distance += newDistance;

                // Waypoints (0,0,0), (10,0,0), (10,0,10) give Length 20; percent 0.75 aims at 15,
                // the first segment ends at 10 and the second at 20, so the result is (10,0,0) +
                // (0,0,10) × 5 / 10 = (10,0,5).
                if (distance >= aimedDistance)
                {
                    if (distance == aimedDistance)
                        return waypoint;

                    Vector3D direction = Directions[i - 1];
                    Vector3D offsetFromStart = direction * (aimedDistance - (distance - newDistance)) / newDistance;

                    return offsetFromStart + Waypoints[i - 1];
                }
            }

            return Vector3D.Zero;
        }

        public float GetPercentageWithPosition(Domain.Vector3D position, float percentStep = 0.01f)
        {
            float percent = 0;
            float dist = float.MaxValue;
            // Takes about 1/percentStep + 1 samples, each walking the segments; the strict
            // less-than keeps the lowest fraction on ties.
            for (float t = 0; t <= 1; t += percentStep)
            {
                var newDist = (position - GetPositionByPercentage(t)).LengthSquare;
                if (newDist < dist)
                {
                    percent = t;
                    dist = newDist;
                }
            }

            return percent;
        }

        public float GetPercentageWithPositionReversed(Domain.Vector3D position, float percentStep = 0.01f)
        {
            float percent = 0;
            float dist = float.MaxValue;
            // Same search run from 1 down to 0, so on ties the highest fraction wins.
            for (float t = 1; t >= 0; t -= percentStep)
            {
                var newDist = (position - GetPositionByPercentage(t)).LengthSquare;
                if (newDist < dist)
                {
                    percent = t;
                    dist = newDist;
                }
            }

            return percent;
        }
    }
}
