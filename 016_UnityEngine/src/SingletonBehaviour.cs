/*
 * Resolves a single scene instance of T lazily, on the first call to Instance, Init or Awake. An
 * existing object of type T is adopted first and all the others are destroyed. Otherwise the
 * prefab named by SingletonResourceAttribute is instantiated, or failing that a new GameObject
 * named "_" plus the type name is created. OnInstanceSetup runs once per binding, and OnDestroy
 * clears the slot only for the bound object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Reflection;

[AttributeUsage(AttributeTargets.Class)]
public class SingletonResourceAttribute : Attribute
{
    /// <summary>
    /// A path under a Resources folder, passed to Resources.Load&lt;T&gt;.
    /// </summary>
    public string resourcePath = "";

    public SingletonResourceAttribute(string resourcePath)
    {
        this.resourcePath = resourcePath;
    }
}

/// <summary>
/// T is expected to be the deriving class itself, since setup casts the instance to
/// SingletonBehaviour&lt;T&gt; to call OnInstanceSetup.
/// </summary>
public class SingletonBehaviour<T> : MonoBehaviour, ISingletonBehaviour where T : Component
{
    private static T _instance;
    /// <summary>
    /// Can create a GameObject as a side effect of being read.
    /// </summary>
    public static T Instance
    {
        get
        {
            if (!HasInstance)
            {
                SetUpInstance();
            }
            return _instance;
        }
    }

    public static bool HasInstance => _instance != null;
    

	/// <summary>
	/// Forces setup ahead of first use without reading the instance.
	/// </summary>
	public static void Init()
	{
		if(!HasInstance)
		{
			SetUpInstance();
		}
	}

    private static void SetUpInstance()
    {
        // Searches the whole scene even when the caller is an object's own Awake.
        var objectsInTheScene = new List<T>(FindObjectsOfType(typeof(T)) as T[]);
        //this happens if the object has been initialzied already
        if (!HasInstance)
        {
            //clean up the extraneous singleton objects in the scene if they exist
            if(objectsInTheScene.Count > 0)
            {
                // With three objects found, the first is kept and the other two are destroyed
                // along with their whole GameObjects and all their components. Unity defers
                // Destroy to the end of the frame.
                _instance = objectsInTheScene[0];
                objectsInTheScene.RemoveAt(0);
                for (int i = 0; i < objectsInTheScene.Count; i++)
                {
                    Destroy(objectsInTheScene[i].gameObject);
                }
            }
            else
            {
                //see if our instance searches for a resource to preload;
                var resource = Attribute.GetCustomAttribute(typeof(T), typeof(SingletonResourceAttribute)) as SingletonResourceAttribute;

                //if there is a path, the instance will be the prefab at that path
                if(resource != null)
                    _instance = Instantiate(Resources.Load<T>(resource.resourcePath));
                //otherwise just create a new gameobject with the behaviour on it
                else
                    _instance = new GameObject("_" + typeof(T).Name, new Type[]{typeof(T)}).GetComponent<T>();
            }

            (_instance as SingletonBehaviour<T>).OnInstanceSetup();
        }
    }

    /// <summary>
    /// Called right after binding, whichever of the three entry points triggered setup.
    /// </summary>
    protected virtual void OnInstanceSetup()
    {
            
    }
    protected virtual void OnInstanceDestroy()
    {
            
    }

    /// <summary>
    /// Subclasses that override this or Awake lose the slot handling unless they call the base
    /// method.
    /// </summary>
    protected virtual void OnDestroy()
    {
        // Only the object held as the instance clears the instance field and calls OnInstanceDestroy.
        if (HasInstance && _instance == this)
        {
            // The hook runs before the field is cleared, so Instance still returns this object
            // inside it.
            OnInstanceDestroy();
            _instance = null;
        }
    }

    /// <summary>
    /// Once an instance is held, a duplicate that awakens later is left alone. When nothing is
    /// held, the awakening object may itself be destroyed if another object comes first in the
    /// search.
    /// </summary>
    protected virtual void Awake()
    {
        if (!HasInstance)
        {   
            SetUpInstance();
        }
    }

    /// <summary>
    /// Forwards the ISingletonBehaviour members to the same-named MonoBehaviour members.
    /// </summary>
    bool ISingletonBehaviour.useGUILayout { get => useGUILayout; set => useGUILayout = value; }

    void ISingletonBehaviour.CancelInvoke(string methodName)
    {
        CancelInvoke(methodName);
    }

    void ISingletonBehaviour.CancelInvoke()
    {
        CancelInvoke();
    }

    void ISingletonBehaviour.Invoke(string methodName, float time)
    {
        Invoke(methodName, time);
    }

    void ISingletonBehaviour.InvokeRepeating(string methodName, float time, float repeatRate)
    {
        InvokeRepeating(methodName, time, repeatRate);
    }

    bool ISingletonBehaviour.IsInvoking(string methodName)
    {
        return IsInvoking(methodName);
    }

    bool ISingletonBehaviour.IsInvoking()
    {
        return IsInvoking();
    }

    Coroutine ISingletonBehaviour.StartCoroutine(string methodName)
    {
        return StartCoroutine(methodName);
    }

    Coroutine ISingletonBehaviour.StartCoroutine(IEnumerator routine)
    {
        return StartCoroutine(routine);
    }

    Coroutine ISingletonBehaviour.StartCoroutine(string methodName, object value)
    {
        return StartCoroutine(methodName, value);
    }

    void ISingletonBehaviour.StopAllCoroutines()
    {
        StopAllCoroutines();
    }

    void ISingletonBehaviour.StopCoroutine(IEnumerator routine)
    {
        StopCoroutine(routine);
    }

    void ISingletonBehaviour.StopCoroutine(Coroutine routine)
    {
        StopCoroutine(routine);
    }

    void ISingletonBehaviour.StopCoroutine(string methodName)
    {
        StopCoroutine(methodName);
    }
}
