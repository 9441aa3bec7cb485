// Stand-in for UnityEditor.MessageType (editor API): plain; the kind of a help box.
namespace UnityEditor
{
    public enum MessageType
    {
        None,
        Info,
        Warning,
        Error,
    }
}
