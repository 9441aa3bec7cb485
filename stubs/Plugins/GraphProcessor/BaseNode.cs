// Stand-in for GraphProcessor.BaseNode (GraphProcessor plug-in): a node whose [Input]/[Output] fields become ports
// ([CustomPortBehavior] methods may list several ports for one field), with messages, a GUID and the compute order
// its graph gives it; OnProcess pulls the inputs, runs Process and pushes the outputs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace GraphProcessor
{
    [Serializable]
    public abstract class BaseNode
    {
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        public virtual string name => GetType().Name;

        public string GUID;

        public Vector2 position;

        /// <summary>
        /// Set by the graph: 0 for nodes without inputs, one more than the deepest input node otherwise, -1 in or after a loop.
        /// </summary>
        public int computeOrder;

        [NonSerialized] public BaseGraph graph;

        [NonSerialized] public readonly NodePortContainer inputPorts = new NodePortContainer();
        [NonSerialized] public readonly NodePortContainer outputPorts = new NodePortContainer();

        [NonSerialized] public readonly List<string> messages = new List<string>();
        [NonSerialized] public readonly List<NodeMessageType> messageTypes = new List<NodeMessageType>();

        /// <summary>Raised by the graph after an edge to or from one of this node's ports is connected or disconnected.</summary>
        public event Action<SerializableEdge> onAfterEdgeConnected;
        public event Action<SerializableEdge> onAfterEdgeDisconnected;

        internal void OnEdgeConnected(SerializableEdge edge) => onAfterEdgeConnected?.Invoke(edge);

        internal void OnEdgeDisconnected(SerializableEdge edge) => onAfterEdgeDisconnected?.Invoke(edge);

        public static T CreateFromType<T>(Vector2 position) where T : BaseNode => (T)CreateFromType(typeof(T), position);

        public static BaseNode CreateFromType(Type nodeType, Vector2 position)
        {
            var node = (BaseNode)Activator.CreateInstance(nodeType, true);
            node.position = position;
            node.GUID = Guid.NewGuid().ToString();
            return node;
        }

        protected virtual void Process()
        {
        }

        public void OnProcess()
        {
            foreach (var port in inputPorts)
                port.PullData();
            Process();
            foreach (var port in outputPorts)
                port.PushData();
        }

        public void AddMessage(string message, NodeMessageType messageType)
        {
            if (messages.Contains(message))
                return;
            messages.Add(message);
            messageTypes.Add(messageType);
        }

        public void ClearMessages()
        {
            messages.Clear();
            messageTypes.Clear();
        }

        /// <summary>A null identifier and an empty one (as a saved edge reads it back) are the same.</summary>
        public NodePort GetPort(string fieldName, string identifier)
        {
            return inputPorts.Concat(outputPorts).FirstOrDefault(p => p.fieldName == fieldName && (p.portData.identifier ?? "") == (identifier ?? ""));
        }

        internal void Initialize(BaseGraph owner)
        {
            graph = owner;
            if (string.IsNullOrEmpty(GUID))
                GUID = Guid.NewGuid().ToString();
            UpdateAllPorts();
        }

        /// <summary>
        /// Lists the ports again from the fields and port behaviours. A port whose field and identifier stay keeps its
        /// edges; edges of a port that is gone are removed from the graph.
        /// </summary>
        public void UpdateAllPorts()
        {
            var types = new List<Type>();
            for (var t = GetType(); t != null && t != typeof(BaseNode); t = t.BaseType)
                types.Insert(0, t);

            var methods = types.SelectMany(t => t.GetMethods(Members)).ToList();
            var newInputs = new List<NodePort>();
            var newOutputs = new List<NodePort>();

            foreach (var field in types.SelectMany(t => t.GetFields(Members)))
            {
                var input = field.GetCustomAttribute<InputAttribute>();
                var output = field.GetCustomAttribute<OutputAttribute>();
                if (input == null && output == null)
                    continue;
                bool isInput = input != null;
                var container = isInput ? inputPorts : outputPorts;

                var behaviour = methods.FirstOrDefault(m => m.GetCustomAttribute<CustomPortBehaviorAttribute>()?.fieldName == field.Name);
                var io = methods.FirstOrDefault(m => isInput
                    ? m.GetCustomAttributes<CustomPortInputAttribute>().Any(a => a.fieldName == field.Name)
                    : m.GetCustomAttributes<CustomPortOutputAttribute>().Any(a => a.fieldName == field.Name));

                IEnumerable<PortData> portDatas;
                if (behaviour != null)
                {
                    var edges = container.Where(p => p.fieldName == field.Name).SelectMany(p => p.GetEdges()).ToList();
                    portDatas = ((IEnumerable<PortData>)behaviour.Invoke(this, new object[] { edges })).ToList();
                }
                else
                {
                    portDatas = new[]
                    {
                        new PortData
                        {
                            displayName = (isInput ? input.name : output.name) ?? field.Name,
                            displayType = field.FieldType,
                            acceptMultipleEdges = isInput ? input.allowMultiple : output.allowMultiple,
                        }
                    };
                }

                foreach (var portData in portDatas)
                {
                    var port = container.FirstOrDefault(p => p.fieldName == field.Name && p.portData.identifier == portData.identifier);
                    if (port != null)
                        port.portData = portData;
                    else
                        port = new NodePort(this, field, portData, io);
                    (isInput ? newInputs : newOutputs).Add(port);
                }
            }

            foreach (var gone in inputPorts.Except(newInputs).Concat(outputPorts.Except(newOutputs)).ToList())
                foreach (var edge in gone.GetEdges().ToList())
                    graph?.Disconnect(edge);

            inputPorts.Clear();
            inputPorts.AddRange(newInputs);
            outputPorts.Clear();
            outputPorts.AddRange(newOutputs);
        }
    }
}
