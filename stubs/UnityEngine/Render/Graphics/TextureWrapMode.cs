// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine
{
    /// <summary>How a texture repeats outside 0..1.</summary>
    public enum TextureWrapMode
    {
        Repeat,
        Clamp
    }
}
