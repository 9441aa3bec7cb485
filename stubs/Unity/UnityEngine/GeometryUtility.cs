// Stand-in for UnityEngine.GeometryUtility (engine core): real frustum plane math.
namespace UnityEngine
{
    public static class GeometryUtility
    {
        /// <summary>
        /// The six planes of the camera's view frustum (left, right, bottom, top, near, far), normals
        /// pointing inwards, taken from the rows of projection * view.
        /// </summary>
        public static void CalculateFrustumPlanes(Camera camera, Plane[] planes)
        {
            Matrix4x4 m = camera.projectionMatrix * camera.worldToCameraMatrix;
            for (int i = 0; i < 6; i++)
            {
                int row = i / 2;
                float sign = i % 2 == 0 ? 1f : -1f;
                var n = new Vector3(m[3, 0] + sign * m[row, 0], m[3, 1] + sign * m[row, 1], m[3, 2] + sign * m[row, 2]);
                float d = m[3, 3] + sign * m[row, 3];
                float length = n.magnitude;
                planes[i] = new Plane(n / length, d / length);
            }
        }
    }
}
