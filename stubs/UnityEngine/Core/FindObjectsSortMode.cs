// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine
{
    public enum FindObjectsSortMode
    {
        None = 0,
        InstanceID = 1
    }
}
