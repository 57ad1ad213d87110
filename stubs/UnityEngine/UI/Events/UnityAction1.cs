// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine.Events
{
    public delegate void UnityAction<T0>(T0 arg0);
}
