using System;
using System.Linq;
using GraphProcessor;
using UnityEditor.Experimental.GraphView;

public static partial class Program
{
    /// <summary>
    /// The editor's drag of an edge from an output port, dropped on an input port of the graph of the window drawn last
    /// ("OUT->IN", each a port's name or "NODE TITLE:PORT"): the view's edge connector hands the new edge to the view's
    /// connector listener, as the editor's does. The graph is drawn again.
    /// </summary>
    static void Drag(BaseGraphWindow window, string value)
    {
        int arrow = value.IndexOf("->");
        string from = arrow < 0 ? value : value.Substring(0, arrow), to = arrow < 0 ? "" : value.Substring(arrow + 2);
        Heading($"Drag from \"{from}\" to \"{to}\"");
        BaseGraphView view = window?.graphView;
        if (view == null)
        {
            Console.WriteLine("no graph drawn last");
            return;
        }
        PortView output = FindPort(view, from, Direction.Output), input = FindPort(view, to, Direction.Input, output?.owner);
        Console.WriteLine(output == null ? $"no output port \"{from}\"" : input == null ? $"no input port \"{to}\"" : "dropped");
        if (output != null && input != null)
            view.connectorListener.OnDrop(view, new EdgeView { output = output, input = input });
        Draw(window, "Dropped in");
    }

    /// <summary>
    /// The first port of that direction, by its name or its node's title and its name ("NODE TITLE:PORT"), on a node other
    /// than the one given (as the editor's edge connector offers only ports of another node).
    /// </summary>
    static PortView FindPort(BaseGraphView view, string name, Direction direction, BaseNodeView other = null)
    {
        return view.nodeViews.Where(n => n != other).SelectMany(n => n.inputPortViews.Concat(n.outputPortViews).Select(p => (Node: n, Port: p)))
            .FirstOrDefault(x => x.Port.direction == direction && (x.Port.portName == name || $"{x.Node.title}:{x.Port.portName}" == name)).Port;
    }
}
