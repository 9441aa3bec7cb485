// Stand-in for UnityEngine.GL (engine low-level rendering): plain, keeps the matrices and draws nothing.
namespace UnityEngine
{
    public static class GL
    {
        public static Matrix4x4 modelview { get; set; }
        public static Matrix4x4 projection { get; private set; }

        public static void LoadProjectionMatrix(Matrix4x4 mat) => projection = mat;

        public static Matrix4x4 GetGPUProjectionMatrix(Matrix4x4 proj, bool renderIntoTexture) => proj;
    }
}
