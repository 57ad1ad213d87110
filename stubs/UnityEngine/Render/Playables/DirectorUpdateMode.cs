// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine.Playables
{
    /// <summary>What clock advances a playable graph.</summary>
    public enum DirectorUpdateMode
    {
        GameTime = 1,
        Manual = 3
    }
}
