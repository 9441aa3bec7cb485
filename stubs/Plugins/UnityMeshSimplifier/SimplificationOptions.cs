// Stand-in for UnityMeshSimplifier.SimplificationOptions (UnityMeshSimplifier): how a mesh is simplified; only the default is asked for, and the plain simplifier applies none.
namespace UnityMeshSimplifier
{
    public struct SimplificationOptions
    {
        public static readonly SimplificationOptions Default = new SimplificationOptions();
    }
}
