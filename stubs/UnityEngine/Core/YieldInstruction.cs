// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine
{
    /// <summary>Base of the things a coroutine can yield to wait on.</summary>
    public class YieldInstruction
    {
    }
}
