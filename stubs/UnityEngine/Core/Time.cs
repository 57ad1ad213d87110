// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
using System.Diagnostics;

namespace UnityEngine
{
    /// <summary>Simulated frame clock: every frame lasts 1/60 s; realtimeSinceStartup is the wall clock.</summary>
    public static class Time
    {
        internal const float FrameSeconds = 1f / 60f;

        private static readonly Stopwatch s_Clock = Stopwatch.StartNew();
        internal static double s_Time;
        internal static double s_UnscaledTime;
        private static float s_DeltaTime;
        private static float s_UnscaledDeltaTime;
        private static double s_FixedTime;
        private static bool s_InFixedStep;

        public static float deltaTime
        {
            get { return s_InFixedStep ? fixedDeltaTime : s_DeltaTime; }
        }

        public static float unscaledDeltaTime
        {
            get { return s_UnscaledDeltaTime; }
        }

        public static float time
        {
            get { return (float)s_Time; }
        }

        public static float unscaledTime
        {
            get { return (float)s_UnscaledTime; }
        }

        public static int frameCount { get; private set; }

        public static float fixedDeltaTime { get; set; } = 0.02f;

        public static float realtimeSinceStartup
        {
            get { return (float)s_Clock.Elapsed.TotalSeconds; }
        }

        public static double realtimeSinceStartupAsDouble
        {
            get { return s_Clock.Elapsed.TotalSeconds; }
        }

        /// <summary>Begins the next fixed step if one is due within the game time reached (50 steps a second by default).</summary>
        internal static bool BeginFixedStep()
        {
            s_InFixedStep = false;
            if (fixedDeltaTime <= 0f || s_FixedTime + fixedDeltaTime > s_Time + 1e-6)
            {
                return false;
            }
            s_FixedTime += fixedDeltaTime;
            s_InFixedStep = true;
            return true;
        }

        /// <summary>Starts a new frame: advances the clocks by one simulated frame.</summary>
        internal static void Advance()
        {
            frameCount++;
            s_UnscaledDeltaTime = FrameSeconds;
            s_DeltaTime = FrameSeconds;
            s_UnscaledTime += s_UnscaledDeltaTime;
            s_Time += s_DeltaTime;
        }
    }
}
