// Stand-in for UnityEngine.ExitGUIException (IMGUI): the exception that ends a GUI pass early.
namespace UnityEngine
{
    public sealed class ExitGUIException : System.Exception
    {
    }
}
