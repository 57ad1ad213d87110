// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine.EventSystems
{
    /// <summary>One pointer's state for an event: where it is, what it is over and what it pressed.</summary>
    public class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left = 0,
            Right = 1,
            Middle = 2
        }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public Vector2 position { get; set; }

        public Vector2 delta { get; set; }

        public InputButton button { get; set; }

        public GameObject pointerEnter { get; set; }

        public GameObject pointerPress { get; set; }

        public RaycastResult pointerCurrentRaycast { get; set; }

        public bool eligibleForClick { get; set; }
    }
}
