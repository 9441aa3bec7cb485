// Stand-in for UnityEngine.ScriptableObject (engine core): a data object outside the scene; CreateInstance
// builds it and sends Awake and OnEnable, destroying it sends OnDisable and OnDestroy.
using System;
using System.Reflection;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var instance = (ScriptableObject)Activator.CreateInstance(type, true);
            instance.Send("Awake");
            instance.Send("OnEnable");
            return instance;
        }

        /// <summary>Calls the parameterless method of that name, if the type has one; an exception is logged.</summary>
        internal void Send(string methodName)
        {
            for (Type t = GetType(); t != null && t != typeof(ScriptableObject); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m == null) continue;
                try
                {
                    m.Invoke(this, null);
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException ?? e, this);
                }
                return;
            }
        }

        internal override Object CloneObject()
        {
            var copy = (ScriptableObject)base.CloneObject();
            copy.Send("Awake");
            copy.Send("OnEnable");
            return copy;
        }

        internal override void DestroyNow()
        {
            if (m_Destroyed) return;
            Send("OnDisable");
            Send("OnDestroy");
            base.DestroyNow();
        }
    }
}
