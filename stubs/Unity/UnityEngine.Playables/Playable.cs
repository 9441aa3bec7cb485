// Stand-in for Playable (engine core): a handle to a node of a playable graph; keeps the node's inputs, weights and times as set (a playing director runs the graph).
namespace UnityEngine.Playables
{
    public struct Playable
    {
        internal PlayableNode m_Node;

        internal Playable(PlayableNode node) => m_Node = node;

        public static Playable Create(PlayableGraph graph, int inputCount = 0) => new Playable(new PlayableNode(graph, inputCount));

        public PlayableGraph GetGraph() => m_Node?.m_Graph ?? default;

        public int GetInputCount() => m_Node?.m_Inputs.Count ?? 0;

        public Playable GetInput(int inputPort) => new Playable(m_Node.m_Inputs[inputPort]);

        public float GetInputWeight(int inputIndex) => m_Node.m_Weights[inputIndex];

        public void SetInputWeight(int inputIndex, float weight) => m_Node.m_Weights[inputIndex] = weight;

        public double GetTime() => m_Node?.m_Time ?? 0d;

        public double GetDuration() => m_Node?.m_Duration ?? 0d;

        public float GetLeadTime() => m_Node?.m_LeadTime ?? 0f;

        public void SetLeadTime(float value) => m_Node.m_LeadTime = value;
    }
}
