// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine
{
    /// <summary>How a 3D sound fades with distance.</summary>
    public enum AudioRolloffMode
    {
        Logarithmic,
        Linear
    }
}
