// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine
{
    /// <summary>An animator's state machine asset; none is built here.</summary>
    public class RuntimeAnimatorController : Object
    {
    }
}
