// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
using UnityEngine.EventSystems;

namespace UnityEngine.InputSystem.UI
{
    /// <summary>The UI input module for the Input System's devices, with the held-direction repeat timing.</summary>
    public class InputSystemUIInputModule : BaseInputModule
    {
        public float moveRepeatDelay { get; set; } = 0.5f;

        public float moveRepeatRate { get; set; } = 0.1f;

        internal override float RepeatDelay
        {
            get { return moveRepeatDelay; }
        }

        internal override float RepeatRate
        {
            get { return moveRepeatRate; }
        }
    }
}
