// Stand-in for GraphProcessor.BaseGraph (GraphProcessor plug-in): an asset holding nodes and the edges between their
// ports; adding, connecting and loading keep each node's ports and its compute order (dependency order) up to date.
// The nodes are serialized by reference (each with its own type); when the graph is enabled (made, or loaded from
// its asset) it binds its nodes and edges.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GraphProcessor
{
    [Serializable]
    public class BaseGraph : ScriptableObject
    {
        [SerializeReference] public List<BaseNode> nodes = new List<BaseNode>();

        [SerializeField] public List<SerializableEdge> edges = new List<SerializableEdge>();

        protected virtual void OnEnable() => Deserialize();

        public BaseNode AddNode(BaseNode node)
        {
            nodes.Add(node);
            node.Initialize(this);
            UpdateComputeOrder();
            return node;
        }

        /// <summary>
        /// Links outputPort to inputPort. A port that takes one edge drops the edge it had.
        /// </summary>
        public SerializableEdge Connect(NodePort inputPort, NodePort outputPort, bool autoDisconnectInputs = true)
        {
            if (autoDisconnectInputs && !inputPort.portData.acceptMultipleEdges)
                foreach (var old in inputPort.GetEdges().ToList())
                    Disconnect(old);
            if (!outputPort.portData.acceptMultipleEdges)
                foreach (var old in outputPort.GetEdges().ToList())
                    Disconnect(old);

            var edge = SerializableEdge.CreateNewEdge(inputPort, outputPort);
            inputPort.Add(edge);
            outputPort.Add(edge);
            edges.Add(edge);

            inputPort.owner.UpdateAllPorts();
            outputPort.owner.UpdateAllPorts();
            UpdateComputeOrder();
            inputPort.owner.OnEdgeConnected(edge);
            outputPort.owner.OnEdgeConnected(edge);
            return edge;
        }

        public void Disconnect(SerializableEdge edge)
        {
            edges.Remove(edge);
            edge.inputPort?.Remove(edge);
            edge.outputPort?.Remove(edge);
            edge.inputNode?.OnEdgeDisconnected(edge);
            edge.outputNode?.OnEdgeDisconnected(edge);
        }

        /// <summary>
        /// After loading: gives every node its ports again and binds each edge to the ports its GUIDs and field names
        /// name. Once edges are bound the nodes list their ports again, which may give ports the edges still unbound
        /// need; an edge whose node or port is missing then is dropped.
        /// </summary>
        public void Deserialize()
        {
            nodes.RemoveAll(n => n == null);
            foreach (var node in nodes)
                node.Initialize(this);

            var unbound = edges.ToList();
            while (unbound.RemoveAll(Bind) > 0)
                foreach (var node in nodes)
                    node.UpdateAllPorts();
            foreach (var edge in unbound)
                edges.Remove(edge);
            UpdateComputeOrder();
        }

        bool Bind(SerializableEdge edge)
        {
            var input = nodes.FirstOrDefault(n => n.GUID == edge.inputNodeGUID)?.GetPort(edge.inputFieldName, edge.inputPortIdentifier);
            var output = nodes.FirstOrDefault(n => n.GUID == edge.outputNodeGUID)?.GetPort(edge.outputFieldName, edge.outputPortIdentifier);
            if (input == null || output == null)
                return false;
            edge.Bind(input, output);
            input.Add(edge);
            output.Add(edge);
            return true;
        }

        /// <summary>
        /// Nodes without connected inputs get 0, the others one more than their deepest input node. Nodes in a loop,
        /// and those that depend on one, get -1.
        /// </summary>
        public void UpdateComputeOrder()
        {
            var pending = new Dictionary<BaseNode, int>();
            foreach (var node in nodes)
            {
                node.computeOrder = 0;
                pending[node] = InputNodes(node).Count();
            }

            var ready = new Queue<BaseNode>(nodes.Where(n => pending[n] == 0));
            var done = new HashSet<BaseNode>();
            while (ready.Count > 0)
            {
                var node = ready.Dequeue();
                done.Add(node);
                foreach (var next in OutputNodes(node))
                {
                    next.computeOrder = Math.Max(next.computeOrder, node.computeOrder + 1);
                    if (--pending[next] == 0)
                        ready.Enqueue(next);
                }
            }

            foreach (var node in nodes)
                if (!done.Contains(node))
                    node.computeOrder = -1;
        }

        IEnumerable<BaseNode> InputNodes(BaseNode node) =>
            node.inputPorts.SelectMany(p => p.GetEdges()).Select(e => e.outputNode).Where(n => n != null && nodes.Contains(n)).Distinct();

        IEnumerable<BaseNode> OutputNodes(BaseNode node) =>
            node.outputPorts.SelectMany(p => p.GetEdges()).Select(e => e.inputNode).Where(n => n != null && nodes.Contains(n)).Distinct();
    }
}
