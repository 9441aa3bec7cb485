// Stand-in for UnityEngine.MonoBehaviour (engine core): the script life cycle (Awake, OnEnable, Start,
// FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy, found by reflection), coroutines and Invoke,
// all run by UnityEngine.LowLevel.PlayerLoop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.LowLevel;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        static readonly Dictionary<(Type, string, int), MethodInfo> s_Methods = new Dictionary<(Type, string, int), MethodInfo>();

        internal bool m_Awoken;
        internal bool m_Started;
        internal bool m_EnabledCalled;
        internal readonly List<Coroutine> m_Coroutines = new List<Coroutine>();

        public bool useGUILayout { get; set; } = true;

        /// <summary>The method of this script's type (or a base script type) with that name and parameter count, any access.</summary>
        internal MethodInfo FindMethod(string methodName, int parameterCount = 0)
        {
            Type type = GetType();
            var key = (type, methodName, parameterCount);
            lock (s_Methods)
            {
                if (s_Methods.TryGetValue(key, out MethodInfo cached)) return cached;
                MethodInfo found = null;
                for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
                {
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (m.Name == methodName && m.GetParameters().Length == parameterCount && !m.IsGenericMethodDefinition)
                        {
                            found = m;
                            break;
                        }
                    }
                }
                s_Methods[key] = found;
                return found;
            }
        }

        /// <summary>Calls the message if the script has it; an exception is logged, as the engine does.</summary>
        internal object SendMessageInternal(string methodName, object argument = null, bool hasArgument = false)
        {
            MethodInfo method = FindMethod(methodName, hasArgument ? 1 : 0);
            if (method == null) return null;
            try
            {
                object result = method.Invoke(this, hasArgument ? new[] { argument } : null);
                // Start may be a coroutine.
                if (result is IEnumerator routine) return StartCoroutine(routine);
                return result;
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, this);
                return null;
            }
        }

        internal override void OnHierarchyActivated()
        {
            if (!m_Awoken)
            {
                m_Awoken = true;
                SendMessageInternal("Awake");
            }
            if (enabled && !m_EnabledCalled && !m_Destroyed && gameObject.IsLive)
            {
                m_EnabledCalled = true;
                SendMessageInternal("OnEnable");
            }
        }

        internal override void OnHierarchyDeactivated()
        {
            if (m_EnabledCalled)
            {
                m_EnabledCalled = false;
                SendMessageInternal("OnDisable");
            }
            // Coroutines end when their GameObject is deactivated, not when the script is disabled.
            StopAllCoroutines();
        }

        internal override void OnEnabledChanged()
        {
            if (gameObject == null || !gameObject.IsLive || m_Destroyed) return;
            if (enabled)
            {
                if (!m_EnabledCalled)
                {
                    m_EnabledCalled = true;
                    SendMessageInternal("OnEnable");
                }
            }
            else if (m_EnabledCalled)
            {
                m_EnabledCalled = false;
                SendMessageInternal("OnDisable");
            }
        }

        internal override void OnComponentDestroy()
        {
            if (m_EnabledCalled)
            {
                m_EnabledCalled = false;
                SendMessageInternal("OnDisable");
            }
            StopAllCoroutines();
            CancelInvoke();
            if (m_Awoken) SendMessageInternal("OnDestroy");
            PlayerLoop.UnregisterBehaviour(this);
        }

        // Coroutines //////////////////////////////////////////////////////

        /// <summary>Runs the routine at once up to its first yield; the player loop resumes it.</summary>
        public Coroutine StartCoroutine(IEnumerator routine) => StartCoroutine(routine, null);

        Coroutine StartCoroutine(IEnumerator routine, string methodName)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (gameObject == null || !gameObject.IsLive)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
                return null;
            }
            var coroutine = new Coroutine(this, routine, methodName);
            m_Coroutines.Add(coroutine);
            PlayerLoop.RegisterCoroutine(coroutine);
            coroutine.Advance();
            return coroutine;
        }

        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null, false);

        public Coroutine StartCoroutine(string methodName, object value) => StartCoroutine(methodName, value, true);

        Coroutine StartCoroutine(string methodName, object value, bool hasValue)
        {
            MethodInfo method = FindMethod(methodName, hasValue ? 1 : 0);
            if (method == null)
            {
                Debug.LogError($"Coroutine '{methodName}' couldn't be started!");
                return null;
            }
            var routine = (IEnumerator)method.Invoke(this, hasValue ? new[] { value } : null);
            return StartCoroutine(routine, methodName);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine == null) return;
            routine.m_Done = true;
            m_Coroutines.Remove(routine);
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine c in m_Coroutines.ToArray())
                if (c.m_Routine == routine) StopCoroutine(c);
        }

        public void StopCoroutine(string methodName)
        {
            foreach (Coroutine c in m_Coroutines.ToArray())
                if (c.m_MethodName == methodName) StopCoroutine(c);
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in m_Coroutines) c.m_Done = true;
            m_Coroutines.Clear();
        }

        // Invoke //////////////////////////////////////////////////////////

        /// <summary>Calls the method after time seconds of game time.</summary>
        public void Invoke(string methodName, float time) => PlayerLoop.AddInvoke(this, methodName, time, -1f);

        /// <summary>Calls the method after time seconds, then every repeatRate seconds.</summary>
        public void InvokeRepeating(string methodName, float time, float repeatRate) => PlayerLoop.AddInvoke(this, methodName, time, repeatRate);

        public void CancelInvoke() => PlayerLoop.CancelInvoke(this, null);

        public void CancelInvoke(string methodName) => PlayerLoop.CancelInvoke(this, methodName);

        public bool IsInvoking() => PlayerLoop.IsInvoking(this, null);

        public bool IsInvoking(string methodName) => PlayerLoop.IsInvoking(this, methodName);
    }
}
