// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine.Rendering
{
    /// <summary>How a renderer is lit by light probes.</summary>
    public enum LightProbeUsage
    {
        Off = 0,
        BlendProbes = 1
    }
}
