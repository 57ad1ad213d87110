// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine
{
    /// <summary>Pixel layout of a RenderTexture.</summary>
    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        Default = 7
    }
}
