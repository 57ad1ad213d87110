// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
using UnityEngine.Playables;

namespace UnityEngine.Animations
{
    /// <summary>A playable that blends its inputs by weight.</summary>
    public struct AnimationMixerPlayable
    {
        private readonly Playable m_Handle;

        private AnimationMixerPlayable(Playable handle)
        {
            m_Handle = handle;
        }

        public static AnimationMixerPlayable Create(PlayableGraph graph, int inputCount)
        {
            return new AnimationMixerPlayable(graph.Add(null, inputCount));
        }

        public static implicit operator Playable(AnimationMixerPlayable playable)
        {
            return playable.m_Handle;
        }

        public void SetInputWeight(int inputIndex, float weight)
        {
            if (!m_Handle.IsValid())
            {
                throw new System.InvalidOperationException("The playable is invalid.");
            }
            m_Handle.m_Node.Weights[inputIndex] = weight;
        }
    }
}
