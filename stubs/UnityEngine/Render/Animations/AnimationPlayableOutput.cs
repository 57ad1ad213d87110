// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
using UnityEngine.Playables;

namespace UnityEngine.Animations
{
    /// <summary>Where a graph's animation goes: a named output bound to an animator and fed by a source playable.</summary>
    public struct AnimationPlayableOutput
    {
        private readonly PlayableOutputData m_Data;

        private AnimationPlayableOutput(PlayableOutputData data)
        {
            m_Data = data;
        }

        public static AnimationPlayableOutput Create(PlayableGraph graph, string name, Animator target)
        {
            var data = new PlayableOutputData(name, target);
            graph.Data.Outputs.Add(data);
            return new AnimationPlayableOutput(data);
        }

        public void SetSourcePlayable(Playable value)
        {
            m_Data.Source = value.m_Node;
        }
    }
}
