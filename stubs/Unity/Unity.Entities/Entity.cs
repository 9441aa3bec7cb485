// Stand-in for Unity.Entities.Entity (Entities package): plain; an index and a version, eight bytes as the engine's.
using System;

namespace Unity.Entities
{
    public struct Entity : IEquatable<Entity>
    {
        public int Index;
        public int Version;

        public bool Equals(Entity other) => Index == other.Index && Version == other.Version;
        public override bool Equals(object obj) => obj is Entity other && Equals(other);
        public override int GetHashCode() => Index;
    }
}
