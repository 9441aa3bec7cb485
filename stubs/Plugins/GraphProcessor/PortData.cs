// Stand-in for GraphProcessor.PortData (GraphProcessor plug-in): plain description of one port (identifier, shown name and type, whether it takes several edges).
using System;

namespace GraphProcessor
{
    public class PortData
    {
        public string identifier;
        public string displayName;
        public Type displayType;
        public bool acceptMultipleEdges;
    }
}
