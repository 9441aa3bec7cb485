// Stand-in for ScriptPlayable<T> (engine core): a playable that runs a PlayableBehaviour; Create makes the behaviour (a copy of the template when one is given) and calls its OnPlayableCreate.
using System.Reflection;

namespace UnityEngine.Playables
{
    public struct ScriptPlayable<T> where T : PlayableBehaviour, new()
    {
        internal PlayableNode m_Node;

        private ScriptPlayable(PlayableNode node) => m_Node = node;

        public static ScriptPlayable<T> Create(PlayableGraph graph, int inputCount = 0) => Create(graph, null, inputCount);

        public static ScriptPlayable<T> Create(PlayableGraph graph, T template, int inputCount = 0)
        {
            var node = new PlayableNode(graph, inputCount);
            node.m_Behaviour = template == null
                ? new T()
                : (T)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(template, null);
            var playable = new ScriptPlayable<T>(node);
            node.m_Behaviour.OnPlayableCreate(playable);
            return playable;
        }

        public T GetBehaviour() => m_Node?.m_Behaviour as T;

        /// <summary>
        /// A default handle with no node gives 0 here in this stub, where Unity throws because the
        /// playable is invalid.
        /// </summary>
        public double GetDuration() => m_Node?.m_Duration ?? 0d;

        public double GetTime() => m_Node?.m_Time ?? 0d;

        public void SetTime(double value) => m_Node.m_Time = value;

        public static implicit operator Playable(ScriptPlayable<T> playable) => new Playable(playable.m_Node);

        public static explicit operator ScriptPlayable<T>(Playable playable) => new ScriptPlayable<T>(playable.m_Node);
    }
}
