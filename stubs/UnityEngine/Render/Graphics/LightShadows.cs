// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine
{
    /// <summary>Shadows a light casts.</summary>
    public enum LightShadows
    {
        None = 0,
        Soft = 2
    }
}
