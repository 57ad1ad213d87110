// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine
{
    /// <summary>The per-frame messages, in the order a frame sends them.</summary>
    internal enum FramePhase
    {
        FixedUpdate = 0,
        Update = 1,
        LateUpdate = 2
    }
}
