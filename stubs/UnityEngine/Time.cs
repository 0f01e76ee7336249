// Stand-in for the Unity engine (UnityEngine), not the real engine: Time, advanced by Engine.Step.
using System.Diagnostics;

namespace UnityEngine
{
    public sealed class Time
    {
        static readonly Stopwatch s_Clock = Stopwatch.StartNew();
        static float s_TimeScale = 1f;

        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static int frameCount { get; private set; }
        public static float fixedDeltaTime { get; set; }
        public static float realtimeSinceStartup { get { return (float)s_Clock.Elapsed.TotalSeconds; } }

        public static float timeScale
        {
            get { return s_TimeScale; }
            set { s_TimeScale = value < 0f ? 0f : value; }
        }

        static Time() { fixedDeltaTime = 0.02f; }

        internal static void Advance(float dt)
        {
            if (dt < 0f) dt = 0f;
            frameCount++;
            unscaledDeltaTime = dt;
            // Here deltaTime is dt times timeScale with no cap, whereas Unity also limits it by
            // Time.maximumDeltaTime.
            deltaTime = dt * s_TimeScale;
            time += deltaTime;
        }
    }
}
