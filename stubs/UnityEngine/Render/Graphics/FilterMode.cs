// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine
{
    /// <summary>How a texture is sampled between pixels.</summary>
    public enum FilterMode
    {
        Point,
        Bilinear,
        Trilinear
    }
}
