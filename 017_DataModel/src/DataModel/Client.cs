using System;

namespace DataModel
{
    /// <summary>
    /// A board-local client slot. Ids 0 to 15 index the per-client tables (histories, clipboards,
    /// zone asset data); Null uses byte.MaxValue, which indexes none of them.
    /// </summary>
    public readonly struct Client : IEquatable<Client>
    {
        public static readonly Client Null = new Client(byte.MaxValue);

        public readonly byte Id;

        public Client(byte id)
        {
            Id = id;
        }

        public bool IsNull => Id == byte.MaxValue;

        public bool Equals(Client other) => Id == other.Id;

        public override bool Equals(object obj) => obj is Client other && Equals(other);

        public override int GetHashCode() => Id;

        public static bool operator ==(Client a, Client b) => a.Id == b.Id;

        public static bool operator !=(Client a, Client b) => a.Id != b.Id;

        public override string ToString() => IsNull ? "Client(Null)" : $"Client({Id})";
    }
}
