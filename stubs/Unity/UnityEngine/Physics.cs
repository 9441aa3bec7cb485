// Stand-in for UnityEngine.Physics (engine): the world gravity and auto-simulation settings (plain values), and
// the penetration of a sphere collider into a box collider (real).
using System;

namespace UnityEngine
{
    public static class Physics
    {
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        public static bool autoSimulation { get; set; } = true;

        /// <summary>
        /// For a sphere (A) against a box (B), scale not applied: the direction (world space) and distance that move A
        /// out of B; false when they do not overlap. Other pairs are not handled.
        /// </summary>
        public static bool ComputePenetration(Collider colliderA, Vector3 positionA, Quaternion rotationA,
            Collider colliderB, Vector3 positionB, Quaternion rotationB, out Vector3 direction, out float distance)
        {
            direction = Vector3.zero;
            distance = 0f;
            if (!(colliderA is SphereCollider sphere && colliderB is BoxCollider box))
                throw new NotSupportedException("ComputePenetration: only a SphereCollider against a BoxCollider");
            // The sphere's centre in the box's space, and the box's closest point to it.
            Vector3 c = Quaternion.Inverse(rotationB) * (positionA + rotationA * sphere.center - positionB) - box.center;
            Vector3 h = box.size * 0.5f;
            var closest = new Vector3(Mathf.Clamp(c.x, -h.x, h.x), Mathf.Clamp(c.y, -h.y, h.y), Mathf.Clamp(c.z, -h.z, h.z));
            Vector3 outward = c - closest;
            float gap = outward.magnitude;
            if (gap > 0f)
            {
                if (gap >= sphere.radius) return false;
                direction = rotationB * (outward / gap);
                distance = sphere.radius - gap;
                return true;
            }
            // The centre is inside: out through the nearest face.
            int axis = 0;
            for (int i = 1; i < 3; i++)
                if (h[i] - Math.Abs(c[i]) < h[axis] - Math.Abs(c[axis])) axis = i;
            Vector3 normal = Vector3.zero;
            normal[axis] = c[axis] < 0f ? -1f : 1f;
            direction = rotationB * normal;
            distance = h[axis] - Math.Abs(c[axis]) + sphere.radius;
            return true;
        }
    }
}
