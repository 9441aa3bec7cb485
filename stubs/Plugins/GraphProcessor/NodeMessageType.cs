// Stand-in for GraphProcessor.NodeMessageType (GraphProcessor plug-in): plain severity of a node message.
namespace GraphProcessor
{
    public enum NodeMessageType
    {
        None,
        Info,
        Warning,
        Error,
    }
}
