// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine
{
    /// <summary>What OnCollisionEnter receives: the other collider and the contact points.</summary>
    public sealed class Collision
    {
        private readonly ContactPoint[] m_Contacts;

        internal Collision(Collider collider, ContactPoint[] contacts)
        {
            this.collider = collider;
            m_Contacts = contacts ?? new ContactPoint[0];
        }

        public Collider collider { get; private set; }

        public int contactCount
        {
            get { return m_Contacts.Length; }
        }

        public ContactPoint GetContact(int index)
        {
            return m_Contacts[index];
        }
    }
}
