// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine
{
    /// <summary>How a body is checked for collisions.</summary>
    public enum CollisionDetectionMode
    {
        Discrete = 0,
        ContinuousDynamic = 2
    }
}
