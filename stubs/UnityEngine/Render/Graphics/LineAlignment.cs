// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine
{
    /// <summary>Which way a line's width faces.</summary>
    public enum LineAlignment
    {
        View = 0
    }
}
