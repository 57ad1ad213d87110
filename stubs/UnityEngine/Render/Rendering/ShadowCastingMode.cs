// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine.Rendering
{
    /// <summary>Whether a renderer casts shadows.</summary>
    public enum ShadowCastingMode
    {
        Off = 0,
        On = 1
    }
}
