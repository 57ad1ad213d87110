// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Turns device input into UI events for the EventSystem on the same object; the event system calls
    /// Process once a frame.
    /// </summary>
    [RequireComponent(typeof(EventSystem))]
    public abstract class BaseInputModule : UIBehaviour
    {
        private UiInputProcessing m_Processing;

        protected EventSystem eventSystem
        {
            get { return GetComponent<EventSystem>(); }
        }

        /// <summary>Seconds a held direction waits before it repeats.</summary>
        internal virtual float RepeatDelay
        {
            get { return 0.5f; }
        }

        /// <summary>Seconds between repeats of a held direction.</summary>
        internal virtual float RepeatRate
        {
            get { return 0.1f; }
        }

        /// <summary>Pointer, navigation, submit and cancel from the Input System's devices.</summary>
        public virtual void Process()
        {
            if (m_Processing == null)
            {
                m_Processing = new UiInputProcessing();
            }
            m_Processing.Run(eventSystem, RepeatDelay, RepeatRate);
        }
    }
}
