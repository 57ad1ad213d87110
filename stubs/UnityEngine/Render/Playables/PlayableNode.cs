// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine.Playables
{
    /// <summary>The state behind a Playable handle: its graph, clip, local time and inputs with weights.</summary>
    internal sealed class PlayableNode
    {
        public PlayableNode(PlayableGraph.GraphData graph, AnimationClip clip, int inputCount)
        {
            Graph = graph;
            Clip = clip;
            Inputs = new PlayableNode[inputCount];
            Weights = new float[inputCount];
        }

        public readonly PlayableGraph.GraphData Graph;
        public readonly AnimationClip Clip;
        public readonly PlayableNode[] Inputs;
        public readonly float[] Weights;
        public double Time;
        public bool ApplyFootIK = true;
        public bool ApplyPlayableIK;
        public bool Destroyed;

        public bool IsValid
        {
            get { return !Destroyed && Graph.IsValid; }
        }
    }
}
