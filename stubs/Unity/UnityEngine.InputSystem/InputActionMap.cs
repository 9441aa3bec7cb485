// Stand-in for InputActionMap (Input System package): a named set of actions, enabled and disabled together.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public sealed class InputActionMap
    {
        internal readonly List<InputAction> m_Actions = new List<InputAction>();
        internal InputActionAsset m_Asset;
        internal string m_Name;

        internal InputActionMap(string name) => m_Name = name;

        public string name => m_Name;

        public InputActionAsset asset => m_Asset;

        public IReadOnlyList<InputAction> actions => m_Actions;

        public void Enable() => m_Actions.ForEach(a => a.Enable());

        public void Disable() => m_Actions.ForEach(a => a.Disable());

        /// <summary>By name (any case) or id.</summary>
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            // Ids are compared as exact text, so a braced or differently cased id misses here,
            // unlike the package.
            foreach (InputAction a in m_Actions)
                if (string.Equals(a.name, actionNameOrId, StringComparison.OrdinalIgnoreCase) || a.m_Id == actionNameOrId)
                    return a;
            if (throwIfNotFound)
                throw new ArgumentException($"No action '{actionNameOrId}' in map '{m_Name}'", nameof(actionNameOrId));
            return null;
        }

        public override string ToString() => m_Asset != null ? m_Asset.name + ":" + m_Name : m_Name;
    }
}
