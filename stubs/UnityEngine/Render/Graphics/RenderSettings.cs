// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
using UnityEngine.Rendering;

namespace UnityEngine
{
    /// <summary>Scene-wide lighting settings, kept as set.</summary>
    public static class RenderSettings
    {
        public static AmbientMode ambientMode { get; set; }

        public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);

        public static Light sun { get; set; }
    }
}
