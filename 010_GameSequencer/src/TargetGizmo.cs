/*
 * Draws a small wire sphere at this object when it is selected.
 */
using UnityEngine;

public class TargetGizmo : MonoBehaviour
{
    private void OnDrawGizmosSelected()
    {
        Gizmos.DrawWireSphere(transform.position, 0.04f);
    }
}
