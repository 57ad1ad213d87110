// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine
{
    /// <summary>How particles are drawn.</summary>
    public enum ParticleSystemRenderMode
    {
        Billboard = 0
    }
}
