// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine
{
    /// <summary>How a line's texture runs along it.</summary>
    public enum LineTextureMode
    {
        Stretch = 0,
        Tile = 1
    }
}
