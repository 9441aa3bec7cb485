/*
 * Keeps one static instance per component type T for Photon PunBehaviour components, using a fixed
 * call order. Setup, or ISimpleSingletonBehaviour.SetInstance, stores the T on this object's
 * transform. Init then runs OnInstanceSetup, DeInit runs OnInstanceDestroy, and ClearInstance
 * empties the slot. Each closed generic type has its own static field, so singletons of different
 * T never share state.
 */
using Bounce.Singletons;
using Photon;
using UnityEngine;

public abstract class PhotonSingletonBehaviour<T>:PunBehaviour, ISimpleSingletonBehaviour where T : PhotonSingletonBehaviour<T>
{
    private static T _instance;

    public static bool HasInstance => _instance != null;

    public static T Instance
    {
        get
        {
            if (_instance == null)
            {
                throw new System.Exception("No object exists with the PhotonSingletonBehaviour " + typeof(T).FullName);
            }

            return _instance;
        }
    }

    void ISimpleSingletonBehaviour.SetInstance() => Setup();

    public void Setup()
    {
        // Only the first successful Setup wins; later calls leave the stored instance unchanged.
        // If there is no T component, the slot stays null and Init throws.
        if (_instance == null) { _instance = transform.GetComponent<T>(); }
    }

    public void Init()
    {
        // Only checks that some instance is stored, not that it is this object.
        if (_instance == null)
        {
            throw new System.Exception("Setup has not succeeded on "+typeof(T).FullName);
        }
        OnInstanceSetup();
    }

    public void DeInit()
    {
        if (_instance == null)
        {
            throw new System.Exception("Singleton isnt initialized "+typeof(T).FullName);
        }
        OnInstanceDestroy();
    }

    public void ClearInstance()
    {
        _instance = null;
    }

    protected virtual void OnInstanceSetup() { }
    protected virtual void OnInstanceDestroy() { }
}
