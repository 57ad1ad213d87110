// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine
{
    /// <summary>The headless display: a fixed 1920x1080 screen.</summary>
    public static class Screen
    {
        public static int width
        {
            get { return 1920; }
        }

        public static int height
        {
            get { return 1080; }
        }

        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }
}
