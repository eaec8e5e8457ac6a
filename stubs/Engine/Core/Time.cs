// Stand-in for the engine's UnityEngine.Time: the clock of the frame loop (EngineLoop advances it).
using System.Diagnostics;

namespace UnityEngine
{
    public class Time
    {
        static readonly Stopwatch clock = Stopwatch.StartNew();
        internal static double clockOffset;
        static float scale = 1f;

        /// <summary>
        /// Stopwatch seconds plus clockOffset, which can shift realtimeSinceStartup; the engine's
        /// value counts only real time.
        /// </summary>
        internal static double RealNow
        {
            get { return clock.Elapsed.TotalSeconds + clockOffset; }
        }

        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static int frameCount { get; internal set; }

        public static float realtimeSinceStartup
        {
            get { return (float)RealNow; }
        }

        public static float timeScale
        {
            get { return scale; }
            set { scale = value < 0f ? 0f : value; }
        }
    }
}
