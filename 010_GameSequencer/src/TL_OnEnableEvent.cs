/*
 * Invokes a UnityEvent set up in the Inspector each time this component becomes enabled.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

public class TL_OnEnableEvent : MonoBehaviour
{
    [Serializable]
    class EnableEvent : UnityEvent { }

    [SerializeField]
    private EnableEvent OnEnableEvent;

    private void OnEnable()
    {
        OnEnableEvent?.Invoke();
    }
}
