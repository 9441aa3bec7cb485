// Stand-in for GraphProcessor.NodeProvider (GraphProcessor plug-in, editor side): finds the node types offered by [NodeMenuItem] and the view class made for each node type by [NodeCustomEditor].
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEditor;

namespace GraphProcessor
{
    public static class NodeProvider
    {
        /// <summary>Menu path and node type of every concrete node with a [NodeMenuItem].</summary>
        public static IEnumerable<KeyValuePair<string, Type>> GetNodeMenuEntries()
        {
            foreach (var type in TypeCache.GetTypesWithAttribute<NodeMenuItemAttribute>())
            {
                if (type.IsAbstract || !type.IsSubclassOf(typeof(BaseNode)))
                    continue;
                foreach (var attribute in type.GetCustomAttributes<NodeMenuItemAttribute>(false))
                    yield return new KeyValuePair<string, Type>(attribute.menuTitle ?? type.Name, type);
            }
        }

        /// <summary>The view made for the node type or the nearest of its base types; null when there is none.</summary>
        public static Type GetNodeViewTypeFromType(Type nodeType)
        {
            var views = TypeCache.GetTypesWithAttribute<NodeCustomEditorAttribute>();
            for (var t = nodeType; t != null && t != typeof(object); t = t.BaseType)
                foreach (var view in views)
                    if (!view.IsAbstract && view.GetCustomAttribute<NodeCustomEditorAttribute>().nodeType == t)
                        return view;
            return null;
        }
    }
}
