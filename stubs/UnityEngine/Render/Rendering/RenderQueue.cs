// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine.Rendering
{
    /// <summary>Standard render queue numbers.</summary>
    public enum RenderQueue
    {
        Geometry = 2000,
        Transparent = 3000
    }
}
