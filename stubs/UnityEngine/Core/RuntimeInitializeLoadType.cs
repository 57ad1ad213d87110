// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine
{
    /// <summary>When a [RuntimeInitializeOnLoadMethod] runs; the start calls them in this order.</summary>
    public enum RuntimeInitializeLoadType
    {
        AfterSceneLoad = 0,
        BeforeSceneLoad = 1,
        AfterAssembliesLoaded = 2,
        BeforeSplashScreen = 3,
        SubsystemRegistration = 4
    }
}
