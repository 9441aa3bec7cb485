using System.Collections;
using UnityEngine;

/// <summary>
/// The MonoBehaviour members a singleton exposes to code that holds it only by this interface.
/// </summary>
public interface ISingletonBehaviour
{
    bool useGUILayout { get; set; }

    void CancelInvoke(string methodName);
    void CancelInvoke();
    void Invoke(string methodName, float time);
    void InvokeRepeating(string methodName, float time, float repeatRate);
    bool IsInvoking(string methodName);
    bool IsInvoking();

    Coroutine StartCoroutine(string methodName);
    Coroutine StartCoroutine(IEnumerator routine);
    Coroutine StartCoroutine(string methodName, object value);
    void StopAllCoroutines();
    void StopCoroutine(IEnumerator routine);
    void StopCoroutine(Coroutine routine);
    void StopCoroutine(string methodName);
}
