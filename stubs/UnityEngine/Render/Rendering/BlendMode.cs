// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine.Rendering
{
    /// <summary>Blend factors (their numbers are what shaders read).</summary>
    public enum BlendMode
    {
        One = 1,
        SrcAlpha = 5
    }
}
