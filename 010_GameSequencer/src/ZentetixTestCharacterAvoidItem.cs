using UnityEngine;

public class ZentetixTestCharacterAvoidItem : MonoBehaviour
{
    /// <summary>
    /// Sphere radius used by the avoidance gizmo.
    /// </summary>
    public float Radius = 1f;
}
