// Stand-in for Unity.Burst.CompilerServices (Unity.Burst): the namespace is imported by the project, none of its members are called.
namespace Unity.Burst.CompilerServices
{
    public static class Hint
    {
    }
}
