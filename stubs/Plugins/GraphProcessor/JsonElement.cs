// Stand-in for GraphProcessor.JsonElement (GraphProcessor plug-in): plain; a serialized object's type name and its JSON.
using System;

namespace GraphProcessor
{
    [Serializable]
    public struct JsonElement
    {
        public string type;
        public string jsonDatas;
    }
}
