/*
 * Holds a board's identity, its campaign, name, description and version, plus a lowercase copy of
 * the name. It writes these to a binary stream for sync and reads them back. Both guids go first
 * as raw bytes, then the two nullable strings, then the version. DeserializeFromSync reads the
 * fields in that same order.
 */
using System;
using System.IO;
using Bounce.Unmanaged;
using UnityEngine.Assertions;

public readonly struct BoardInfo
{
    public const int CURRENT_VERSION = 1;
    public readonly BoardGuid Id;

    public bool IsValid => Id != BoardGuid.Empty;
    public readonly CampaignGuid CampaignId;
    public readonly string BoardName;
    public readonly string BoardNameLowerCase;
    public readonly string Description;
    public readonly int Version;

    public BoardInfo(BoardGuid id, CampaignGuid campaignId, string boardName, string description, int version)
    {
        Id = id;
        CampaignId = campaignId;
        BoardName = boardName;
        // The lowercase name is computed once at construction, and a null name stays null instead
        // of throwing.
        BoardNameLowerCase = boardName?.ToLowerInvariant();
        Description = description;
        Version = version;
    }

    public static void SerializeForSync(BinaryWriter bw, BoardInfo info)
    {
        bw.Write(info.Id.UnmanagedToByteArray());
        bw.Write(info.CampaignId.UnmanagedToByteArray());
        bw.WriteNullable(info.BoardName);
        bw.WriteNullable(info.Description);
        bw.Write(info.Version);
    }

    public static unsafe BoardInfo DeserializeFromSync(BinaryReader br)
    {
        // Each guid is read as a fixed block of sizeof(BoardGuid) or sizeof(CampaignGuid) bytes
        // and then converted.
        var id = br.ReadBytes(sizeof(BoardGuid)).ByteArrayToUnmanaged<BoardGuid>();
        var cid = br.ReadBytes(sizeof(CampaignGuid)).ByteArrayToUnmanaged<CampaignGuid>();
        var name = br.ReadNullableString();
        var desc = br.ReadNullableString();
        var version = br.ReadInt32();
        return new BoardInfo(id, cid, name, desc, version);
    }
}
