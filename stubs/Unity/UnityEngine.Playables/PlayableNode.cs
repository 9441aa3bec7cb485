// Stand-in helper (engine core, Playables): the node a Playable handle points at: its behaviour, inputs with weights, time, duration and lead time.
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    internal sealed class PlayableNode
    {
        internal PlayableGraph m_Graph;
        internal PlayableBehaviour m_Behaviour;
        internal readonly List<PlayableNode> m_Inputs = new List<PlayableNode>();
        internal readonly List<float> m_Weights = new List<float>();
        internal double m_Time;
        internal double m_Duration = double.MaxValue;
        internal float m_LeadTime;

        internal PlayableNode(PlayableGraph graph, int inputCount)
        {
            m_Graph = graph;
            for (int i = 0; i < inputCount; i++)
            {
                m_Inputs.Add(null);
                m_Weights.Add(0f);
            }
        }
    }
}
