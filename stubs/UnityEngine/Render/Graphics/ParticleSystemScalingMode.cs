// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine
{
    /// <summary>Which scale applies to a particle system.</summary>
    public enum ParticleSystemScalingMode
    {
        Local = 1,
        Shape = 2
    }
}
