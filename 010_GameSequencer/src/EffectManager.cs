using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays one-shot effects by name ("CircleDust", ...): the named prefab is spawned at the position
/// and removed again after its lifetime.
/// </summary>
[SingletonResource("_EffectManager")]
public class EffectManager : SingletonBehaviour<EffectManager>
{
    [Serializable]
    public class Effect
    {
        public string Name;
        public GameObject Prefab;
        public float Lifetime = 2f;
    }

    [SerializeField] private List<Effect> _effects = new List<Effect>();

    /// <summary>
    /// An unknown name logs an error and plays nothing.
    /// </summary>
    public static void PlayEffect(string name, Vector3 position)
    {
        var effects = Instance._effects;
        for (var i = 0; i < effects.Count; i++)
        {
            if (effects[i].Name == name)
            {
                var go = Instantiate(effects[i].Prefab, position, Quaternion.identity, Instance.transform);
                Destroy(go, effects[i].Lifetime);
                return;
            }
        }
        Debug.LogError("No effect named [" + name + "]");
    }
}
