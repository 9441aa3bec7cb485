public static class Mathfx
{
    /// <summary>
    /// The remainder of a / b taken into [0, b), so -1 mod 4 is 3 where % gives -1.
    /// </summary>
    public static int TrueMod(int a, int b) => ((a % b) + b) % b;

    public static float TrueMod(float a, float b) => ((a % b) + b) % b;

    /// <summary>
    /// Distance from point to the ray's line, as bmath.DistanceToRay.
    /// </summary>
    public static float DistanceToRay(UnityEngine.Ray ray, UnityEngine.Vector3 point) => Bounce.Mathematics.bmath.DistanceToRay(ray, point);
}
