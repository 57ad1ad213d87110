// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine
{
    /// <summary>Where InstantiateAsync puts its copy.</summary>
    public struct InstantiateParameters
    {
        public Transform parent { get; set; }

        public bool worldSpace { get; set; }

        public bool originalImmutable { get; set; }
    }
}
