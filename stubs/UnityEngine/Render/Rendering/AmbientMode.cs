// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine.Rendering
{
    /// <summary>Where the scene's ambient light comes from.</summary>
    public enum AmbientMode
    {
        Skybox = 0,
        Flat = 3
    }
}
