// Stand-in for UnityEventBase (engine core): base of the UnityEvents; a serialized one is never null (BlankObjects gives each a new event).
// A listener added while a prefab's or a scene's builder runs (Resources.BuildingPrefab, SceneManager.BuildingScene) is
// set in the prefab or scene, so it is persistent, as the engine keeps those of a prefab or scene file: its target object and method name in the serialized list, which Instantiate
// copies with the target pointed at the copy's own object (ObjectCloner); only a method of an engine object can be one
// (a lambda can't), others stay runtime listeners. Persistent listeners are called first, then the runtime ones.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    [Serializable]
    public abstract class UnityEventBase
    {
        internal readonly List<Delegate> m_Calls = new List<Delegate>();

        [SerializeField] List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        [Serializable]
        class PersistentCall
        {
            [SerializeField] internal Object m_Target;
            [SerializeField] internal string m_MethodName;
        }

        internal void Add(Delegate call)
        {
            if ((Resources.BuildingPrefab || SceneManagement.SceneManager.BuildingScene) && call.Target is Object target && !call.Method.IsStatic && !call.Method.Name.StartsWith("<") && call.GetInvocationList().Length == 1)
                m_PersistentCalls.Add(new PersistentCall { m_Target = target, m_MethodName = call.Method.Name });
            else m_Calls.Add(call);
        }

        internal void Remove(Delegate call) => m_Calls.Remove(call);

        /// <summary>Removes the runtime listeners; the persistent ones stay, as in the engine.</summary>
        public void RemoveAllListeners() => m_Calls.Clear();

        /// <summary>The listeners at the time of the call, so a listener may add or remove others: the persistent ones
        /// (bound as the delegate type; one whose target is destroyed is left out), then the runtime ones.</summary>
        internal Delegate[] Calls(Type type)
        {
            var calls = new List<Delegate>();
            Type[] parameters = Array.ConvertAll(type.GetMethod("Invoke").GetParameters(), p => p.ParameterType);
            foreach (PersistentCall persistent in m_PersistentCalls ?? new List<PersistentCall>())
                if (persistent.m_Target != null)
                    calls.Add(Delegate.CreateDelegate(type, persistent.m_Target, persistent.m_Target.GetType().GetMethod(persistent.m_MethodName,
                        BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, parameters, null)));
            calls.AddRange(m_Calls);
            return calls.ToArray();
        }
    }
}
