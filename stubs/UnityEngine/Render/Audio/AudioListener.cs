// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine
{
    /// <summary>Where sound is heard from; nothing is mixed here.</summary>
    public sealed class AudioListener : Behaviour
    {
    }
}
