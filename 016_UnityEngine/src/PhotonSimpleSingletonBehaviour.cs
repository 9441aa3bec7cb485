/*
 * Keeps one static instance per concrete subclass T of a Photon PunBehaviour. The instance is
 * bound only when Setup is called, or SetInstance through ISimpleSingletonBehaviour, and never by
 * Unity callbacks. The expected order is Setup, then Init, then DeInit, then ClearInstance; Init
 * and DeInit throw if nothing is bound. The static field belongs to each closed generic type, so
 * every T has its own slot. The remaining members forward ISimpleSingletonBehaviour calls to the
 * MonoBehaviour invoke and coroutine methods.
 */
using System;
using System.Collections;
using Bounce.Singletons;
using Photon;
using UnityEngine;

public abstract class PhotonSimpleSingletonBehaviour<T> : PunBehaviour, ISimpleSingletonBehaviour where T : PhotonSimpleSingletonBehaviour<T>
{
    /// <summary>
    /// The comparison goes through UnityEngine.Object equality, so an instance that was destroyed
    /// but never cleared reads as absent.
    /// </summary>
    public static bool HasInstance => _instance != null;

    public static T InstanceOrNull => _instance;

    /// <summary>
    /// Never creates an object; callers that can run before Setup should use InstanceOrNull or
    /// TryGetInstance instead.
    /// </summary>
    public static T Instance
    {
        get
        {
            if (_instance == null)
            {
                throw new Exception($"No object exists with the {nameof(PhotonSimpleSingletonBehaviour<T>)} {typeof(T).FullName}");
            }
            return _instance;
        }
    }
    
    public static bool TryGetInstance(out T instance)
    {
        if (_instance == null)
        {
            instance = null;
            return false;
        }

        instance = _instance;
        return true;
    }
    
    private static T _instance;

    void ISimpleSingletonBehaviour.SetInstance() => Setup();

    /// <summary>
    /// Only the first call binds. A later Setup on any object, while an instance is held, does
    /// nothing and skips its OnSetupInternals.
    /// </summary>
    public void Setup()
    {
        if (_instance == null)
        {
            // Takes the T component on this object's GameObject. If there is none, the field stays
            // null while OnSetupInternals still runs.
            _instance = transform.GetComponent<T>();
            OnSetupInternals();

        }
    }

    public void Init()
    {
        if (_instance == null)
        {
            throw new Exception($"Setup has not succeeded on {typeof(T).FullName}");
        }
        OnInstanceSetup();
    }

    /// <summary>
    /// Leaves the field set, so HasInstance stays true until ClearInstance is called.
    /// </summary>
    public void DeInit()
    {
        if (_instance == null)
        {
            throw new Exception($"Singleton isnt initialized {typeof(T).FullName}");
        }
        OnInstanceDestroy();
    }

    /// <summary>
    /// Does not check which object calls it; any instance resets the shared slot.
    /// </summary>
    public void ClearInstance()
    {
        _instance = default;
    }
    
    protected virtual void OnSetupInternals()
    {
            
    }
    
    protected virtual void OnInstanceSetup()
    {
            
    }
    
    protected virtual void OnInstanceDestroy()
    {
            
    }
    

    bool ISimpleSingletonBehaviour.useGUILayout { get => useGUILayout; set => useGUILayout = value; }

    void ISimpleSingletonBehaviour.CancelInvoke(string methodName)
    {
        CancelInvoke(methodName);
    }

    void ISimpleSingletonBehaviour.CancelInvoke()
    {
        CancelInvoke();
    }

    void ISimpleSingletonBehaviour.Invoke(string methodName, float time)
    {
        Invoke(methodName, time);
    }

    void ISimpleSingletonBehaviour.InvokeRepeating(string methodName, float time, float repeatRate)
    {
        InvokeRepeating(methodName, time, repeatRate);
    }

    bool ISimpleSingletonBehaviour.IsInvoking(string methodName)
    {
        return IsInvoking(methodName);
    }

    bool ISimpleSingletonBehaviour.IsInvoking()
    {
        return IsInvoking();
    }

    Coroutine ISimpleSingletonBehaviour.StartCoroutine(string methodName)
    {
        return StartCoroutine(methodName);
    }

    Coroutine ISimpleSingletonBehaviour.StartCoroutine(IEnumerator routine)
    {
        return StartCoroutine(routine);
    }

    Coroutine ISimpleSingletonBehaviour.StartCoroutine(string methodName, object value)
    {
        return StartCoroutine(methodName, value);
    }

    void ISimpleSingletonBehaviour.StopAllCoroutines()
    {
        StopAllCoroutines();
    }

    void ISimpleSingletonBehaviour.StopCoroutine(IEnumerator routine)
    {
        StopCoroutine(routine);
    }

    void ISimpleSingletonBehaviour.StopCoroutine(Coroutine routine)
    {
        StopCoroutine(routine);
    }

    void ISimpleSingletonBehaviour.StopCoroutine(string methodName)
    {
        StopCoroutine(methodName);
    }
}
