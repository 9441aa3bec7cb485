// Stand-in helper (engine core, Playables): the node a Playable handle points at: its behaviour, inputs with weights, time, duration and lead time,
// whether it plays, and what a timeline gives it (a clip's start on the timeline, a track mixer's track).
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
        internal bool m_Playing;
        internal double m_Start;
        internal Object m_Track;

        internal PlayableNode(PlayableGraph graph, int inputCount)
        {
            m_Graph = graph;
            for (int i = 0; i < inputCount; i++)
            {
                m_Inputs.Add(null);
                m_Weights.Add(0f);
            }
        }

        /// <summary>This node and every node feeding it, inputs first.</summary>
        internal IEnumerable<PlayableNode> All()
        {
            foreach (PlayableNode input in m_Inputs)
                if (input != null)
                    foreach (PlayableNode node in input.All())
                        yield return node;
            yield return this;
        }

        /// <summary>Calls a behaviour's callback; as in the engine, an exception is logged and the graph goes on.</summary>
        internal void Call(System.Action<PlayableBehaviour, Playable> callback)
        {
            if (m_Behaviour == null) return;
            try
            {
                callback(m_Behaviour, new Playable(this));
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>Starts or pauses the node: OnBehaviourPlay or OnBehaviourPause when that changes.</summary>
        internal void SetPlaying(bool playing)
        {
            if (m_Playing == playing) return;
            m_Playing = playing;
            if (playing) Call((b, p) => b.OnBehaviourPlay(p, default));
            else Call((b, p) => b.OnBehaviourPause(p, default));
        }
    }
}
