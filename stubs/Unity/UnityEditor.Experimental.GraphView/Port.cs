// Stand-in for UnityEditor.Experimental.GraphView.Port (editor GraphView): plain; a port's direction, capacity and type, and the edges connected to it.
using System;
using System.Collections.Generic;
using UnityEngine.UIElements;

namespace UnityEditor.Experimental.GraphView
{
    public class Port : VisualElement
    {
        public enum Capacity
        {
            Single,
            Multi,
        }

        readonly List<Edge> m_Connections = new List<Edge>();

        public Orientation orientation { get; }
        public Direction direction { get; }
        public Capacity capacity { get; }
        public Type portType { get; set; }
        public string portName { get; set; }

        public IEnumerable<Edge> connections => m_Connections;

        public bool connected => m_Connections.Count > 0;

        protected Port(Orientation portOrientation, Direction portDirection, Capacity portCapacity, Type type)
        {
            orientation = portOrientation;
            direction = portDirection;
            capacity = portCapacity;
            portType = type;
        }

        /// <summary>
        /// TEdge is ignored and no edge connector is attached, so the port cannot start an edge by
        /// dragging, unlike GraphView, which adds an EdgeConnector for TEdge.
        /// </summary>
        public static Port Create<TEdge>(Orientation orientation, Direction direction, Capacity capacity, Type type) where TEdge : Edge, new()
        {
            return new Port(orientation, direction, capacity, type);
        }

        public virtual void Connect(Edge edge)
        {
            if (!m_Connections.Contains(edge))
                m_Connections.Add(edge);
        }

        public virtual void Disconnect(Edge edge) => m_Connections.Remove(edge);
    }
}
