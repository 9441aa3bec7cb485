// Stand-in for Unity.Assertions.Assert (Unity.Collections package): plain; the parts only import the namespace
// (007 CreatureData, 017 AddAssets) and call none of its members.
namespace Unity.Assertions
{
    public static class Assert
    {
    }
}
