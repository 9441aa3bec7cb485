/*
 * A mutable counterpart of Marker whose fields can be refreshed in place from a Marker while its
 * id stays fixed. It uses the same bookmark rule as Marker, and ToUrl builds a goto-bookmark link
 * from the id.
 */
using static BrSerialize;
using Bounce.Unmanaged;
using DataModel;
using GarteTro;

using static LocalConnectionManager;
using Unity.Mathematics;

public class MarkerBlock
{
    public readonly MarkerGuid Id;
    public float3 Position;
    public float Height;
    public string Name;
    public string Link;

    public bool GetIsBookmark()
    {
        return !string.IsNullOrWhiteSpace(Name);
    }

    /// <summary>
    /// Copies the id first through the other constructor, then every other field through Update.
    /// </summary>
    public MarkerBlock(Marker marker) : this(marker.Id)
    {
        Update(marker);
    }

    public MarkerBlock(MarkerGuid id)
    {
        Id = id;
    }

    /// <summary>
    /// Overwrites every field except Id, which is readonly.
    /// </summary>
    public void Update(Marker marker)
    {
        Position = marker.Position;
        Height = marker.Height;
        Name = marker.Name;
        Link = marker.Link;
    }

    public string ToUrl()
    {
        // The link depends only on Id, so renaming or moving the marker leaves its URL the same.
        return MakeGotoBookmarkLink(Id);
    }
}
