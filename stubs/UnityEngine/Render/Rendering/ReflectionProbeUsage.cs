// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine.Rendering
{
    /// <summary>How a renderer uses reflection probes.</summary>
    public enum ReflectionProbeUsage
    {
        Off = 0,
        BlendProbes = 1
    }
}
