// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine.EventSystems
{
    /// <summary>Event data a handler can mark as used, which stops it travelling further.</summary>
    public abstract class AbstractEventData
    {
        protected bool m_Used;

        public virtual bool used
        {
            get { return m_Used; }
        }

        public virtual void Use()
        {
            m_Used = true;
        }

        public virtual void Reset()
        {
            m_Used = false;
        }
    }
}
