// Stand-in for GraphProcessor.SerializableEdge (GraphProcessor plug-in): a link from an output port to an input port; the GUIDs and field names let the graph rebind it after loading, passThroughBuffer carries the value pushed along it.
using System;
using UnityEngine;

namespace GraphProcessor
{
    [Serializable]
    public class SerializableEdge
    {
        public string GUID;

        public string inputNodeGUID;
        public string outputNodeGUID;
        public string inputFieldName;
        public string outputFieldName;
        public string inputPortIdentifier;
        public string outputPortIdentifier;

        [NonSerialized] public BaseNode inputNode;
        [NonSerialized] public BaseNode outputNode;
        [NonSerialized] public NodePort inputPort;
        [NonSerialized] public NodePort outputPort;

        [NonSerialized] public object passThroughBuffer;

        public static SerializableEdge CreateNewEdge(NodePort inputPort, NodePort outputPort)
        {
            var edge = new SerializableEdge { GUID = Guid.NewGuid().ToString() };
            edge.Bind(inputPort, outputPort);
            edge.inputNodeGUID = inputPort.owner.GUID;
            edge.outputNodeGUID = outputPort.owner.GUID;
            edge.inputFieldName = inputPort.fieldName;
            edge.outputFieldName = outputPort.fieldName;
            edge.inputPortIdentifier = inputPort.portData.identifier;
            edge.outputPortIdentifier = outputPort.portData.identifier;
            return edge;
        }

        internal void Bind(NodePort input, NodePort output)
        {
            inputPort = input;
            outputPort = output;
            inputNode = input.owner;
            outputNode = output.owner;
        }
    }
}
