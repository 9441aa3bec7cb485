using UnityEngine;

public static class Matrix4x4Extensions
{
    /// <summary>
    /// The rotation of a TRS matrix: its z column is the forward and its y column the up
    /// direction (scale does not change them).
    /// </summary>
    public static Quaternion ExtractRotation(this Matrix4x4 matrix)
    {
        var forward = new Vector3(matrix.m02, matrix.m12, matrix.m22);
        var upwards = new Vector3(matrix.m01, matrix.m11, matrix.m21);
        return Quaternion.LookRotation(forward, upwards);
    }
}
