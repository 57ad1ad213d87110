// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine.Rendering
{
    /// <summary>Width of a mesh's indices.</summary>
    public enum IndexFormat
    {
        UInt16,
        UInt32
    }
}
