// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine
{
    public enum Space
    {
        World = 0,
        Self = 1
    }
}
