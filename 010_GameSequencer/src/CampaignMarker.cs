/*
 * Wraps a board's Marker in an immutable value that also carries the board id, a lower-cased name
 * and a bookmark flag, all fixed when the value is built. Values come from API bookmark records,
 * either one at a time or appended in bulk to a BList. Renaming or relinking builds a fresh value,
 * so the derived fields never go stale. The comparer orders markers by their lower-cased names.
 */
using Bounce.ManagedCollections;
using Bounce.Mathematics;
using Bounce.Unmanaged;
using GarteTro;
using System.Collections.Generic;
using Unity.Mathematics;

/// <summary>
/// Readonly representation of a Marker, with custom comparer
/// </summary>
public readonly partial struct CampaignMarker
{
    /// <summary>
    /// Board the marker belongs to. Marker itself does not hold it, so it is kept next to the
    /// wrapped data.
    /// </summary>
    public readonly BoardGuid BoardId;
    readonly Marker _data;

    public readonly bool IsBookmark;

    #region Accessors
    public MarkerGuid Id => _data.Id;
    public float3 Position => _data.Position;
    public float Height => _data.Height;
    public string Name => _data.Name;
    public string Link => _data.Link;

    /// <summary>
    /// Worked out once in the constructor so sorting does not lower-case names on every compare. It
    /// is null when Name is null.
    /// </summary>
    public readonly string NameLowerCase;

    /// <summary>
    /// A default-constructed CampaignMarker has a default Id, so this tells real entries apart from
    /// empty slots.
    /// </summary>
    public bool IsValid => _data.Id != default;
    #endregion

    CampaignMarker(BoardGuid boardId, Marker marker)
    {
        BoardId = boardId;
        _data = marker;
        NameLowerCase = _data.Name?.ToLowerInvariant();
        // Stored instead of computed because it depends only on Name, and Name cannot change on
        // this readonly value.
        IsBookmark = marker.GetIsBookmark();
    }

    public CampaignMarker CloneWithNewName(string name)
    {
        // Goes back through the constructor, so NameLowerCase and IsBookmark are worked out again
        // for the new name.
        return new CampaignMarker(BoardId, _data.CloneWithNewName(name));
    }

    public CampaignMarker CloneWithNewLink(string link)
    {
        return new CampaignMarker(BoardId, _data.CloneWithNewLink(link));
    }

    #region Conversion

    public static CampaignMarker ToCampaignMarker(Api5Bookmark bookmark)
    {
        // The bookmark's Alias becomes the marker's Name, so it also drives IsBookmark and the
        // sort order.
        return new CampaignMarker(new BoardGuid(bookmark.BoardId), new Marker(new MarkerGuid(bookmark.Id), bookmark.Position, bookmark.Height, bookmark.Alias, bookmark.Link));
    }

    public static void ConvertAndAppendToCollection(List<Api5Bookmark> src, BList<CampaignMarker> dst)
    {
        var count = src.Count;
        // Raises capacity to at least the source count before the loop, so the list does not grow
        // step by step while adding.
        if (dst.Capacity < count)
            dst.Capacity = count;
        for (var i = 0; i < count; ++i)
        {
            dst.Add(ToCampaignMarker(src[i]));
        }
    }

    public static explicit operator Marker(CampaignMarker campaignMarker)
    {
        // Hands back the wrapped Marker, for code that works with the plain struct.
        return campaignMarker._data;
    }
    #endregion

    #region Comparer

    /// <summary>
    /// Markers sort by name, case-insensitively (the lower-case name the search also uses); a
    /// marker without a name comes first.
    /// </summary>
    public static int CompareCampaignMarkers(CampaignMarker x, CampaignMarker y)
    {
        // Ordinal comparison of invariant lower-cased names. For example, "Bob" and "alice"
        // compare as "bob" against "alice", so alice sorts first. CompareOrdinal ranks a null
        // string below any other string.
        return string.CompareOrdinal(x.NameLowerCase, y.NameLowerCase);
    }

    public class Comparer : IComparer<CampaignMarker>
    {
        public int Compare(CampaignMarker x, CampaignMarker y)
        {
            return CampaignMarker.CompareCampaignMarkers(x, y);
        }
    }

    #endregion
}
