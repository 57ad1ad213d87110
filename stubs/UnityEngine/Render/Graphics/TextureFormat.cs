// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine
{
    /// <summary>Pixel layout of a Texture2D.</summary>
    public enum TextureFormat
    {
        RGB24 = 3,
        RGBA32 = 4
    }
}
