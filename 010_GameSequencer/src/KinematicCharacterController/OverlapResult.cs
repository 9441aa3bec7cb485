/*
 * Holds just the normal of an overlap, set by its constructor.
 */
namespace KinematicCharacterController
{
    internal struct OverlapResult
    {
        public UnityEngine.Vector3 Normal;

        public OverlapResult(UnityEngine.Vector3 normal)
        {
            Normal = normal;
        }
    }
}
