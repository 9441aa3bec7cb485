// Stand-in for InputSystem (Input System package): the system's settings and its processor registry (processors are registered by name, the stand-in applies none).
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public static class InputSystem
    {
        private static InputSettings s_Settings;

        internal static readonly Dictionary<string, Type> s_Processors = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);

        public static InputSettings settings
        {
            get => s_Settings ??= ScriptableObject.CreateInstance<InputSettings>();
            set => s_Settings = value;
        }

        /// <summary>Registers under the type's name without a "Processor" ending, as bindings name it.</summary>
        public static void RegisterProcessor<T>(string name = null)
        {
            name ??= typeof(T).Name.EndsWith("Processor") ? typeof(T).Name.Substring(0, typeof(T).Name.Length - "Processor".Length) : typeof(T).Name;
            s_Processors[name] = typeof(T);
        }
    }
}
