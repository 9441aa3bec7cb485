// Stand-in for GraphProcessor.JsonSerializer (GraphProcessor plug-in): writes an object as JSON through the JsonUtility stand-in, with its type name.
using UnityEngine;

namespace GraphProcessor
{
    public static class JsonSerializer
    {
        public static JsonElement Serialize(object obj)
        {
            return new JsonElement
            {
                type = obj.GetType().AssemblyQualifiedName,
                jsonDatas = JsonUtility.ToJson(obj),
            };
        }
    }
}
