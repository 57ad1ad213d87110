// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine.EventSystems
{
    /// <summary>One object a UI raycast hit, with what orders it against the others.</summary>
    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }

        public BaseRaycaster module;
        public int depth;
        public int sortingOrder;
    }
}
