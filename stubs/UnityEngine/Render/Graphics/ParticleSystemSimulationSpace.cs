// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine
{
    /// <summary>Whether particles move with the system or stay in the world.</summary>
    public enum ParticleSystemSimulationSpace
    {
        Local = 0,
        World = 1
    }
}
