// Stand-in for GraphProcessor.NodePort (GraphProcessor plug-in): one port of a node, backed by a field of the node; it keeps its edges and moves values along them (field or custom port method).
using System.Collections.Generic;
using System.Reflection;

namespace GraphProcessor
{
    public class NodePort
    {
        public string fieldName;
        public BaseNode owner;
        public FieldInfo fieldInfo;
        public object fieldOwner;
        public PortData portData;

        readonly List<SerializableEdge> edges = new List<SerializableEdge>();
        readonly MethodInfo customPortIOMethod;

        public NodePort(BaseNode owner, FieldInfo fieldInfo, PortData portData, MethodInfo customPortIOMethod)
        {
            this.owner = owner;
            this.fieldOwner = owner;
            this.fieldInfo = fieldInfo;
            this.fieldName = fieldInfo.Name;
            this.portData = portData;
            this.customPortIOMethod = customPortIOMethod;
        }

        public List<SerializableEdge> GetEdges() => edges;

        internal void Add(SerializableEdge edge)
        {
            if (!edges.Contains(edge))
                edges.Add(edge);
        }

        internal void Remove(SerializableEdge edge) => edges.Remove(edge);

        /// <summary>
        /// Output side: the custom output method gets the edges, else every edge gets the field's value.
        /// </summary>
        public void PushData()
        {
            if (customPortIOMethod != null)
            {
                customPortIOMethod.Invoke(owner, new object[] { edges });
                return;
            }
            var value = fieldInfo.GetValue(fieldOwner);
            foreach (var edge in edges)
                edge.passThroughBuffer = value;
        }

        /// <summary>
        /// Input side: the custom input method gets the edges, else the field takes the first edge's value when its type fits.
        /// </summary>
        public void PullData()
        {
            if (customPortIOMethod != null)
            {
                customPortIOMethod.Invoke(owner, new object[] { edges });
                return;
            }
            if (edges.Count == 0)
                return;
            var value = edges[0].passThroughBuffer;
            if (value == null || fieldInfo.FieldType.IsInstanceOfType(value))
                fieldInfo.SetValue(fieldOwner, value);
        }
    }
}
