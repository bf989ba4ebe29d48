// Stand-in for the Unity engine: Time, the frame clock (advanced by Engine.Frame).
namespace UnityEngine
{
    public static class Time
    {
        internal static float deltaTimeValue;
        internal static float unscaledDeltaTimeValue;
        internal static int frameCountValue;
        private static float s_TimeScale = 1f;
        private static float s_FixedDeltaTime = 0.02f;

        /// <summary>Seconds of game time of this frame (real seconds times timeScale).</summary>
        public static float deltaTime { get { return deltaTimeValue; } }

        public static float unscaledDeltaTime { get { return unscaledDeltaTimeValue; } }

        public static float time { get { return (float)Engine.TimeExact; } }

        public static float unscaledTime { get { return (float)Engine.UnscaledTimeExact; } }

        public static float timeSinceLevelLoad { get { return (float)Engine.LevelTimeExact; } }

        /// <summary>Real seconds run by the frames so far (the frames' clock, so that runs repeat).</summary>
        public static float realtimeSinceStartup { get { return (float)Engine.UnscaledTimeExact; } }

        public static int frameCount { get { return frameCountValue; } }

        public static float timeScale
        {
            get { return s_TimeScale; }
            set { s_TimeScale = value < 0f ? 0f : value; }
        }

        public static float fixedDeltaTime
        {
            get { return s_FixedDeltaTime; }
            set { s_FixedDeltaTime = value; }
        }

        internal static void ResetValues()
        {
            deltaTimeValue = 0f;
            unscaledDeltaTimeValue = 0f;
            frameCountValue = 0;
            s_TimeScale = 1f;
            s_FixedDeltaTime = 0.02f;
        }
    }
}
