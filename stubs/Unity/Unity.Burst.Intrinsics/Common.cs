// Stand-in for Unity.Burst.Intrinsics (Unity.Burst): the namespace is imported by the project, none of its members are called.
namespace Unity.Burst.Intrinsics
{
    public static class Common
    {
    }
}
