/*
 * Holds the current state of one unique creature: its CreatureDataV2, owner list, board and the
 * time it joined that board. Instances are built from Api4 or Api5 payloads, and each Update
 * overload then patches only the fields carried by one kind of change message. Owner changes
 * replace the Owners array with a new one instead of editing it, so code holding the old array
 * does not see the change. The static helpers convert colour lists, resize stat maximum arrays and
 * find owners.
 */
using Bounce.ManagedCollections;
using Bounce.Mathematics;
using Bounce.Unmanaged;
using GarteTro;
using DataModel;
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class UniqueCreatureInfo
{
    public CreatureDataV2 Data;
    /// <summary>
    /// Only the owner-added update checks for duplicates; arrays passed in by callers are taken as
    /// given.
    /// </summary>
    public PlayerGuid[] Owners; 
    public bool IsUnique => Data.IsUnique;
    public BoardGuid BoardId;
    /// <summary>
    /// Left at DateTime.MinValue when the payload's string fails to parse.
    /// </summary>
    public DateTime DatetimeJoinedBoard;
    public UniqueCreatureInfo(CreatureDataV2 data, PlayerGuid[] owners)
    {
        Data = data;
        Owners = owners;
    }
    /// <summary>
    /// The Api4 payload carries no link, so the last two CreatureDataV2 arguments are null; the
    /// rotation arrives as a quaternion and is stored as Euler degrees in bam3 form.
    /// </summary>
    public UniqueCreatureInfo(Api4UniqueCreature src)
    {
        Data = new CreatureDataV2(src.MorphAssetIds,
                                       src.ActiveMorphIndex,
                                       new CreatureGuid(src.CreatureId),
                                       src.Location.Position,
                                       bam3.FromEulerDegrees(((Quaternion)src.Location.Rotation).eulerAngles),
                                       new CreatureDataV2.ScalesPack(src.PackedScales),
                                       src.Alias, // alias
                                       new CreatureColorIndex(src.Colors.TintIndex0), // color indices start
                                       new CreatureColorIndex(src.Colors.TintIndex1),
                                       new CreatureColorIndex(src.Colors.TintIndex2),
                                       new CreatureColorIndex(src.Colors.TintIndex3),
                                       new CreatureColorIndex(src.Colors.TintIndex4),
                                       new CreatureColorIndex(src.Colors.TintIndex5),
                                       new CreatureColorIndex(src.Colors.ChatColorIndex),
                                       new CreatureColorIndex(src.Colors.BaseColorIndex),  // color indices end. 
                                       Color888.FromInt(src.Colors.Color),
                                       (CreatureStat)src.Stats.Hp,
                                       (CreatureStat)src.Stats.Stat0,
                                       (CreatureStat)src.Stats.Stat1,
                                       (CreatureStat)src.Stats.Stat2, // stats
                                       (CreatureStat)src.Stats.Stat3,
                                       (CreatureStat)src.Stats.Stat4,
                                       (CreatureStat)src.Stats.Stat5,
                                       (CreatureStat)src.Stats.Stat6,
                                       (CreatureStat)src.Stats.Stat7,
                                       src.TorchState,  // torch state
                                       new UniqueCreatureGuid(src.CreatureId),
                                       src.ExplicitlyHidden, // hide state - is explicitly hidden
                                       src.Flying,  // move state - is flying
                                       src.EmoteOverrides.MapArray(x => (EmoteSlotOverride)x),  // emote overrides
                                       null,
                                       null);

        BoardId = new BoardGuid(src.Location.BoardId);

        // TryParse with a null provider uses the current culture, and AdjustToUniversal returns
        // the time in UTC; a failed parse is not reported, unlike ParseDateTime, which throws.
        DateTime.TryParse(src.DatetimeJoinedBoard, null, DateTimeStyles.AdjustToUniversal, out DatetimeJoinedBoard);
        Owners = src.Owners.MapArray(x => new PlayerGuid(x));
    }
    /// <summary>
    /// Same mapping as the Api4 constructor except that the link is taken from the payload.
    /// </summary>
    public UniqueCreatureInfo(Api5UniqueCreature src)
    {
        Data = new CreatureDataV2(src.MorphAssetIds,
                                       src.ActiveMorphIndex,
                                       new CreatureGuid(src.CreatureId),
                                       src.Location.Position,
                                       bam3.FromEulerDegrees(((Quaternion)src.Location.Rotation).eulerAngles),
                                       new CreatureDataV2.ScalesPack(src.PackedScales),
                                       src.Alias, // alias
                                       new CreatureColorIndex(src.Colors.TintIndex0), // color indices start
                                       new CreatureColorIndex(src.Colors.TintIndex1),
                                       new CreatureColorIndex(src.Colors.TintIndex2),
                                       new CreatureColorIndex(src.Colors.TintIndex3),
                                       new CreatureColorIndex(src.Colors.TintIndex4),
                                       new CreatureColorIndex(src.Colors.TintIndex5),
                                       new CreatureColorIndex(src.Colors.ChatColorIndex),
                                       new CreatureColorIndex(src.Colors.BaseColorIndex),  // color indices end. 
                                       Color888.FromInt(src.Colors.Color),
                                       (CreatureStat)src.Stats.Hp,
                                       (CreatureStat)src.Stats.Stat0,
                                       (CreatureStat)src.Stats.Stat1,
                                       (CreatureStat)src.Stats.Stat2, // stats
                                       (CreatureStat)src.Stats.Stat3,
                                       (CreatureStat)src.Stats.Stat4,
                                       (CreatureStat)src.Stats.Stat5,
                                       (CreatureStat)src.Stats.Stat6,
                                       (CreatureStat)src.Stats.Stat7,
                                       src.TorchState,  // torch state
                                       new UniqueCreatureGuid(src.CreatureId),
                                       src.ExplicitlyHidden, // hide state - is explicitly hidden
                                       src.Flying,  // move state - is flying
                                       src.EmoteOverrides.MapArray(x => (EmoteSlotOverride)x),  // emote overrides
                                       null,
                                       src.Link);

        BoardId = new BoardGuid(src.Location.BoardId);

        DateTime.TryParse(src.DatetimeJoinedBoard, null, DateTimeStyles.AdjustToUniversal, out DatetimeJoinedBoard);
        Owners = src.Owners.MapArray(x => new PlayerGuid(x));
    }
    /// <summary>
    /// Reads the ints as r, g, b triples on a 0..255 scale; one or two trailing ints are ignored.
    /// Example: [255, 0, 128, 7] gives one colour (1, 0, 0.502) and drops the 7.
    /// </summary>
    public static Color[] ListIntToColors(int[] colors)
    {
        var res = new Color[colors.Length / 3];
        for (var i = 0; i + 2 < colors.Length; i += 3)
            res[i / 3] = new Color(colors[i] / 255.0f, colors[i + 1] / 255.0f, colors[i + 2] / 255.0f);
        return res;
    }
    /// <summary>
    /// Inverse of ListIntToColors with alpha dropped; the cast truncates, so a channel of 0.5
    /// becomes 127, not 128. A null array gives an empty one.
    /// </summary>
    public static int[] ColorsToListOfInts(Color[] colors)
    {
        if (colors == null)
            return new int[0];
        var res = new int[colors.Length * 3];
        for (var i = 0; i < colors.Length; ++i)
        {
            res[i * 3] = (int)(colors[i].r * 255.0f);
            res[i * 3 + 1] = (int)(colors[i].g * 255.0f);
            res[i * 3 + 2] = (int)(colors[i].b * 255.0f);
        }
        return res;
    }

    /// <summary>
    /// Throws with the raw string in the message when parsing fails.
    /// </summary>
    static DateTime ParseDateTime(string dtStr)
    {
        if (!DateTime.TryParse(dtStr, null,
                DateTimeStyles.AdjustToUniversal,
                out var dt))
        {
            throw new Exception("UniqueCreatureInfo: Failed to parse >" + dtStr + "<");
        }
        return dt;
    }

    /// <summary>
    /// Makes the maximums array the same length as the stats array, cutting extra entries or
    /// padding missing ones with 10. Example: three stats and maximums [5] give [5, 10, 10]. When
    /// the lengths already match, the same array instance is returned.
    /// </summary>
    static float[] FixupMaximums(float[] stats, float[] statsMax)
    {
        if (statsMax.Length > stats.Length)
        {
            var replacement = new float[stats.Length];
            Array.Copy(statsMax, replacement, stats.Length);
            statsMax = replacement;
        }
        else if (statsMax.Length < stats.Length)
        {
            var replacement = new float[stats.Length];
            Array.Copy(statsMax, replacement, statsMax.Length);
            for (var i = statsMax.Length; i < stats.Length; ++i)
                replacement[i] = 10.0f;
            statsMax = replacement;
        }
        return statsMax;
    }

    /// <summary>
    /// Returns the index of the first matching owner, or -1 when absent.
    /// </summary>
    static int OwnerIndex(PlayerGuid[] owners, PlayerGuid ownerId)
    {
        var n = owners.Length;
        for (var i = 0; i < n; ++i)
            if (owners[i] == ownerId)
                return i;
        return -1;
    }

    public static UniqueCreatureInfo ToUniqueCreatureInfo(Api4UniqueCreature unique) => new UniqueCreatureInfo(unique);
    public static UniqueCreatureInfo ToUniqueCreatureInfo(Api5UniqueCreature unique) => new UniqueCreatureInfo(unique);
    /// <summary>
    /// Capacity is raised to at least src.Count before adding, to cut reallocations.
    /// </summary>
    public static void AppendUniqueCreatures(List<Api5UniqueCreature> src, List<UniqueCreatureInfo> dst)
    {
        var n = src.Count;
        if (dst.Capacity < n) dst.Capacity = n;
        for (var i = 0; i < n; ++i)
            dst.Add(ToUniqueCreatureInfo(src[i]));
    }
    /// <summary>
    /// Only colour fields change; every other part of Data is left as it was.
    /// </summary>
    public void Update(Api4UniqueCreatureColorsUpdated unique)
    {
        var colors = unique.Colors;
        Data.Color = Color888.FromInt(colors.Color);
        Data.TintIndex0 = new CreatureColorIndex(colors.TintIndex0);
        Data.TintIndex1 = new CreatureColorIndex(colors.TintIndex1);
        Data.TintIndex2 = new CreatureColorIndex(colors.TintIndex2);
        Data.TintIndex3 = new CreatureColorIndex(colors.TintIndex3);
        Data.TintIndex4 = new CreatureColorIndex(colors.TintIndex4);
        Data.TintIndex5 = new CreatureColorIndex(colors.TintIndex5);
        Data.BaseColorIndex = new CreatureColorIndex(colors.BaseColorIndex);
        Data.ChatColorIndex = new CreatureColorIndex(colors.ChatColorIndex);
    }
    /// <summary>
    /// A location change can move the creature to another board, so BoardId is refreshed together
    /// with position and rotation.
    /// </summary>
    public void Update(Api4UniqueCreatureLocationUpdated unique)
    {
        var location = unique.Location;
        Data.Position = location.Position;
        Data.Rotation = bam3.FromEulerDegrees(((Quaternion)location.Rotation).eulerAngles);
        
        BoardId = new BoardGuid(location.BoardId);
    }
    public void Update(Api4UniqueCreatureStatsUpdated unique)
    {
        var stats = unique.Stats;
        Data.Hp = (CreatureStat) stats.Hp;
        Data.Stat0 = (CreatureStat) stats.Stat0;
        Data.Stat1 = (CreatureStat) stats.Stat1;
        Data.Stat2 = (CreatureStat) stats.Stat2;
        Data.Stat3 = (CreatureStat) stats.Stat3;
        Data.Stat4 = (CreatureStat) stats.Stat4;
        Data.Stat5 = (CreatureStat) stats.Stat5;
        Data.Stat6 = (CreatureStat) stats.Stat6;
        Data.Stat7 = (CreatureStat) stats.Stat7;
    }
    public void Update(Api4UniqueCreatureNameUpdated unique) => Data.Alias = unique.Name;
    public void Update(Api4UniqueCreatureHideStateUpdated unique) => Data.ExplicitlyHidden = unique.HideState;
    public void Update(Api4UniqueCreatureTorchStateUpdated unique) => Data.TorchState = unique.TorchState;
    public void Update(Api4UniqueCreatureMoveStateUpdated unique) => Data.Flying = unique.Flying;
    public void Update(Api4UniqueCreatureMorphAssetsUpdated unique) => Data.BoardAssetIds = unique.MorphAssetIds; 
    public void Update(Api4UniqueCreatureScalesUpdated unique) => Data.PackedScales = new CreatureDataV2.ScalesPack(unique.PackedScales);
    public void Update(Api4UniqueCreatureEmoteOverridesUpdated unique) => Data.EmoteSlotOverrides = unique.EmoteOverrides.MapArray(x => (EmoteSlotOverride)x);
    public void Update(Api4UniqueCreatureActiveMorphUpdated unique) => Data.ActiveMorphIndex = unique.ActiveMorphIndex;
    public void Update(Api5UniqueCreatureLinkUpdated unique) => Data.Link = unique.Link;
    /// <summary>
    /// An id already in the list is ignored; a new one is appended at the end.
    /// </summary>
    public void Update(Api5UniqueCreatureOwnerAdded unique)
    {
        var userId = new PlayerGuid(unique.UserId);
        if (OwnerIndex(Owners, userId) == -1)
        {
            var prevLength = Owners.Length;
            var replacement = new PlayerGuid[prevLength + 1];
            Array.Copy(Owners, replacement, prevLength);
            replacement[prevLength] = userId;
            Owners = replacement;
        }
    }
    /// <summary>
    /// An unknown id is ignored. Example: owners [A, B, C] with B removed: index 1, new length 2, A
    /// is copied, then the one entry after B, giving [A, C]. Removing the only owner leaves an
    /// empty array.
    /// </summary>
    public void Update(Api5UniqueCreatureOwnerRemoved unique)
    {
        var removedId = new PlayerGuid(unique.UserId);
        var removedIndex = OwnerIndex(Owners, removedId);
        if (removedIndex != -1)
        {
            var prevLength = Owners.Length;
            var newLength = prevLength - 1;
            var replacement = new PlayerGuid[newLength];
            if (0 != newLength)
            {
                if (0 != removedIndex)
                    Array.Copy(Owners, replacement, removedIndex);
                // Number of entries after the removed one, shifted down by one place.
                var lengthRemaining = newLength - removedIndex;
                if (0 != lengthRemaining)
                    Array.Copy(Owners, removedIndex + 1, replacement, removedIndex, lengthRemaining);
            }
            Owners = replacement;
        }
    }
}
