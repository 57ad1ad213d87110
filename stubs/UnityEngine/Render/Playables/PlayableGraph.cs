// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
using System;
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    /// <summary>
    /// A graph of playables, kept as data: nodes, connections, weights and local times. Evaluate
    /// advances the times; no pose is applied (the animation side is inert).
    /// </summary>
    public struct PlayableGraph
    {
        private readonly GraphData m_Data;

        private PlayableGraph(GraphData data)
        {
            m_Data = data;
        }

        public static PlayableGraph Create(string name)
        {
            return new PlayableGraph(new GraphData(name));
        }

        public bool IsValid()
        {
            return m_Data != null && m_Data.IsValid;
        }

        public void SetTimeUpdateMode(DirectorUpdateMode value)
        {
            Data.UpdateMode = value;
        }

        /// <summary>
        /// Unlike Unity, where Play starts the graph advancing every frame on the clock chosen by
        /// SetTimeUpdateMode, this stub's Play and SetTimeUpdateMode only record their values, and
        /// this struct changes node times only in Evaluate.
        /// </summary>
        public void Play()
        {
            Data.Playing = true;
        }

        /// <summary>Moves every live node's local time on by deltaTime.</summary>
        public void Evaluate(float deltaTime)
        {
            foreach (PlayableNode node in Data.Nodes)
            {
                if (!node.Destroyed)
                {
                    node.Time += deltaTime;
                }
            }
        }

        /// <summary>Feeds source into destination's input port.</summary>
        public bool Connect(Playable source, int sourceOutputPort, Playable destination, int destinationInputPort)
        {
            if (!source.IsValid() || !destination.IsValid() || destinationInputPort < 0
                || destinationInputPort >= destination.m_Node.Inputs.Length)
            {
                return false;
            }
            destination.m_Node.Inputs[destinationInputPort] = source.m_Node;
            return true;
        }

        public void Disconnect(Playable input, int inputPort)
        {
            if (input.IsValid() && inputPort >= 0 && inputPort < input.m_Node.Inputs.Length)
            {
                input.m_Node.Inputs[inputPort] = null;
            }
        }

        public void DestroyPlayable(Playable playable)
        {
            if (!playable.IsValid())
            {
                return;
            }
            playable.m_Node.Destroyed = true;
            Data.Nodes.Remove(playable.m_Node);
            foreach (PlayableNode node in Data.Nodes)
            {
                for (int i = 0; i < node.Inputs.Length; i++)
                {
                    if (node.Inputs[i] == playable.m_Node)
                    {
                        node.Inputs[i] = null;
                    }
                }
            }
        }

        public void Destroy()
        {
            GraphData data = Data;
            foreach (PlayableNode node in data.Nodes)
            {
                node.Destroyed = true;
            }
            data.Nodes.Clear();
            data.Outputs.Clear();
            data.Destroyed = true;
        }

        internal GraphData Data
        {
            get
            {
                if (!IsValid())
                {
                    throw new InvalidOperationException("The PlayableGraph is invalid (never created or destroyed).");
                }
                return m_Data;
            }
        }

        internal Playable Add(AnimationClip clip, int inputCount)
        {
            var node = new PlayableNode(Data, clip, inputCount);
            Data.Nodes.Add(node);
            return new Playable(node);
        }

        /// <summary>The graph's shared state behind the struct handles.</summary>
        internal sealed class GraphData
        {
            public GraphData(string name)
            {
                Name = name;
            }

            public readonly string Name;
            public readonly List<PlayableNode> Nodes = new List<PlayableNode>();
            public readonly List<PlayableOutputData> Outputs = new List<PlayableOutputData>();
            public DirectorUpdateMode UpdateMode = DirectorUpdateMode.GameTime;
            public bool Playing;
            public bool Destroyed;

            public bool IsValid
            {
                get { return !Destroyed; }
            }
        }
    }
}
