// Stand-in for UnityEngine.Experimental.Rendering.DefaultFormat (engine rendering): plain enum.
namespace UnityEngine.Experimental.Rendering
{
    public enum DefaultFormat
    {
        LDR,
        HDR,
    }
}
