// Stand-in for PhysicMaterialCombine (engine): how two materials' values combine; plain enum.
namespace UnityEngine
{
    public enum PhysicMaterialCombine
    {
        Average = 0,
        Minimum = 2,
        Multiply = 1,
        Maximum = 3
    }
}
