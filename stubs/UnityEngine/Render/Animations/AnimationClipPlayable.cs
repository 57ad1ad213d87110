// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
using UnityEngine.Playables;

namespace UnityEngine.Animations
{
    /// <summary>A playable that plays one clip at its local time.</summary>
    public struct AnimationClipPlayable
    {
        private readonly Playable m_Handle;

        private AnimationClipPlayable(Playable handle)
        {
            m_Handle = handle;
        }

        public static AnimationClipPlayable Create(PlayableGraph graph, AnimationClip clip)
        {
            return new AnimationClipPlayable(graph.Add(clip, 0));
        }

        public static implicit operator Playable(AnimationClipPlayable playable)
        {
            return playable.m_Handle;
        }

        public bool IsValid()
        {
            return m_Handle.IsValid();
        }

        public void SetTime(double value)
        {
            Node.Time = value;
        }

        public void SetApplyFootIK(bool value)
        {
            Node.ApplyFootIK = value;
        }

        public void SetApplyPlayableIK(bool value)
        {
            Node.ApplyPlayableIK = value;
        }

        private PlayableNode Node
        {
            get
            {
                if (!IsValid())
                {
                    throw new System.InvalidOperationException("The playable is invalid.");
                }
                return m_Handle.m_Node;
            }
        }
    }
}
