// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine
{
    /// <summary>Kind of light.</summary>
    public enum LightType
    {
        Directional = 1,
        Point = 2
    }
}
