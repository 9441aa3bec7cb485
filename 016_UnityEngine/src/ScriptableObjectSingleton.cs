/*
 * Lazily loads a ScriptableObject asset of type T from Resources and caches it in a static field
 * per T. The path comes from the ScriptableObjectResourceAttribute on T.
 */
using System.Reflection;
using UnityEngine;

/// <summary>
/// A singleton inheriting from ScriptableObject rather than MonoBehavior
/// </summary>
public class ScriptableObjectSingleton<T> : ScriptableObject where T : ScriptableObject
{
    private static T _instance;

    public static T Instance
    {
        get
        {
            if (_instance == null)
            {
                SetUpInstance();
            }

            return _instance;
        }
    }

    public static bool HasInstance => _instance != null;

    /// <summary>
    /// Sets up the singleton from the Instance property. 
    /// </summary>
    private static void SetUpInstance()
    {
        if (HasInstance == false)
        {
            var attr = System.Attribute.GetCustomAttribute(typeof(T), typeof(ScriptableObjectResourceAttribute)) as ScriptableObjectResourceAttribute;

            // With no attribute, Instance returns null, and every later access retries and logs
            // the error again.
            if (attr == null)
            {
                Debug.LogError("For a singleton ScriptableObject to work, it requires the ScriptableObjectResource Attribute");
                return;
            }

            // Resources.Load returns null when no asset of type T is at that path, so the next
            // access tries again.
            _instance = Resources.Load<T>(attr.resourcePath);
        }
    }
}
