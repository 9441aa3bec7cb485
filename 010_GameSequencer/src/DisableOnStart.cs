/*
 * Deactivates its GameObject in Start, after default-order scripts run Start.
 */
using UnityEngine;

[DefaultExecutionOrder(10)]
public class DisableOnStart : MonoBehaviour
{
    private void Start()
    {
        gameObject.SetActive(false);
    }
}
