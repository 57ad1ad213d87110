// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine
{
    /// <summary>Suspends a coroutine until the end of the current frame.</summary>
    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }
}
