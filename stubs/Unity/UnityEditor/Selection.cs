// Stand-in for UnityEditor.Selection (editor API): keeps the selected objects.
using System;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    public sealed class Selection
    {
        static Object[] s_Objects = Array.Empty<Object>();

        public static Object activeObject
        {
            get => s_Objects.Length > 0 ? s_Objects[0] : null;
            set => s_Objects = value == null ? Array.Empty<Object>() : new[] { value };
        }

        /// <summary>The transform of the first selected scene object; setting it selects its GameObject.</summary>
        public static Transform activeTransform
        {
            get => (activeObject as GameObject)?.transform ?? activeObject as Transform;
            set => activeObject = value == null ? null : value.gameObject;
        }

        /// <summary>The transforms of the selected scene objects.</summary>
        public static Transform[] transforms => s_Objects.OfType<GameObject>().Select(go => go.transform).ToArray();
    }
}
