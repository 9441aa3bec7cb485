/*
 * Declares singleton lifecycle hooks (set and clear instance, Init, DeInit, Setup) alongside
 * invoke and coroutine members. A class deriving from MonoBehaviour already has public methods
 * matching the second group, so it satisfies them without writing them.
 */
using BSR;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using System.Collections;
using UnityEngine;

namespace Bounce.Singletons {
    public interface ISimpleSingletonBehaviour {
        void SetInstance();
        void Init();
        void DeInit();
        void Setup();
        void ClearInstance();

        // The MonoBehaviour members that 016's singletons expose through this interface.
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
}
