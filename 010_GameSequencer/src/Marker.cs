/*
 * Defines the immutable, serializable marker record: an id, a position, a height, an optional name
 * and an optional link. Changes are made by cloning with one field replaced. The binary form
 * writes the fields in a fixed order, and Deserialize reads them back in the same order. A named
 * marker is treated as a bookmark.
 */
using Bounce.ManagedCollections;
using Bounce.Mathematics;
using Bounce.Unmanaged;
using GarteTro;
using Unity.Mathematics;
using UnityEngine;

[System.Serializable]
public readonly struct Marker : IBrSerializable
{
    public readonly MarkerGuid Id;
    public readonly float3 Position;
    public readonly float Height;
    public readonly string Name;
    public readonly string Link;
    /// <summary>
    /// True for every marker built with the constructor and false only for default(Marker). It is
    /// not serialized, because Deserialize goes through the constructor and gets true.
    /// </summary>
    public readonly bool IsCreated;

    // Common properties that can be used to differentiate its type of marker content
    public bool HasLink => Link != null;

    public Marker(MarkerGuid id, float3 position, float height, string name, string link)
    {
        Id = id;
        Position = position;
        Height = height;
        Name = name;
        Link = link;
        IsCreated = true;
    }

    public Marker CloneWithNewName(string name)
    {
        return new Marker(Id, Position, Height, name, Link);
    }

    public Marker CloneWithNewLink(string link)
    {
        return new Marker(Id, Position, Height, Name, link);
    }

    #region Serialization

    public void Serialize(BrSerialize.Writer writer)
    {
        // Write order is Id, Position, Height, Name, Link. Deserialize must read in this same
        // order.
        writer.Write(Id);
        writer.Write(Position);
        writer.Write(Height);
        writer.WriteString(Name);
        writer.WriteString(Link);
    }

    public static void Deserialize(BrSerialize.Reader reader, out Marker val)
    {
        reader.Read(out MarkerGuid id);
        reader.Read(out float3 position);
        reader.Read(out float height);
        reader.ReadString(out string name);
        reader.ReadString(out string link);

        val = new Marker(id, position, height, name, link);
    }

    public bool GetIsBookmark()
    {
        // A name that is empty or only whitespace, such as "  ", does not make a bookmark.
        return !string.IsNullOrWhiteSpace(Name);
    }
    #endregion
}
