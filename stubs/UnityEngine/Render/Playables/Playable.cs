// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine.Playables
{
    /// <summary>A handle to a node of a playable graph; the default handle is invalid.</summary>
    public struct Playable
    {
        internal readonly PlayableNode m_Node;

        internal Playable(PlayableNode node)
        {
            m_Node = node;
        }

        public bool IsValid()
        {
            return m_Node != null && m_Node.IsValid;
        }
    }
}
