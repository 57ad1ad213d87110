// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine
{
    /// <summary>Quality settings, kept as set.</summary>
    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;

        public static int antiAliasing { get; set; }
    }
}
