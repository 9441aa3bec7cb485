using System;
using System.Collections.Generic;
using Bounce.BlobAssets;
using Bounce.TaleSpire.AssetManagement;
using Bounce.Unmanaged;
using UnityEngine;

/// <summary>
/// The browsable index of the asset database: one entry per placeable in Placeables and per creature in
/// Creatures, carrying the name, description, group, tags and kind its blob holds, filed by kind and then by group name for
/// the library and search panels. Entries are made once per id and kept, so the same id always
/// gives the same entry; the groups are rebuilt whenever Placeables or Creatures has changed size.
/// </summary>
public static partial class AssetDb
{
    public class DbEntry
    {
        public enum EntryKind
        {
            Tile,
            Prop,
            Creature,
        }

        /// <summary>
        /// The kind names in the kinds' order, so a name's index casts back to its kind.
        /// </summary>
        public static readonly List<string> EntryKindNames = new List<string>(Enum.GetNames(typeof(EntryKind)));

        public readonly NGuid Id;
        public readonly EntryKind Kind;
        public readonly string Name;
        public readonly string Description;
        public readonly string Group;
        public readonly string[] Tags;
        public readonly bool IsDeprecated;
        public readonly string GroupTagName;
        public readonly int GroupTagOrder;
        public Sprite Icon;

        public DbEntry(NGuid id, EntryKind kind, string name, string description, string group, string[] tags, bool isDeprecated, string groupTagName, int groupTagOrder)
        {
            GroupTagName = groupTagName;
            GroupTagOrder = groupTagOrder;
            Id = id;
            Kind = kind;
            Name = name;
            Description = description;
            Group = group;
            Tags = tags;
            IsDeprecated = isDeprecated;
        }
    }

    public class DbGroup
    {
        public readonly string Name;
        public readonly List<DbEntry> Entries = new List<DbEntry>();

        public DbGroup(string name)
        {
            Name = name;
        }
    }

    /// <summary>
    /// Hands out the icon textures the database asks for by name.
    /// </summary>
    public abstract class IconProvider
    {
        public abstract Texture2D GetIcon(string name);
    }

    private static readonly Dictionary<NGuid, DbEntry> _indexEntries = new Dictionary<NGuid, DbEntry>();
    private static readonly Dictionary<DbEntry.EntryKind, List<string>> _tagsByKind = new Dictionary<DbEntry.EntryKind, List<string>>();
    private static (DbEntry.EntryKind, List<DbGroup>)[] _allGroups;
    private static int _indexedPlaceableCount = -1;

    /// <summary>
    /// The id must be indexed; an unknown id throws, as GetPlaceableData does.
    /// </summary>
    public static DbEntry GetIndexData(NGuid id)
    {
        EnsureIndex();
        return _indexEntries[id];
    }

    public static bool TryGetIndexData(NGuid id, out DbEntry entry)
    {
        EnsureIndex();
        return _indexEntries.TryGetValue(id, out entry);
    }

    /// <summary>
    /// Every kind with its groups, in the kinds' order. The lists are the index's own.
    /// </summary>
    public static (DbEntry.EntryKind, List<DbGroup>)[] GetAllGroups()
    {
        EnsureIndex();
        return _allGroups;
    }

    public static List<DbGroup> GetGroupsByKind(DbEntry.EntryKind kind)
    {
        EnsureIndex();
        return _allGroups[(int)kind].Item2;
    }

    /// <summary>
    /// False when no entry of the kind has a tag.
    /// </summary>
    public static bool TryGetTagsByKind(DbEntry.EntryKind kind, out IReadOnlyList<string> tags)
    {
        EnsureIndex();
        bool found = _tagsByKind.TryGetValue(kind, out var list) && list.Count > 0;
        tags = found ? list : null;
        return found;
    }

    /// <summary>
    /// The tags of all the given kinds, each once, in a new list.
    /// </summary>
    public static List<string> GetTagsByKinds(DbEntry.EntryKind[] kinds)
    {
        EnsureIndex();
        var tags = new List<string>();
        foreach (var kind in kinds)
        {
            if (!_tagsByKind.TryGetValue(kind, out var list))
                continue;
            foreach (var tag in list)
            {
                if (!tags.Contains(tag))
                    tags.Add(tag);
            }
        }
        return tags;
    }

    private static void EnsureIndex()
    {
        int placeableCount = Placeables.Count() + Creatures.Count();
        if (_allGroups != null && placeableCount == _indexedPlaceableCount)
            return;
        _indexedPlaceableCount = placeableCount;

        foreach (var pair in Creatures)
        {
            if (_indexEntries.ContainsKey(pair.Key))
                continue;
            BlobView<CreatureData> view = pair.Value;
            ref CreatureData data = ref view.Value;
            var tags = new string[data.Tags.Length];
            for (int i = 0; i < tags.Length; i++)
                tags[i] = data.Tags[i].ToString();
            ref var groupTag = ref data.GroupTag.Value;
            _indexEntries.Add(pair.Key, new DbEntry(pair.Key, DbEntry.EntryKind.Creature, data.Name.ToString(), data.Description.ToString(), data.Group.ToString(), tags, data.IsDeprecated, groupTag.Name.GetString(), groupTag.Order));
        }

        foreach (var pair in Placeables)
        {
            if (_indexEntries.ContainsKey(pair.Key))
                continue;
            BlobView<PlaceableData> view = pair.Value;
            ref PlaceableData data = ref view.Value;
            // A placeable of another kind (the dummy of an id no pack has) is filed with the props.
            DbEntry.EntryKind kind = data.Kind == PlaceableKind.Tile ? DbEntry.EntryKind.Tile : DbEntry.EntryKind.Prop;
            var tags = new string[data.Tags.Length];
            for (int i = 0; i < tags.Length; i++)
                tags[i] = data.Tags[i].ToString();
            ref var groupTag = ref data.GroupTag.Value;
            _indexEntries.Add(pair.Key, new DbEntry(pair.Key, kind, data.Name.ToString(), data.Description.ToString(), data.Group.ToString(), tags, data.IsDeprecated, groupTag.Name.GetString(), groupTag.Order));
        }

        var kinds = (DbEntry.EntryKind[])Enum.GetValues(typeof(DbEntry.EntryKind));
        _allGroups = new (DbEntry.EntryKind, List<DbGroup>)[kinds.Length];
        _tagsByKind.Clear();
        for (int k = 0; k < kinds.Length; k++)
        {
            _allGroups[k] = (kinds[k], new List<DbGroup>());
            _tagsByKind[kinds[k]] = new List<string>();
        }

        foreach (var entry in _indexEntries.Values)
        {
            var groups = _allGroups[(int)entry.Kind].Item2;
            var group = groups.Find(g => g.Name == entry.Group);
            if (group == null)
            {
                group = new DbGroup(entry.Group);
                groups.Add(group);
            }
            group.Entries.Add(entry);

            var kindTags = _tagsByKind[entry.Kind];
            foreach (var tag in entry.Tags)
            {
                if (!kindTags.Contains(tag))
                    kindTags.Add(tag);
            }
        }
    }
}
