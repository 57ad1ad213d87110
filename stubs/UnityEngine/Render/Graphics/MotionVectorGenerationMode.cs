// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine
{
    /// <summary>Whether a renderer writes motion vectors.</summary>
    public enum MotionVectorGenerationMode
    {
        Camera = 0,
        ForceNoMotion = 2
    }
}
