// Stand-in for Unity.Entities.World (entities): plain; the default world runs no systems, and disposing it
// leaves no default world.
using System;

namespace Unity.Entities
{
    public class World : IDisposable
    {
        public static World DefaultGameObjectInjectionWorld { get; set; } = new World();

        public void Dispose()
        {
            if (DefaultGameObjectInjectionWorld == this) DefaultGameObjectInjectionWorld = null;
        }
    }
}
