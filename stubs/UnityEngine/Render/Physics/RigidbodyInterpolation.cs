// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine
{
    /// <summary>How a body's drawn pose is smoothed.</summary>
    public enum RigidbodyInterpolation
    {
        None = 0,
        Interpolate = 1
    }
}
