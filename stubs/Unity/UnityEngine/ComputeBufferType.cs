// Stand-in for UnityEngine.ComputeBufferType (engine rendering): the kind of a compute buffer.
namespace UnityEngine
{
    public enum ComputeBufferType
    {
        Default = 0,
        Structured = 1,
        IndirectArguments = 256,
    }
}
