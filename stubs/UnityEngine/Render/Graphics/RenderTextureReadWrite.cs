// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine
{
    /// <summary>Colour space of a RenderTexture.</summary>
    public enum RenderTextureReadWrite
    {
        Default,
        sRGB
    }
}
