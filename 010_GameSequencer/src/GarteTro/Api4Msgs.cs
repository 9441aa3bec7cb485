/*
 * Defines the binary messages for API group 4, plus one group 3 list response, as classes and
 * structs that write fields into a NativeList<byte> and read them back from a NativeRefView<byte>.
 * There are three kinds of types: data structs and classes that both write and read; request
 * classes that only write; and response classes that only read. Update messages that implement
 * IWsMsg both write and read, and each holds a pool reference. Every Write starts with
 * WriteMsgId(4, n), and each n from 0 to 19 is used exactly once in this file. Every Read chains
 * Wrangle.Read calls with &&, advancing byteOffset field by field and stopping at the first
 * failure.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Security.Cryptography;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Bounce.Unmanaged;
using Unity.Mathematics;
using UnityEngine.Assertions;

using LitJson;


namespace GarteTro
{
    /// <summary>
    /// Response holding a list of campaign entries followed by a result code. It has no Write, so
    /// it is only ever decoded here.
    /// </summary>
    public class Api3CampaignList3Response:WsResponseMsg
    {
        public List<Api3CampaignInfo2> Campaigns;
        public int ResCode;

        /// <summary>
        /// Campaigns is decoded first. ResCode is read only if the list decoded, because &amp;&amp;
        /// short-circuits, and byteOffset ends just past ResCode on success.
        /// </summary>
        public override bool Read(Bounce.Unmanaged.NativeRefView<byte> data, ref int byteOffset)
        {
            return
             Wrangle.Read(data, ref byteOffset,out Campaigns)
            &&Wrangle.Read(data, ref byteOffset, out ResCode);
        }
    }

    /// <summary>
    /// Colour settings carried as nine values: two ushort indexes, one int, then six ushort tint
    /// indexes. Like every type here, its fields are declared and serialized in alphabetical order
    /// by name.
    /// </summary>
    public struct Api4CreatureColors:IWsData
    {
        public ushort BaseColorIndex;
        public ushort ChatColorIndex;
        public int Color;
        public ushort TintIndex0;
        public ushort TintIndex1;
        public ushort TintIndex2;
        public ushort TintIndex3;
        public ushort TintIndex4;
        public ushort TintIndex5;

        /// <summary>
        /// Appends each field in declaration order. Read consumes the same sequence, so any change
        /// to the order or to a field's type must be made in both methods, or every later field
        /// will be misread.
        /// </summary>
        public void Write(NativeList<byte> data)
        {
            data.Write(BaseColorIndex);
            data.Write(ChatColorIndex);
            data.Write(Color);
            data.Write(TintIndex0);
            data.Write(TintIndex1);
            data.Write(TintIndex2);
            data.Write(TintIndex3);
            data.Write(TintIndex4);
            data.Write(TintIndex5);
        }

        /// <summary>
        /// Returns false as soon as one field cannot be read. The fields after it are then not
        /// touched by this call, and byteOffset does not reach the end of the struct.
        /// </summary>
        public bool Read(Bounce.Unmanaged.NativeRefView<byte> data, ref int byteOffset)
        {
            return
             Wrangle.Read(data, ref byteOffset, out BaseColorIndex)
            &&Wrangle.Read(data, ref byteOffset, out ChatColorIndex)
            &&Wrangle.Read(data, ref byteOffset, out Color)
            &&Wrangle.Read(data, ref byteOffset, out TintIndex0)
            &&Wrangle.Read(data, ref byteOffset, out TintIndex1)
            &&Wrangle.Read(data, ref byteOffset, out TintIndex2)
            &&Wrangle.Read(data, ref byteOffset, out TintIndex3)
            &&Wrangle.Read(data, ref byteOffset, out TintIndex4)
            &&Wrangle.Read(data, ref byteOffset, out TintIndex5);
        }
    }

    /// <summary>
    /// Pairs an emote id with a slot index. On the wire the NGuid comes first and the ushort
    /// second.
    /// </summary>
    public struct Api4EmoteSlotOverride:IWsData
    {
        public NGuid EmoteId;
        public ushort SlotIndex;

        public void Write(NativeList<byte> data)
        {
            data.Write(EmoteId);
            data.Write(SlotIndex);
        }

        public bool Read(Bounce.Unmanaged.NativeRefView<byte> data, ref int byteOffset)
        {
            return
             Wrangle.Read(data, ref byteOffset, out EmoteId)
            &&Wrangle.Read(data, ref byteOffset, out SlotIndex);
        }
    }

    /// <summary>
    /// One stat as two floats, with Max written before Value.
    /// </summary>
    public struct Api4CreatureStat:IWsData
    {
        public float Max;
        public float Value;

        public void Write(NativeList<byte> data)
        {
            data.Write(Max);
            data.Write(Value);
        }

        public bool Read(Bounce.Unmanaged.NativeRefView<byte> data, ref int byteOffset)
        {
            return
             Wrangle.Read(data, ref byteOffset, out Max)
            &&Wrangle.Read(data, ref byteOffset, out Value);
        }
    }

    /// <summary>
    /// Nine stats written back to back, each expanding to its own Max and Value. The byte stream is
    /// therefore Hp.Max, Hp.Value, Stat0.Max, Stat0.Value, and so on through Stat7.Value, which
    /// makes eighteen floats in all.
    /// </summary>
    public struct Api4CreatureStats:IWsData
    {
        public Api4CreatureStat Hp;//index 0
        public Api4CreatureStat Stat0;//index 1
        public Api4CreatureStat Stat1;//index 2
        public Api4CreatureStat Stat2;//index 3
        public Api4CreatureStat Stat3;//index 4
        public Api4CreatureStat Stat4;//index 5
        public Api4CreatureStat Stat5;//index 6
        public Api4CreatureStat Stat6;//index 7
        public Api4CreatureStat Stat7;//index 8

        /// <summary>
        /// Each data.Write call here receives a nested Api4CreatureStat, so the stat's own field
        /// order (Max, then Value) decides the inner layout.
        /// </summary>
        public void Write(NativeList<byte> data)
        {
            data.Write(Hp);
            data.Write(Stat0);
            data.Write(Stat1);
            data.Write(Stat2);
            data.Write(Stat3);
            data.Write(Stat4);
            data.Write(Stat5);
            data.Write(Stat6);
            data.Write(Stat7);
        }

        /// <summary>
        /// A failure inside any nested stat stops the chain. For example, if Stat2 fails, Stat3
        /// through Stat7 are not read.
        /// </summary>
        public bool Read(Bounce.Unmanaged.NativeRefView<byte> data, ref int byteOffset)
        {
            return
             Wrangle.Read(data, ref byteOffset, out Hp)
            &&Wrangle.Read(data, ref byteOffset, out Stat0)
            &&Wrangle.Read(data, ref byteOffset, out Stat1)
            &&Wrangle.Read(data, ref byteOffset, out Stat2)
            &&Wrangle.Read(data, ref byteOffset, out Stat3)
            &&Wrangle.Read(data, ref byteOffset, out Stat4)
            &&Wrangle.Read(data, ref byteOffset, out Stat5)
            &&Wrangle.Read(data, ref byteOffset, out Stat6)
            &&Wrangle.Read(data, ref byteOffset, out Stat7);
        }
    }

    /// <summary>
    /// Places a creature by board id, then a float3 position, then a quaternion rotation, in that
    /// order on the wire.
    /// </summary>
    public struct Api4CreatureLocation:IWsData
    {
        public NGuid BoardId;
        public float3 Position;
        public quaternion Rotation;

        public void Write(NativeList<byte> data)
        {
            data.Write(BoardId);
            data.Write(Position);
            data.Write(Rotation);
        }

        public bool Read(Bounce.Unmanaged.NativeRefView<byte> data, ref int byteOffset)
        {
            return
             Wrangle.Read(data, ref byteOffset, out BoardId)
            &&Wrangle.Read(data, ref byteOffset, out Position)
            &&Wrangle.Read(data, ref byteOffset, out Rotation);
        }
    }

    /// <summary>
    /// News item as a class; the reference fields Body, Changes, DatetimeSubmitted and Title are
    /// written as they are. Read fills them through out arguments, so an existing instance is
    /// overwritten in place.
    /// </summary>
    public class Api4NewsEntry:IWsData
    {
        public string Body;
        public List<string> Changes;
        public string DatetimeSubmitted;
        public NGuid Id;
        public bool Published;
        public string Title;

        /// <summary>
        /// Fields go out alphabetically: body text, change list, submission timestamp string, id,
        /// published flag, then title.
        /// </summary>
        public void Write(NativeList<byte> data)
        {
            data.Write(Body);
            data.Write(Changes);
            data.Write(DatetimeSubmitted);
            data.Write(Id);
            data.Write(Published);
            data.Write(Title);
        }

        public bool Read(Bounce.Unmanaged.NativeRefView<byte> data, ref int byteOffset)
        {
            return
             Wrangle.Read(data, ref byteOffset, out Body)
            &&Wrangle.Read(data, ref byteOffset, out Changes)
            &&Wrangle.Read(data, ref byteOffset, out DatetimeSubmitted)
            &&Wrangle.Read(data, ref byteOffset, out Id)
            &&Wrangle.Read(data, ref byteOffset, out Published)
            &&Wrangle.Read(data, ref byteOffset, out Title);
        }
    }

    /// <summary>
    /// The largest record in this file. It composes the Colors, Location and Stats values with
    /// several NGuid arrays and strings, and it is carried whole by the add-creature request, the
    /// list response and the NewUniqueAdded message.
    /// </summary>
    public class Api4UniqueCreature:IWsData
    {
        public NGuid[] ActiveEmoteIds;
        public byte ActiveMorphIndex;
        public string Alias;
        public Api4CreatureColors Colors;
        public NGuid CreatureId;
        public string DatetimeJoinedBoard;
        public Api4EmoteSlotOverride[] EmoteOverrides;
        public bool ExplicitlyHidden;
        public bool Flying;
        public string Inventory;
        public Api4CreatureLocation Location;
        public NGuid[] MorphAssetIds;
        public NGuid[] Owners;
        public long PackedScales;
        public Api4CreatureStats Stats;
        public bool TorchState;

        /// <summary>
        /// Writes all sixteen fields in alphabetical order. The nested Colors, Location and Stats
        /// values expand inline at their positions, between the surrounding fields.
        /// </summary>
        public void Write(NativeList<byte> data)
        {
            data.Write(ActiveEmoteIds);
            data.Write(ActiveMorphIndex);
            // Alias is the only field here written with an extra argument. Read decodes Alias with
            // the plain overload and no matching argument.
            data.Write(Alias, 150);
            data.Write(Colors);
            data.Write(CreatureId);
            data.Write(DatetimeJoinedBoard);
            data.Write(EmoteOverrides);
            data.Write(ExplicitlyHidden);
            data.Write(Flying);
            data.Write(Inventory);
            data.Write(Location);
            data.Write(MorphAssetIds);
            data.Write(Owners);
            data.Write(PackedScales);
            data.Write(Stats);
            data.Write(TorchState);
        }

        /// <summary>
        /// Mirrors Write field for field. For example, if Colors fails to decode, the call returns
        /// false and the twelve fields from CreatureId onward are left as they were.
        /// </summary>
        public bool Read(Bounce.Unmanaged.NativeRefView<byte> data, ref int byteOffset)
        {
            return
             Wrangle.Read(data, ref byteOffset, out ActiveEmoteIds)
            &&Wrangle.Read(data, ref byteOffset, out ActiveMorphIndex)
            &&Wrangle.Read(data, ref byteOffset, out Alias)
            &&Wrangle.Read(data, ref byteOffset, out Colors)
            &&Wrangle.Read(data, ref byteOffset, out CreatureId)
            &&Wrangle.Read(data, ref byteOffset, out DatetimeJoinedBoard)
            &&Wrangle.Read(data, ref byteOffset, out EmoteOverrides)
            &&Wrangle.Read(data, ref byteOffset, out ExplicitlyHidden)
            &&Wrangle.Read(data, ref byteOffset, out Flying)
            &&Wrangle.Read(data, ref byteOffset, out Inventory)
            &&Wrangle.Read(data, ref byteOffset, out Location)
            &&Wrangle.Read(data, ref byteOffset, out MorphAssetIds)
            &&Wrangle.Read(data, ref byteOffset, out Owners)
            &&Wrangle.Read(data, ref byteOffset, out PackedScales)
            &&Wrangle.Read(data, ref byteOffset, out Stats)
            &&Wrangle.Read(data, ref byteOffset, out TorchState);
        }
    }

    /// <summary>
    /// Request carrying a board id, a campaign id and a message string under sub-id 0.
    /// </summary>
    public class Api4ReportErrorRequest:WsRequestMsg
    {
        public NGuid BoardId;
        public NGuid CampaignId;
        public string Msg;

        /// <summary>
        /// Only stores the three arguments; nothing is sent until Write is called.
        /// </summary>
        public void Reset(NGuid _boardId,NGuid _campaignId,string _msg)
        {
            BoardId=_boardId;CampaignId=_campaignId;Msg=_msg;
        }

        /// <summary>
        /// The header and the requestId come before the payload. Because requestId is passed in
        /// rather than stored, the same instance can be written again under a different id.
        /// </summary>
        public override void Write(NativeList<byte> data, int requestId)
        {
            data.WriteMsgId(4, 0);
            data.Write(requestId);
            data.Write(BoardId);
            data.Write(CampaignId);
            data.Write(Msg);
        }
    }

    /// <summary>
    /// The reply carries only a result code; its meaning is not decoded here.
    /// </summary>
    public class Api4ReportErrorResponse:WsResponseMsg
    {
        public int ResCode;

        /// <summary>
        /// Fails if fewer bytes remain than Wrangle needs for an int at byteOffset.
        /// </summary>
        public override bool Read(Bounce.Unmanaged.NativeRefView<byte> data, ref int byteOffset)
        {
            return
             Wrangle.Read(data, ref byteOffset, out ResCode);
        }
    }

    /// <summary>
    /// Request with no payload under sub-id 1. Reset exists but sets nothing.
    /// </summary>
    public class Api4GetNewsRequest:WsRequestMsg
    {
        public void Reset()
        {
        }

        /// <summary>
        /// Writes only the header and requestId.
        /// </summary>
        public override void Write(NativeList<byte> data, int requestId)
        {
            data.WriteMsgId(4, 1);
            data.Write(requestId);
        }
    }

    /// <summary>
    /// Returns the news entries as an array, followed by a result code.
    /// </summary>
    public class Api4GetNewsResponse:WsResponseMsg
    {
        public Api4NewsEntry[] News;
        public int ResCode;

        /// <summary>
        /// Each array element is decoded through Api4NewsEntry.Read, so one bad entry makes the
        /// whole call return false before ResCode is read.
        /// </summary>
        public override bool Read(Bounce.Unmanaged.NativeRefView<byte> data, ref int byteOffset)
        {
            return
             Wrangle.Read(data, ref byteOffset, out News)
            &&Wrangle.Read(data, ref byteOffset, out ResCode);
        }
    }

    /// <summary>
    /// Request to add a news item under sub-id 2. It carries body, change list and title, but no id
    /// or timestamp.
    /// </summary>
    public class Api4AddNewsRequest:WsRequestMsg
    {
        public string Body;
        public List<string> ChangeEntries;
        public string Title;

        /// <summary>
        /// ChangeEntries keeps the caller's list reference, not a copy, so edits made to that list
        /// before Write show up in the payload.
        /// </summary>
        public void Reset(string _body,List<string> _changeEntries,string _title)
        {
            Body=_body;ChangeEntries=_changeEntries;Title=_title;
        }

        public override void Write(NativeList<byte> data, int requestId)
        {
            data.WriteMsgId(4, 2);
            data.Write(requestId);
            data.Write(Body);
            data.Write(ChangeEntries);
            data.Write(Title);
        }
    }

    /// <summary>
    /// Result code only, for sub-id 2.
    /// </summary>
    public class Api4AddNewsResponse:WsResponseMsg
    {
        public int ResCode;

        public override bool Read(Bounce.Unmanaged.NativeRefView<byte> data, ref int byteOffset)
        {
            return
             Wrangle.Read(data, ref byteOffset, out ResCode);
        }
    }

    /// <summary>
    /// Update request under sub-id 3. It has the news entry's fields except DatetimeSubmitted, and
    /// the list field is named ChangeEntries here.
    /// </summary>
    public class Api4UpdateNewsRequest:WsRequestMsg
    {
        public string Body;
        public List<string> ChangeEntries;
        public NGuid Id;
        public bool Published;
        public string Title;

        /// <summary>
        /// Stores every argument as given; the list is kept by reference, as in the add request.
        /// </summary>
        public void Reset(string _body,List<string> _changeEntries,NGuid _id,bool _published,string _title)
        {
            Body=_body;ChangeEntries=_changeEntries;Id=_id;Published=_published;Title=_title;
        }

        public override void Write(NativeList<byte> data, int requestId)
        {
            data.WriteMsgId(4, 3);
            data.Write(requestId);
            data.Write(Body);
            data.Write(ChangeEntries);
            data.Write(Id);
            data.Write(Published);
            data.Write(Title);
        }
    }

    /// <summary>
    /// Result code only, for sub-id 3.
    /// </summary>
    public class Api4UpdateNewsResponse:WsResponseMsg
    {
        public int ResCode;

        public override bool Read(Bounce.Unmanaged.NativeRefView<byte> data, ref int byteOffset)
        {
            return
             Wrangle.Read(data, ref byteOffset, out ResCode);
        }
    }

    /// <summary>
    /// Deletes by NGuid under sub-id 4; the payload is just the id.
    /// </summary>
    public class Api4DeleteNewsRequest:WsRequestMsg
    {
        public NGuid Id;

        public void Reset(NGuid _id)
        {
            Id=_id;
        }

        public override void Write(NativeList<byte> data, int requestId)
        {
            data.WriteMsgId(4, 4);
            data.Write(requestId);
            data.Write(Id);
        }
    }

    /// <summary>
    /// Result code only, for sub-id 4.
    /// </summary>
    public class Api4DeleteNewsResponse:WsResponseMsg
    {
        public int ResCode;

        public override bool Read(Bounce.Unmanaged.NativeRefView<byte> data, ref int byteOffset)
        {
            return
             Wrangle.Read(data, ref byteOffset, out ResCode);
        }
    }

    /// <summary>
    /// Request with no payload under sub-id 5; Write emits only the header and requestId.
    /// </summary>
    public class Api4ListUniqueCreaturesRequest:WsRequestMsg
    {
        public void Reset()
        {
        }

        public override void Write(NativeList<byte> data, int requestId)
        {
            data.WriteMsgId(4, 5);
            data.Write(requestId);
        }
    }

    /// <summary>
    /// Returns creatures as a List, unlike the news response, which uses an array. ResCode follows
    /// the list.
    /// </summary>
    public class Api4ListUniqueCreaturesResponse:WsResponseMsg
    {
        public List<Api4UniqueCreature> Creatures;
        public int ResCode;

        public override bool Read(Bounce.Unmanaged.NativeRefView<byte> data, ref int byteOffset)
        {
            return
             Wrangle.Read(data, ref byteOffset, out Creatures)
            &&Wrangle.Read(data, ref byteOffset, out ResCode);
        }
    }

    /// <summary>
    /// Request under sub-id 6 that sends a full unique-creature record together with the campaign
    /// it belongs to.
    /// </summary>
    public class Api4AddUniqueCreatureRequest:WsRequestMsg
    {
        public NGuid CampaignId;
        public Api4UniqueCreature Creature;

        /// <summary>
        /// Creature is a class, so the stored reference is what Write later serializes; changing
        /// that object after Reset changes what is sent.
        /// </summary>
        public void Reset(NGuid _campaignId,Api4UniqueCreature _creature)
        {
            CampaignId=_campaignId;Creature=_creature;
        }

        public override void Write(NativeList<byte> data, int requestId)
        {
            data.WriteMsgId(4, 6);
            data.Write(requestId);
            data.Write(CampaignId);
            data.Write(Creature);
        }
    }

    /// <summary>
    /// In this reply ResCode comes before the payload, the reverse of the other list responses.
    /// UniqueCreatureId is decoded only if ResCode was read.
    /// </summary>
    public class Api4AddUniqueCreatureResponse:WsResponseMsg
    {
        public int ResCode;
        public NGuid UniqueCreatureId;

        public override bool Read(Bounce.Unmanaged.NativeRefView<byte> data, ref int byteOffset)
        {
            return
             Wrangle.Read(data, ref byteOffset, out ResCode)
            &&Wrangle.Read(data, ref byteOffset, out UniqueCreatureId);
        }
    }

    /// <summary>
    /// Message carrying a whole creature under sub-id 7. It implements IWsMsg rather than deriving
    /// from a request or response base, and it has no request id.
    /// </summary>
    public class Api4NewUniqueAdded:IWsMsg
    {
        /// <summary>
        /// Starts at the same value that Write passes to WriteMsgId. MsgId returns this field, so
        /// the reported id and the written id agree only while it keeps that value.
        /// </summary>
        public int MsgKind=7;
        /// <summary>
        /// Set from outside this class. ReturnToPool uses it without a check, so calling
        /// ReturnToPool while Pool is null throws NullReferenceException.
        /// </summary>
        internal VerySimpleThreadSafePool<Api4NewUniqueAdded> Pool;
        public Api4UniqueCreature Creature;

        public void ReturnToPool()
        {
            Pool.ReturnItem(this);
        }

        public void Reset(Api4UniqueCreature _creature)
        {
            Creature=_creature;
        }
        public int MsgId => MsgKind;

        /// <summary>
        /// Writes the header and then the creature record directly, with no requestId between them.
        /// </summary>
        public void Write(NativeList<byte> data)
        {
            data.WriteMsgId(4, 7);
            data.Write(Creature);
        }

        /// <summary>
        /// Reads begin at the creature fields, so byteOffset must already point past the header
        /// that Write emits.
        /// </summary>
        public bool Read(Bounce.Unmanaged.NativeRefView<byte> data, ref int byteOffset)
        {
            return
             Wrangle.Read(data, ref byteOffset, out Creature);
        }
    }

    /// <summary>
    /// Location change under sub-id 8. ForceSummon travels as a bool between the creature id and
    /// the new location.
    /// </summary>
    public class Api4UpdateUniqueCreatureLocationRequest:WsRequestMsg
    {
        public NGuid CreatureId;
        public bool ForceSummon;
        public Api4CreatureLocation Location;

        /// <summary>
        /// Location is a struct, so Reset keeps its own copy of it.
        /// </summary>
        public void Reset(NGuid _creatureId,bool _forceSummon,Api4CreatureLocation _location)
        {
            CreatureId=_creatureId;ForceSummon=_forceSummon;Location=_location;
        }

        public override void Write(NativeList<byte> data, int requestId)
        {
            data.WriteMsgId(4, 8);
            data.Write(requestId);
            data.Write(CreatureId);
            data.Write(ForceSummon);
            data.Write(Location);
        }
    }

    /// <summary>
    /// Result code only, for sub-id 8.
    /// </summary>
    public class Api4UpdateUniqueCreatureLocationResponse:WsResponseMsg
    {
        public int ResCode;

        public override bool Read(Bounce.Unmanaged.NativeRefView<byte> data, ref int byteOffset)
        {
            return
             Wrangle.Read(data, ref byteOffset, out ResCode);
        }
    }

    /// <summary>
    /// Location change with no request id under sub-id 9. Its MsgKind, Pool and header handling
    /// follow the same pattern as NewUniqueAdded.
    /// </summary>
    public class Api4UniqueCreatureLocationUpdated:IWsMsg
    {
        public int MsgKind=9;
        internal VerySimpleThreadSafePool<Api4UniqueCreatureLocationUpdated> Pool;
        public NGuid CreatureId;
        public Api4CreatureLocation Location;

        public void ReturnToPool()
        {
            Pool.ReturnItem(this);
        }

        public void Reset(NGuid _creatureId,Api4CreatureLocation _location)
        {
            CreatureId=_creatureId;Location=_location;
        }
        public int MsgId => MsgKind;

        /// <summary>
        /// The payload order is creature id, then location; Read expects exactly this sequence
        /// after the header.
        /// </summary>
        public void Write(NativeList<byte> data)
        {
            data.WriteMsgId(4, 9);
            data.Write(CreatureId);
            data.Write(Location);
        }

        public bool Read(Bounce.Unmanaged.NativeRefView<byte> data, ref int byteOffset)
        {
            return
             Wrangle.Read(data, ref byteOffset, out CreatureId)
            &&Wrangle.Read(data, ref byteOffset, out Location);
        }
    }

    /// <summary>
    /// Rename request under sub-id 10, with the id followed by the new name string.
    /// </summary>
    public class Api4UpdateUniqueCreatureNameRequest:WsRequestMsg
    {
        public NGuid CreatureId;
        public string Name;

        public void Reset(NGuid _creatureId,string _name)
        {
            CreatureId=_creatureId;Name=_name;
        }

        public override void Write(NativeList<byte> data, int requestId)
        {
            data.WriteMsgId(4, 10);
            data.Write(requestId);
            data.Write(CreatureId);
            data.Write(Name);
        }
    }

    /// <summary>
    /// Result code only, for sub-id 10.
    /// </summary>
    public class Api4UpdateUniqueCreatureNameResponse:WsResponseMsg
    {
        public int ResCode;

        public override bool Read(Bounce.Unmanaged.NativeRefView<byte> data, ref int byteOffset)
        {
            return
             Wrangle.Read(data, ref byteOffset, out ResCode);
        }
    }

    /// <summary>
    /// Name change with no request id under sub-id 11, with the same pool and MsgKind rules as the
    /// other IWsMsg types here.
    /// </summary>
    public class Api4UniqueCreatureNameUpdated:IWsMsg
    {
        public int MsgKind=11;
        internal VerySimpleThreadSafePool<Api4UniqueCreatureNameUpdated> Pool;
        public NGuid CreatureId;
        public string Name;

        public void ReturnToPool()
        {
            Pool.ReturnItem(this);
        }

        public void Reset(NGuid _creatureId,string _name)
        {
            CreatureId=_creatureId;Name=_name;
        }
        public int MsgId => MsgKind;

        public void Write(NativeList<byte> data)
        {
            data.WriteMsgId(4, 11);
            data.Write(CreatureId);
            data.Write(Name);
        }

        public bool Read(Bounce.Unmanaged.NativeRefView<byte> data, ref int byteOffset)
        {
            return
             Wrangle.Read(data, ref byteOffset, out CreatureId)
            &&Wrangle.Read(data, ref byteOffset, out Name);
        }
    }

    /// <summary>
    /// Stats update under sub-id 12. It sends all nine stats each time, not only the ones that
    /// changed.
    /// </summary>
    public class Api4UpdateUniqueCreatureStatsRequest:WsRequestMsg
    {
        public NGuid CreatureId;
        public Api4CreatureStats Stats;

        public void Reset(NGuid _creatureId,Api4CreatureStats _stats)
        {
            CreatureId=_creatureId;Stats=_stats;
        }

        public override void Write(NativeList<byte> data, int requestId)
        {
            data.WriteMsgId(4, 12);
            data.Write(requestId);
            data.Write(CreatureId);
            data.Write(Stats);
        }
    }

    /// <summary>
    /// Result code only, for sub-id 12.
    /// </summary>
    public class Api4UpdateUniqueCreatureStatsResponse:WsResponseMsg
    {
        public int ResCode;

        public override bool Read(Bounce.Unmanaged.NativeRefView<byte> data, ref int byteOffset)
        {
            return
             Wrangle.Read(data, ref byteOffset, out ResCode);
        }
    }

    /// <summary>
    /// Stats change with no request id under sub-id 13. The payload is the id followed by the
    /// eighteen stat floats.
    /// </summary>
    public class Api4UniqueCreatureStatsUpdated:IWsMsg
    {
        public int MsgKind=13;
        internal VerySimpleThreadSafePool<Api4UniqueCreatureStatsUpdated> Pool;
        public NGuid CreatureId;
        public Api4CreatureStats Stats;

        public void ReturnToPool()
        {
            Pool.ReturnItem(this);
        }

        public void Reset(NGuid _creatureId,Api4CreatureStats _stats)
        {
            CreatureId=_creatureId;Stats=_stats;
        }
        public int MsgId => MsgKind;

        public void Write(NativeList<byte> data)
        {
            data.WriteMsgId(4, 13);
            data.Write(CreatureId);
            data.Write(Stats);
        }

        public bool Read(Bounce.Unmanaged.NativeRefView<byte> data, ref int byteOffset)
        {
            return
             Wrangle.Read(data, ref byteOffset, out CreatureId)
            &&Wrangle.Read(data, ref byteOffset, out Stats);
        }
    }

    /// <summary>
    /// Colour update under sub-id 14. Colors is written before CreatureId, following the
    /// alphabetical field order.
    /// </summary>
    public class Api4UpdateUniqueCreatureColorsRequest:WsRequestMsg
    {
        public Api4CreatureColors Colors;
        public NGuid CreatureId;

        public void Reset(Api4CreatureColors _colors,NGuid _creatureId)
        {
            Colors=_colors;CreatureId=_creatureId;
        }

        public override void Write(NativeList<byte> data, int requestId)
        {
            data.WriteMsgId(4, 14);
            data.Write(requestId);
            data.Write(Colors);
            data.Write(CreatureId);
        }
    }

    /// <summary>
    /// Result code only, for sub-id 14.
    /// </summary>
    public class Api4UpdateUniqueCreatureColorsResponse:WsResponseMsg
    {
        public int ResCode;

        public override bool Read(Bounce.Unmanaged.NativeRefView<byte> data, ref int byteOffset)
        {
            return
             Wrangle.Read(data, ref byteOffset, out ResCode);
        }
    }

    /// <summary>
    /// Colour change with no request id under sub-id 15. Its Read expects the colours first, then
    /// the id, matching Write.
    /// </summary>
    public class Api4UniqueCreatureColorsUpdated:IWsMsg
    {
        public int MsgKind=15;
        internal VerySimpleThreadSafePool<Api4UniqueCreatureColorsUpdated> Pool;
        public Api4CreatureColors Colors;
        public NGuid CreatureId;

        public void ReturnToPool()
        {
            Pool.ReturnItem(this);
        }

        public void Reset(Api4CreatureColors _colors,NGuid _creatureId)
        {
            Colors=_colors;CreatureId=_creatureId;
        }
        public int MsgId => MsgKind;

        public void Write(NativeList<byte> data)
        {
            data.WriteMsgId(4, 15);
            data.Write(Colors);
            data.Write(CreatureId);
        }

        public bool Read(Bounce.Unmanaged.NativeRefView<byte> data, ref int byteOffset)
        {
            return
             Wrangle.Read(data, ref byteOffset, out Colors)
            &&Wrangle.Read(data, ref byteOffset, out CreatureId);
        }
    }

    /// <summary>
    /// Hide-state update under sub-id 16, carrying a single bool after the creature id.
    /// </summary>
    public class Api4UpdateUniqueCreatureHideStateRequest:WsRequestMsg
    {
        public NGuid CreatureId;
        public bool HideState;

        public void Reset(NGuid _creatureId,bool _hideState)
        {
            CreatureId=_creatureId;HideState=_hideState;
        }

        public override void Write(NativeList<byte> data, int requestId)
        {
            data.WriteMsgId(4, 16);
            data.Write(requestId);
            data.Write(CreatureId);
            data.Write(HideState);
        }
    }

    /// <summary>
    /// Result code only, for sub-id 16.
    /// </summary>
    public class Api4UpdateUniqueCreatureHideStateResponse:WsResponseMsg
    {
        public int ResCode;

        public override bool Read(Bounce.Unmanaged.NativeRefView<byte> data, ref int byteOffset)
        {
            return
             Wrangle.Read(data, ref byteOffset, out ResCode);
        }
    }

    /// <summary>
    /// Hide-state change with no request id under sub-id 17; the payload is the creature id and the
    /// bool.
    /// </summary>
    public class Api4UniqueCreatureHideStateUpdated:IWsMsg
    {
        public int MsgKind=17;
        internal VerySimpleThreadSafePool<Api4UniqueCreatureHideStateUpdated> Pool;
        public NGuid CreatureId;
        public bool HideState;

        public void ReturnToPool()
        {
            Pool.ReturnItem(this);
        }

        public void Reset(NGuid _creatureId,bool _hideState)
        {
            CreatureId=_creatureId;HideState=_hideState;
        }
        public int MsgId => MsgKind;

        public void Write(NativeList<byte> data)
        {
            data.WriteMsgId(4, 17);
            data.Write(CreatureId);
            data.Write(HideState);
        }

        public bool Read(Bounce.Unmanaged.NativeRefView<byte> data, ref int byteOffset)
        {
            return
             Wrangle.Read(data, ref byteOffset, out CreatureId)
            &&Wrangle.Read(data, ref byteOffset, out HideState);
        }
    }

    /// <summary>
    /// Torch-state update under sub-id 18, carrying a single bool after the creature id.
    /// </summary>
    public class Api4UpdateUniqueCreatureTorchStateRequest:WsRequestMsg
    {
        public NGuid CreatureId;
        public bool TorchState;

        public void Reset(NGuid _creatureId,bool _torchState)
        {
            CreatureId=_creatureId;TorchState=_torchState;
        }

        public override void Write(NativeList<byte> data, int requestId)
        {
            data.WriteMsgId(4, 18);
            data.Write(requestId);
            data.Write(CreatureId);
            data.Write(TorchState);
        }
    }

    /// <summary>
    /// Result code only, for sub-id 18.
    /// </summary>
    public class Api4UpdateUniqueCreatureTorchStateResponse:WsResponseMsg
    {
        public int ResCode;

        public override bool Read(Bounce.Unmanaged.NativeRefView<byte> data, ref int byteOffset)
        {
            return
             Wrangle.Read(data, ref byteOffset, out ResCode);
        }
    }

    /// <summary>
    /// Torch-state change with no request id under sub-id 19, the highest sub-id in this file. The
    /// payload is the creature id followed by the bool.
    /// </summary>
    public class Api4UniqueCreatureTorchStateUpdated:IWsMsg
    {
        public int MsgKind=19;
        internal VerySimpleThreadSafePool<Api4UniqueCreatureTorchStateUpdated> Pool;
        public NGuid CreatureId;
        public bool TorchState;

        public void ReturnToPool()
        {
            Pool.ReturnItem(this);
        }

        public void Reset(NGuid _creatureId,bool _torchState)
        {
            CreatureId=_creatureId;TorchState=_torchState;
        }
        public int MsgId => MsgKind;

        public void Write(NativeList<byte> data)
        {
            data.WriteMsgId(4, 19);
            data.Write(CreatureId);
            data.Write(TorchState);
        }

        public bool Read(Bounce.Unmanaged.NativeRefView<byte> data, ref int byteOffset)
        {
            return
             Wrangle.Read(data, ref byteOffset, out CreatureId)
            &&Wrangle.Read(data, ref byteOffset, out TorchState);
        }
    }


}//end namespace
