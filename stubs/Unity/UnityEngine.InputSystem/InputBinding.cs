// Stand-in for InputBinding (Input System package): a binding of an action to a control path, with the override path that rebinding gives it.
using System;

namespace UnityEngine.InputSystem
{
    [Serializable]
    public struct InputBinding
    {
        [Flags]
        public enum DisplayStringOptions
        {
            DontUseShortDisplayNames = 1 << 0,
            DontOmitDevice = 1 << 1,
            DontIncludeInteractions = 1 << 2,
            IgnoreBindingOverrides = 1 << 3
        }

        public string name { get; set; }
        public string id { get; set; }
        public string path { get; set; }
        public string overridePath { get; set; }
        public string interactions { get; set; }
        public string processors { get; set; }
        public string groups { get; set; }
        public string action { get; set; }
        public bool isComposite { get; set; }
        public bool isPartOfComposite { get; set; }

        /// <summary>The override path when there is one, else the path.</summary>
        public string effectivePath => string.IsNullOrEmpty(overridePath) ? path : overridePath;

        public override string ToString() => $"{action}:{effectivePath}";
    }
}
