/*
 * Defines the byte layouts of board, bookmark, summon, creature and campaign-setting messages,
 * each a plain class of public fields. Request types derive WsRequestMsg and write the pair 3 and
 * a per-type number, then the caller's requestId, then their fields; response types derive
 * WsResponseMsg and only read fields. The IWsMsg types both write and read, and can be handed back
 * to a thread-safe pool through ReturnToPool. In every type the fields are written or read in
 * alphabetical order of name, so each layout depends on that sequence.
 */
using System.Collections.Generic;
using System.Net.Http;
using Bounce.Unmanaged;
using Unity.Collections;
using UnityEngine;
using Bounce.Singletons;

namespace GarteTro
{
  ///A new unique was added to a board.
  public class Api3NewUniqueAdded2 : IWsMsg
  {
    /// <summary>
    /// Not assigned anywhere in this class; ReturnToPool dereferences it, so an instance created
    /// without a pool throws NullReferenceException there.
    /// </summary>
    internal VerySimpleThreadSafePool<Api3NewUniqueAdded2> Pool;
    /// <summary>
    /// Hands this instance to Pool; Reset overwrites every payload field, so a pooled instance can
    /// be refilled without clearing it first.
    /// </summary>
    public void ReturnToPool()
    {
      Pool.ReturnItem(this);
    }

    /// <summary>
    /// Assigns all seventeen payload fields in one call and leaves MsgKind and Pool alone. Array
    /// arguments are stored by reference, so a caller that later edits Colors, Position or another
    /// array changes what Write emits.
    /// </summary>
    public void Reset(
      string _alias
    , string _avatarThumbnailUrl
    , Bounce.Unmanaged.NGuid _boardAssetId
    , Bounce.Unmanaged.NGuid _boardId
    , int[] _colors
    , Bounce.Unmanaged.NGuid _creatureId
    , bool _explicitlyHidden
    , float _hp
    , float _hpMax
    , string _inventory
    , string[] _owners
    , float[] _position
    , float[] _rotation
    , float _scale
    , float[] _stats
    , float[] _statsMax
    , bool _torchState)
    {
      Alias = _alias;
      AvatarThumbnailUrl = _avatarThumbnailUrl;
      BoardAssetId = _boardAssetId;
      BoardId = _boardId;
      Colors = _colors;
      CreatureId = _creatureId;
      ExplicitlyHidden = _explicitlyHidden;
      Hp = _hp;
      HpMax = _hpMax;
      Inventory = _inventory;
      Owners = _owners;
      Position = _position;
      Rotation = _rotation;
      Scale = _scale;
      Stats = _stats;
      StatsMax = _statsMax;
      TorchState = _torchState;
    }

    /// <summary>
    /// Reports the MsgKind field, while Write hard-codes 75, so the two values must stay equal or
    /// MsgId will disagree with the header on the wire.
    /// </summary>
    public int MsgId { get { return MsgKind; } }
    public void Write(NativeList<byte> data)
    {
      // Emits the header 3, 75 ahead of the payload; Read below does not consume it, so the
      // byteOffset handed to Read must already sit past this header.
      Wrangle.WriteMsgId(data, 3, 75);
      // The extra 150 is passed only when writing Alias; the matching Read call takes no
      // counterpart argument.
      Wrangle.Write(data, Alias, 150);
      Wrangle.Write(data, AvatarThumbnailUrl);
      Wrangle.Write(data, BoardAssetId);
      Wrangle.Write(data, BoardId);
      // Overload resolution picks the writer from each field's declared type, so changing Colors
      // from int[] or Position from float[] changes the bytes produced.
      Wrangle.Write(data, Colors);
      Wrangle.Write(data, CreatureId);
      Wrangle.Write(data, ExplicitlyHidden);
      Wrangle.Write(data, Hp);
      Wrangle.Write(data, HpMax);
      Wrangle.Write(data, Inventory);
      Wrangle.Write(data, Owners);
      Wrangle.Write(data, Position);
      Wrangle.Write(data, Rotation);
      Wrangle.Write(data, Scale);
      Wrangle.Write(data, Stats);
      Wrangle.Write(data, StatsMax);
      Wrangle.Write(data, TorchState);
    }

    /// <summary>
    /// Fills fields from data starting at byteOffset, which each Wrangle.Read call advances through
    /// its ref parameter, in exactly the order Write used.
    /// </summary>
    public bool Read(NativeRefView<byte> data, ref int byteOffset)
    {
      // The && chain stops at the first failed read: fields before it hold new values, and fields
      // after it are not assigned and keep what they held, which for a pooled instance is the
      // previous message's data. For example, if Hp fails, HpMax through TorchState stay stale.
      bool success = Wrangle.Read(data, ref byteOffset, out Alias)
        && Wrangle.Read(data, ref byteOffset, out AvatarThumbnailUrl)
        && Wrangle.Read(data, ref byteOffset, out BoardAssetId)
        && Wrangle.Read(data, ref byteOffset, out BoardId)
        && Wrangle.Read(data, ref byteOffset, out Colors)
        && Wrangle.Read(data, ref byteOffset, out CreatureId)
        && Wrangle.Read(data, ref byteOffset, out ExplicitlyHidden)
        && Wrangle.Read(data, ref byteOffset, out Hp)
        && Wrangle.Read(data, ref byteOffset, out HpMax)
        && Wrangle.Read(data, ref byteOffset, out Inventory)
        && Wrangle.Read(data, ref byteOffset, out Owners)
        && Wrangle.Read(data, ref byteOffset, out Position)
        && Wrangle.Read(data, ref byteOffset, out Rotation)
        && Wrangle.Read(data, ref byteOffset, out Scale)
        && Wrangle.Read(data, ref byteOffset, out Stats)
        && Wrangle.Read(data, ref byteOffset, out StatsMax)
        && Wrangle.Read(data, ref byteOffset, out TorchState)
        ;
      return success;
    }

    /// <summary>
    /// Initialized to the same 75 that Write hard-codes; being an instance field, each pooled
    /// object carries its own copy.
    /// </summary>
    public int MsgKind = 75;

    public string Alias;
    public string AvatarThumbnailUrl;
    public Bounce.Unmanaged.NGuid BoardAssetId;
    public Bounce.Unmanaged.NGuid BoardId;
    public int[] Colors;
    public Bounce.Unmanaged.NGuid CreatureId;
    public bool ExplicitlyHidden;
    public float Hp;
    public float HpMax;
    public string Inventory;
    public string[] Owners;
    public float[] Position;
    public float[] Rotation;
    public float Scale;
    public float[] Stats;
    public float[] StatsMax;
    public bool TorchState;
  }

  /// <summary>
  /// Carries a subset of Api3NewUniqueAdded2's fields under id 76: it lacks AvatarThumbnailUrl,
  /// BoardAssetId, Colors and Owners, so its byte layout differs even where field names match.
  /// </summary>
  public class Api3UniqueUpdated2 : IWsMsg
  {
    /// <summary>
    /// Used only by ReturnToPool; like the other pooled types it must be set before that call.
    /// </summary>
    internal VerySimpleThreadSafePool<Api3UniqueUpdated2> Pool;
    public void ReturnToPool()
    {
      Pool.ReturnItem(this);
    }

    /// <summary>
    /// Sets all thirteen payload fields; as in the other pooled types, arrays are kept by
    /// reference.
    /// </summary>
    public void Reset(
      string _alias
    , Bounce.Unmanaged.NGuid _boardId
    , Bounce.Unmanaged.NGuid _creatureId
    , bool _explicitlyHidden
    , float _hp
    , float _hpMax
    , string _inventory
    , float[] _position
    , float[] _rotation
    , float _scale
    , float[] _stats
    , float[] _statsMax
    , bool _torchState)
    {
      Alias = _alias;
      BoardId = _boardId;
      CreatureId = _creatureId;
      ExplicitlyHidden = _explicitlyHidden;
      Hp = _hp;
      HpMax = _hpMax;
      Inventory = _inventory;
      Position = _position;
      Rotation = _rotation;
      Scale = _scale;
      Stats = _stats;
      StatsMax = _statsMax;
      TorchState = _torchState;
    }

    public int MsgId { get { return MsgKind; } }
    public void Write(NativeList<byte> data)
    {
      // Header 3, 76; it must match MsgKind below, and as elsewhere Read starts after it.
      Wrangle.WriteMsgId(data, 3, 76);
      Wrangle.Write(data, Alias, 150);
      Wrangle.Write(data, BoardId);
      Wrangle.Write(data, CreatureId);
      Wrangle.Write(data, ExplicitlyHidden);
      Wrangle.Write(data, Hp);
      Wrangle.Write(data, HpMax);
      Wrangle.Write(data, Inventory);
      Wrangle.Write(data, Position);
      Wrangle.Write(data, Rotation);
      Wrangle.Write(data, Scale);
      Wrangle.Write(data, Stats);
      Wrangle.Write(data, StatsMax);
      Wrangle.Write(data, TorchState);
    }

    public bool Read(NativeRefView<byte> data, ref int byteOffset)
    {
      // Reads in the same sequence as Write; a failure partway leaves every later field
      // unassigned.
      bool success = Wrangle.Read(data, ref byteOffset, out Alias)
        && Wrangle.Read(data, ref byteOffset, out BoardId)
        && Wrangle.Read(data, ref byteOffset, out CreatureId)
        && Wrangle.Read(data, ref byteOffset, out ExplicitlyHidden)
        && Wrangle.Read(data, ref byteOffset, out Hp)
        && Wrangle.Read(data, ref byteOffset, out HpMax)
        && Wrangle.Read(data, ref byteOffset, out Inventory)
        && Wrangle.Read(data, ref byteOffset, out Position)
        && Wrangle.Read(data, ref byteOffset, out Rotation)
        && Wrangle.Read(data, ref byteOffset, out Scale)
        && Wrangle.Read(data, ref byteOffset, out Stats)
        && Wrangle.Read(data, ref byteOffset, out StatsMax)
        && Wrangle.Read(data, ref byteOffset, out TorchState)
        ;
      return success;
    }

    public int MsgKind = 76;

    public string Alias;
    public Bounce.Unmanaged.NGuid BoardId;
    public Bounce.Unmanaged.NGuid CreatureId;
    public bool ExplicitlyHidden;
    public float Hp;
    public float HpMax;
    public string Inventory;
    public float[] Position;
    public float[] Rotation;
    public float Scale;
    public float[] Stats;
    public float[] StatsMax;
    public bool TorchState;
  }

  ///Adds a bookmark to the board
  public class Api3BookmarkSetRequest : WsRequestMsg {


    /// <summary>
    /// Fills the request fields; the request id is not stored here but supplied to Write at send
    /// time.
    /// </summary>
    public void Reset(
      string _alias
    , Bounce.Unmanaged.NGuid _boardId
    , Bounce.Unmanaged.NGuid _bookmarkId
    , string _description
    , float _height
    , Unity.Mathematics.float3 _position)
    {
      Alias = _alias;
      BoardId = _boardId;
      BookmarkId = _bookmarkId;
      Description = _description;
      Height = _height;
      Position = _position;
    }

    /// <summary>
    /// requestId is written right after the header and before any field, a slot the IWsMsg types do
    /// not have.
    /// </summary>
    public override void Write(NativeList<byte> data, int requestId)
    {
      Wrangle.WriteMsgId(data, 3, 79);
      Wrangle.Write(data, requestId);
      Wrangle.Write(data, Alias, 150);
      Wrangle.Write(data, BoardId);
      Wrangle.Write(data, BookmarkId);
      // Description gets an extra 400 and Alias an extra 150; both arguments exist only on the
      // write side.
      Wrangle.Write(data, Description, 400);
      Wrangle.Write(data, Height);
      // Position is a float3 here, unlike the float[] used by the creature messages, so a
      // different Wrangle overload encodes it.
      Wrangle.Write(data, Position);
    }


    public string Alias;
    public Bounce.Unmanaged.NGuid BoardId;
    public Bounce.Unmanaged.NGuid BookmarkId;
    public string Description;
    public float Height;
    public Unity.Mathematics.float3 Position;
  }

  /// <summary>
  /// The payload is just the ResCode integer; no header or request id is read here, so byteOffset
  /// must already point at ResCode.
  /// </summary>
  public class Api3BookmarkSetResponse : WsResponseMsg
  {
    public override bool Read(NativeRefView<byte> data, ref int byteOffset)
    {
        return Wrangle.Read(data, ref byteOffset, out ResCode);
    }
    public int ResCode;
  }

  /// <summary>
  /// Identifies the bookmark only by BookmarkId; unlike the set request it carries no BoardId.
  /// </summary>
  public class Api3BookmarkDeleteRequest : WsRequestMsg {


    public void Reset(
      Bounce.Unmanaged.NGuid _bookmarkId)
    {
      BookmarkId = _bookmarkId;
    }

    public override void Write(NativeList<byte> data, int requestId)
    {
      // Header 3, 80, then requestId, then the single id.
      Wrangle.WriteMsgId(data, 3, 80);
      Wrangle.Write(data, requestId);
      Wrangle.Write(data, BookmarkId);
    }


    public Bounce.Unmanaged.NGuid BookmarkId;
  }

  /// <summary>
  /// Same shape as Api3BookmarkSetResponse: a lone ResCode.
  /// </summary>
  public class Api3BookmarkDeleteResponse : WsResponseMsg
  {
    public override bool Read(NativeRefView<byte> data, ref int byteOffset)
    {
        return Wrangle.Read(data, ref byteOffset, out ResCode);
    }
    public int ResCode;
  }

  /// <summary>
  /// Carries no fields, so the bytes written are only the header 3, 81 and the request id.
  /// </summary>
  public class Api3BookmarkListBoardRequest : WsRequestMsg {


    /// <summary>
    /// Empty because the request has nothing to assign.
    /// </summary>
    public void Reset()
    {
    }

    public override void Write(NativeList<byte> data, int requestId)
    {
      Wrangle.WriteMsgId(data, 3, 81);
      Wrangle.Write(data, requestId);
    }

  }

  /// <summary>
  /// Bookmarks sorts before ResCode, so ResCode is assigned only if the list read succeeds;
  /// otherwise it keeps its prior value.
  /// </summary>
  public class Api3BookmarkListBoardResponse : WsResponseMsg
  {
    public override bool Read(NativeRefView<byte> data, ref int byteOffset)
    {
        return Wrangle.Read(data, ref byteOffset, out Bookmarks)
    && Wrangle.Read(data, ref byteOffset, out ResCode);
    }
    /// <summary>
    /// Read through a List&lt;Api3BookmarkItem&gt; overload of Wrangle.Read rather than an array
    /// one.
    /// </summary>
    public List<Api3BookmarkItem> Bookmarks;
    public int ResCode;
  }

  ///A bookmark was set on a board.
  public class Api3BookmarkWasSet : IWsMsg
  {
    internal VerySimpleThreadSafePool<Api3BookmarkWasSet> Pool;
    public void ReturnToPool()
    {
      Pool.ReturnItem(this);
    }

    public void Reset(
      string _alias
    , Bounce.Unmanaged.NGuid _bookmarkId
    , string _description
    , float _height
    , Unity.Mathematics.float3 _position)
    {
      Alias = _alias;
      BookmarkId = _bookmarkId;
      Description = _description;
      Height = _height;
      Position = _position;
    }

    public int MsgId { get { return MsgKind; } }
    public void Write(NativeList<byte> data)
    {
      // Header 3, 82; the payload is Api3BookmarkSetRequest's fields minus BoardId, in the same
      // order.
      Wrangle.WriteMsgId(data, 3, 82);
      Wrangle.Write(data, Alias, 150);
      Wrangle.Write(data, BookmarkId);
      Wrangle.Write(data, Description, 400);
      Wrangle.Write(data, Height);
      Wrangle.Write(data, Position);
    }

    public bool Read(NativeRefView<byte> data, ref int byteOffset)
    {
      // Reads Alias and Description without the 150 and 400 that Write passes.
      bool success = Wrangle.Read(data, ref byteOffset, out Alias)
        && Wrangle.Read(data, ref byteOffset, out BookmarkId)
        && Wrangle.Read(data, ref byteOffset, out Description)
        && Wrangle.Read(data, ref byteOffset, out Height)
        && Wrangle.Read(data, ref byteOffset, out Position)
        ;
      return success;
    }

    public int MsgKind = 82;

    public string Alias;
    public Bounce.Unmanaged.NGuid BookmarkId;
    public string Description;
    public float Height;
    public Unity.Mathematics.float3 Position;
  }

  /// <summary>
  /// Event for a deletion under id 83, carrying only BookmarkId.
  /// </summary>
  public class Api3BookmarkWasDeleted : IWsMsg
  {
    internal VerySimpleThreadSafePool<Api3BookmarkWasDeleted> Pool;
    public void ReturnToPool()
    {
      Pool.ReturnItem(this);
    }

    public void Reset(
      Bounce.Unmanaged.NGuid _bookmarkId)
    {
      BookmarkId = _bookmarkId;
    }

    public int MsgId { get { return MsgKind; } }
    public void Write(NativeList<byte> data)
    {
      Wrangle.WriteMsgId(data, 3, 83);
      Wrangle.Write(data, BookmarkId);
    }

    public bool Read(NativeRefView<byte> data, ref int byteOffset)
    {
      // With a single read, the result is simply whether BookmarkId could be read.
      bool success = Wrangle.Read(data, ref byteOffset, out BookmarkId)
        ;
      return success;
    }

    public int MsgKind = 83;

    public Bounce.Unmanaged.NGuid BookmarkId;
  }
  ///Summons all online players to the target position of the specified board.
  public class Api3SummonAllOnlinePlayersRequest : WsRequestMsg {


    /// <summary>
    /// Fills eight fields; Position is a float[] while Rotation is a single float.
    /// </summary>
    public void Reset(
      Bounce.Unmanaged.NGuid _boardId
    , bool _forceLocation
    , float _hidePlaneHeight
    , float[] _position
    , float _rotation
    , Bounce.Unmanaged.NGuid _summonerId
    , float _tilt
    , float _zoom)
    {
      BoardId = _boardId;
      ForceLocation = _forceLocation;
      HidePlaneHeight = _hidePlaneHeight;
      Position = _position;
      Rotation = _rotation;
      SummonerId = _summonerId;
      Tilt = _tilt;
      Zoom = _zoom;
    }

    public override void Write(NativeList<byte> data, int requestId)
    {
      // Header 3, 84 then requestId; the fields after it follow the same sequence as
      // Api3SummonsToBoardPosition.Write, which differs only in id 85 and the absent requestId.
      Wrangle.WriteMsgId(data, 3, 84);
      Wrangle.Write(data, requestId);
      Wrangle.Write(data, BoardId);
      Wrangle.Write(data, ForceLocation);
      Wrangle.Write(data, HidePlaneHeight);
      Wrangle.Write(data, Position);
      Wrangle.Write(data, Rotation);
      Wrangle.Write(data, SummonerId);
      Wrangle.Write(data, Tilt);
      Wrangle.Write(data, Zoom);
    }


    public Bounce.Unmanaged.NGuid BoardId;
    public bool ForceLocation;
    public float HidePlaneHeight;
    public float[] Position;
    public float Rotation;
    public Bounce.Unmanaged.NGuid SummonerId;
    public float Tilt;
    public float Zoom;
  }

  /// <summary>
  /// ResCode only, read from the current byteOffset.
  /// </summary>
  public class Api3SummonAllOnlinePlayersResponse : WsResponseMsg
  {
    public override bool Read(NativeRefView<byte> data, ref int byteOffset)
    {
        return Wrangle.Read(data, ref byteOffset, out ResCode);
    }
    public int ResCode;
  }

  ///You got summoned by a player to a target position of a board.
  public class Api3SummonsToBoardPosition : IWsMsg
  {
    internal VerySimpleThreadSafePool<Api3SummonsToBoardPosition> Pool;
    public void ReturnToPool()
    {
      Pool.ReturnItem(this);
    }

    public void Reset(
      Bounce.Unmanaged.NGuid _boardId
    , bool _forceLocation
    , float _hidePlaneHeight
    , float[] _position
    , float _rotation
    , Bounce.Unmanaged.NGuid _summonerId
    , float _tilt
    , float _zoom)
    {
      BoardId = _boardId;
      ForceLocation = _forceLocation;
      HidePlaneHeight = _hidePlaneHeight;
      Position = _position;
      Rotation = _rotation;
      SummonerId = _summonerId;
      Tilt = _tilt;
      Zoom = _zoom;
    }

    public int MsgId { get { return MsgKind; } }
    public void Write(NativeList<byte> data)
    {
      // Header 3, 85, matching MsgKind below.
      Wrangle.WriteMsgId(data, 3, 85);
      Wrangle.Write(data, BoardId);
      Wrangle.Write(data, ForceLocation);
      Wrangle.Write(data, HidePlaneHeight);
      Wrangle.Write(data, Position);
      Wrangle.Write(data, Rotation);
      Wrangle.Write(data, SummonerId);
      Wrangle.Write(data, Tilt);
      Wrangle.Write(data, Zoom);
    }

    public bool Read(NativeRefView<byte> data, ref int byteOffset)
    {
      // Reading stops at the first failure; a bad Position, for example, leaves Rotation,
      // SummonerId, Tilt and Zoom holding earlier values.
      bool success = Wrangle.Read(data, ref byteOffset, out BoardId)
        && Wrangle.Read(data, ref byteOffset, out ForceLocation)
        && Wrangle.Read(data, ref byteOffset, out HidePlaneHeight)
        && Wrangle.Read(data, ref byteOffset, out Position)
        && Wrangle.Read(data, ref byteOffset, out Rotation)
        && Wrangle.Read(data, ref byteOffset, out SummonerId)
        && Wrangle.Read(data, ref byteOffset, out Tilt)
        && Wrangle.Read(data, ref byteOffset, out Zoom)
        ;
      return success;
    }

    public int MsgKind = 85;

    public Bounce.Unmanaged.NGuid BoardId;
    public bool ForceLocation;
    public float HidePlaneHeight;
    public float[] Position;
    public float Rotation;
    public Bounce.Unmanaged.NGuid SummonerId;
    public float Tilt;
    public float Zoom;
  }
  ///Will set the creature stats names.
  public class Api3CreatureStatNamesSetRequest : WsRequestMsg {


    /// <summary>
    /// Stores the array by reference; Write sends whatever it holds at that moment.
    /// </summary>
    public void Reset(
      string[] _statNames)
    {
      StatNames = _statNames;
    }

    public override void Write(NativeList<byte> data, int requestId)
    {
      // Header 3, 86, the request id, then the StatNames array.
      Wrangle.WriteMsgId(data, 3, 86);
      Wrangle.Write(data, requestId);
      Wrangle.Write(data, StatNames);
    }


    public string[] StatNames;
  }

  /// <summary>
  /// ResCode only.
  /// </summary>
  public class Api3CreatureStatNamesSetResponse : WsResponseMsg
  {
    public override bool Read(NativeRefView<byte> data, ref int byteOffset)
    {
        return Wrangle.Read(data, ref byteOffset, out ResCode);
    }
    public int ResCode;
  }

  /// <summary>
  /// Event counterpart of the stat-name request, id 87, carrying the same single StatNames array.
  /// </summary>
  public class Api3CreatureStatNamesWereSet : IWsMsg
  {
    internal VerySimpleThreadSafePool<Api3CreatureStatNamesWereSet> Pool;
    public void ReturnToPool()
    {
      Pool.ReturnItem(this);
    }

    public void Reset(
      string[] _statNames)
    {
      StatNames = _statNames;
    }

    public int MsgId { get { return MsgKind; } }
    public void Write(NativeList<byte> data)
    {
      Wrangle.WriteMsgId(data, 3, 87);
      Wrangle.Write(data, StatNames);
    }

    public bool Read(NativeRefView<byte> data, ref int byteOffset)
    {
      bool success = Wrangle.Read(data, ref byteOffset, out StatNames)
        ;
      return success;
    }

    public int MsgKind = 87;

    public string[] StatNames;
  }

  /// <summary>
  /// No fields; sends only header 3, 88 and the request id.
  /// </summary>
  public class Api3CampaignSettingsGetRequest : WsRequestMsg {


    public void Reset()
    {
    }

    public override void Write(NativeList<byte> data, int requestId)
    {
      Wrangle.WriteMsgId(data, 3, 88);
      Wrangle.Write(data, requestId);
    }

  }

  /// <summary>
  /// ResCode sorts first here, so a failed ResCode read leaves SnapToGridDefault and StatNames
  /// unassigned.
  /// </summary>
  public class Api3CampaignSettingsGetResponse : WsResponseMsg
  {
    public override bool Read(NativeRefView<byte> data, ref int byteOffset)
    {
        return Wrangle.Read(data, ref byteOffset, out ResCode)
    && Wrangle.Read(data, ref byteOffset, out SnapToGridDefault)
    && Wrangle.Read(data, ref byteOffset, out StatNames);
    }
    public int ResCode;
    public bool SnapToGridDefault;
    public string[] StatNames;
  }

  /// <summary>
  /// Asks by BoardId alone, under header 3, 89.
  /// </summary>
  public class Api3BoardListLegacyNonuniqueCreaturesRequest : WsRequestMsg {


    public void Reset(
      Bounce.Unmanaged.NGuid _boardId)
    {
      BoardId = _boardId;
    }

    public override void Write(NativeList<byte> data, int requestId)
    {
      Wrangle.WriteMsgId(data, 3, 89);
      Wrangle.Write(data, requestId);
      Wrangle.Write(data, BoardId);
    }


    public Bounce.Unmanaged.NGuid BoardId;
  }

  /// <summary>
  /// Creatures, an array of Api3NonUniqueCreature, comes before ResCode, so ResCode is read only
  /// after the whole array succeeds.
  /// </summary>
  public class Api3BoardListLegacyNonuniqueCreaturesResponse : WsResponseMsg
  {
    public override bool Read(NativeRefView<byte> data, ref int byteOffset)
    {
        return Wrangle.Read(data, ref byteOffset, out Creatures)
    && Wrangle.Read(data, ref byteOffset, out ResCode);
    }
    public Api3NonUniqueCreature[] Creatures;
    public int ResCode;
  }

  /// <summary>
  /// Same fields as Api3UniqueUpdated3 plus ForceSummon, which sorts between Flying and Hp and so
  /// sits in the middle of the layout rather than at the end.
  /// </summary>
  public class Api3CampaignUpdateUniqueCreature3Request : WsRequestMsg {


    public void Reset(
      string _alias
    , Bounce.Unmanaged.NGuid _boardId
    , Bounce.Unmanaged.NGuid _creatureId
    , bool _explicitlyHidden
    , bool _flying
    , bool _forceSummon
    , float _hp
    , float _hpMax
    , string _inventory
    , float[] _position
    , float[] _rotation
    , float _scale
    , float[] _stats
    , float[] _statsMax
    , bool _torchState)
    {
      Alias = _alias;
      BoardId = _boardId;
      CreatureId = _creatureId;
      ExplicitlyHidden = _explicitlyHidden;
      Flying = _flying;
      ForceSummon = _forceSummon;
      Hp = _hp;
      HpMax = _hpMax;
      Inventory = _inventory;
      Position = _position;
      Rotation = _rotation;
      Scale = _scale;
      Stats = _stats;
      StatsMax = _statsMax;
      TorchState = _torchState;
    }

    public override void Write(NativeList<byte> data, int requestId)
    {
      // Header 3, 91, then requestId, then all fifteen fields.
      Wrangle.WriteMsgId(data, 3, 91);
      Wrangle.Write(data, requestId);
      Wrangle.Write(data, Alias, 150);
      Wrangle.Write(data, BoardId);
      Wrangle.Write(data, CreatureId);
      Wrangle.Write(data, ExplicitlyHidden);
      Wrangle.Write(data, Flying);
      Wrangle.Write(data, ForceSummon);
      Wrangle.Write(data, Hp);
      Wrangle.Write(data, HpMax);
      Wrangle.Write(data, Inventory);
      Wrangle.Write(data, Position);
      Wrangle.Write(data, Rotation);
      Wrangle.Write(data, Scale);
      Wrangle.Write(data, Stats);
      Wrangle.Write(data, StatsMax);
      Wrangle.Write(data, TorchState);
    }


    public string Alias;
    public Bounce.Unmanaged.NGuid BoardId;
    public Bounce.Unmanaged.NGuid CreatureId;
    public bool ExplicitlyHidden;
    public bool Flying;
    public bool ForceSummon;
    public float Hp;
    public float HpMax;
    public string Inventory;
    public float[] Position;
    public float[] Rotation;
    public float Scale;
    public float[] Stats;
    public float[] StatsMax;
    public bool TorchState;
  }

  /// <summary>
  /// ResCode only.
  /// </summary>
  public class Api3CampaignUpdateUniqueCreature3Response : WsResponseMsg
  {
    public override bool Read(NativeRefView<byte> data, ref int byteOffset)
    {
        return Wrangle.Read(data, ref byteOffset, out ResCode);
    }
    public int ResCode;
  }

  /// <summary>
  /// No fields; header 3, 92 and the request id.
  /// </summary>
  public class Api3CampaignListUniqueCreatures3Request : WsRequestMsg {


    public void Reset()
    {
    }

    public override void Write(NativeList<byte> data, int requestId)
    {
      Wrangle.WriteMsgId(data, 3, 92);
      Wrangle.Write(data, requestId);
    }

  }

  /// <summary>
  /// Returns a List&lt;Api3UniqueCreature&gt; rather than an array; ResCode follows it and is read
  /// only if the list read succeeds.
  /// </summary>
  public class Api3CampaignListUniqueCreatures3Response : WsResponseMsg
  {
    public override bool Read(NativeRefView<byte> data, ref int byteOffset)
    {
        return Wrangle.Read(data, ref byteOffset, out Creatures)
    && Wrangle.Read(data, ref byteOffset, out ResCode);
    }
    public List<Api3UniqueCreature> Creatures;
    public int ResCode;
  }

  /// <summary>
  /// Event under id 93; compared with Api3UniqueUpdated2 it adds Flying between ExplicitlyHidden
  /// and Hp, so the two layouts are not interchangeable.
  /// </summary>
  public class Api3UniqueUpdated3 : IWsMsg
  {
    internal VerySimpleThreadSafePool<Api3UniqueUpdated3> Pool;
    public void ReturnToPool()
    {
      Pool.ReturnItem(this);
    }

    public void Reset(
      string _alias
    , Bounce.Unmanaged.NGuid _boardId
    , Bounce.Unmanaged.NGuid _creatureId
    , bool _explicitlyHidden
    , bool _flying
    , float _hp
    , float _hpMax
    , string _inventory
    , float[] _position
    , float[] _rotation
    , float _scale
    , float[] _stats
    , float[] _statsMax
    , bool _torchState)
    {
      Alias = _alias;
      BoardId = _boardId;
      CreatureId = _creatureId;
      ExplicitlyHidden = _explicitlyHidden;
      Flying = _flying;
      Hp = _hp;
      HpMax = _hpMax;
      Inventory = _inventory;
      Position = _position;
      Rotation = _rotation;
      Scale = _scale;
      Stats = _stats;
      StatsMax = _statsMax;
      TorchState = _torchState;
    }

    public int MsgId { get { return MsgKind; } }
    public void Write(NativeList<byte> data)
    {
      Wrangle.WriteMsgId(data, 3, 93);
      Wrangle.Write(data, Alias, 150);
      Wrangle.Write(data, BoardId);
      Wrangle.Write(data, CreatureId);
      Wrangle.Write(data, ExplicitlyHidden);
      Wrangle.Write(data, Flying);
      Wrangle.Write(data, Hp);
      Wrangle.Write(data, HpMax);
      Wrangle.Write(data, Inventory);
      Wrangle.Write(data, Position);
      Wrangle.Write(data, Rotation);
      Wrangle.Write(data, Scale);
      Wrangle.Write(data, Stats);
      Wrangle.Write(data, StatsMax);
      Wrangle.Write(data, TorchState);
    }

    public bool Read(NativeRefView<byte> data, ref int byteOffset)
    {
      // A read that fails at Flying leaves Hp and every field after it unassigned.
      bool success = Wrangle.Read(data, ref byteOffset, out Alias)
        && Wrangle.Read(data, ref byteOffset, out BoardId)
        && Wrangle.Read(data, ref byteOffset, out CreatureId)
        && Wrangle.Read(data, ref byteOffset, out ExplicitlyHidden)
        && Wrangle.Read(data, ref byteOffset, out Flying)
        && Wrangle.Read(data, ref byteOffset, out Hp)
        && Wrangle.Read(data, ref byteOffset, out HpMax)
        && Wrangle.Read(data, ref byteOffset, out Inventory)
        && Wrangle.Read(data, ref byteOffset, out Position)
        && Wrangle.Read(data, ref byteOffset, out Rotation)
        && Wrangle.Read(data, ref byteOffset, out Scale)
        && Wrangle.Read(data, ref byteOffset, out Stats)
        && Wrangle.Read(data, ref byteOffset, out StatsMax)
        && Wrangle.Read(data, ref byteOffset, out TorchState)
        ;
      return success;
    }

    /// <summary>
    /// Matches the 93 in Write; MsgId returns this value.
    /// </summary>
    public int MsgKind = 93;

    public string Alias;
    public Bounce.Unmanaged.NGuid BoardId;
    public Bounce.Unmanaged.NGuid CreatureId;
    public bool ExplicitlyHidden;
    public bool Flying;
    public float Hp;
    public float HpMax;
    public string Inventory;
    public float[] Position;
    public float[] Rotation;
    public float Scale;
    public float[] Stats;
    public float[] StatsMax;
    public bool TorchState;
  }

  /// <summary>
  /// No fields; header 3, 94 and the request id.
  /// </summary>
  public class Api3CampaignSettingsGet2Request : WsRequestMsg {


    public void Reset()
    {
    }

    public override void Write(NativeList<byte> data, int requestId)
    {
      Wrangle.WriteMsgId(data, 3, 94);
      Wrangle.Write(data, requestId);
    }

  }

  /// <summary>
  /// Adds LengthUnitNames and LengthUnitSizes to the fields of Api3CampaignSettingsGetResponse.
  /// Both sort before ResCode, so ResCode becomes the third read and is assigned only after both
  /// unit arrays succeed.
  /// </summary>
  public class Api3CampaignSettingsGet2Response : WsResponseMsg
  {
    public override bool Read(NativeRefView<byte> data, ref int byteOffset)
    {
        return Wrangle.Read(data, ref byteOffset, out LengthUnitNames)
    && Wrangle.Read(data, ref byteOffset, out LengthUnitSizes)
    && Wrangle.Read(data, ref byteOffset, out ResCode)
    && Wrangle.Read(data, ref byteOffset, out SnapToGridDefault)
    && Wrangle.Read(data, ref byteOffset, out StatNames);
    }
    public string[] LengthUnitNames;
    public float[] LengthUnitSizes;
    public int ResCode;
    public bool SnapToGridDefault;
    public string[] StatNames;
  }
  ///Sets the length unit names and sizes.
  public class Api3LengthUnitsSetRequest : WsRequestMsg {


    public void Reset(
      string[] _unitNames
    , float[] _unitSizes)
    {
      UnitNames = _unitNames;
      UnitSizes = _unitSizes;
    }

    public override void Write(NativeList<byte> data, int requestId)
    {
      // Header 3, 95, the request id, then names before sizes.
      Wrangle.WriteMsgId(data, 3, 95);
      Wrangle.Write(data, requestId);
      Wrangle.Write(data, UnitNames);
      Wrangle.Write(data, UnitSizes);
    }


    public string[] UnitNames;
    public float[] UnitSizes;
  }

  /// <summary>
  /// ResCode only.
  /// </summary>
  public class Api3LengthUnitsSetResponse : WsResponseMsg
  {
    public override bool Read(NativeRefView<byte> data, ref int byteOffset)
    {
        return Wrangle.Read(data, ref byteOffset, out ResCode);
    }
    public int ResCode;
  }

  /// <summary>
  /// Event under id 96, carrying the same two arrays in the same order as
  /// Api3LengthUnitsSetRequest.
  /// </summary>
  public class Api3LengthUnitsWereSet : IWsMsg
  {
    internal VerySimpleThreadSafePool<Api3LengthUnitsWereSet> Pool;
    public void ReturnToPool()
    {
      Pool.ReturnItem(this);
    }

    public void Reset(
      string[] _unitNames
    , float[] _unitSizes)
    {
      UnitNames = _unitNames;
      UnitSizes = _unitSizes;
    }

    public int MsgId { get { return MsgKind; } }
    public void Write(NativeList<byte> data)
    {
      Wrangle.WriteMsgId(data, 3, 96);
      Wrangle.Write(data, UnitNames);
      Wrangle.Write(data, UnitSizes);
    }

    public bool Read(NativeRefView<byte> data, ref int byteOffset)
    {
      bool success = Wrangle.Read(data, ref byteOffset, out UnitNames)
        && Wrangle.Read(data, ref byteOffset, out UnitSizes)
        ;
      return success;
    }

    public int MsgKind = 96;

    public string[] UnitNames;
    public float[] UnitSizes;
  }
  ///Will add a new board to the campaign and subscribe it.
  public class Api3BoardAddNewAndSubscribeRequest : WsRequestMsg {


    /// <summary>
    /// Stores both values; MakeDefault sorts before Name, so Write emits the bool first.
    /// </summary>
    public void Reset(
      bool _makeDefault
    , string _name)
    {
      MakeDefault = _makeDefault;
      Name = _name;
    }

    public override void Write(NativeList<byte> data, int requestId)
    {
      Wrangle.WriteMsgId(data, 3, 100);
      Wrangle.Write(data, requestId);
      Wrangle.Write(data, MakeDefault);
      // Name carries the same extra 150 used for Alias elsewhere.
      Wrangle.Write(data, Name, 150);
    }


    public bool MakeDefault;
    public string Name;
  }

  /// <summary>
  /// BoardId sorts before ResCode, so ResCode is assigned only after the BoardId read succeeds.
  /// </summary>
  public class Api3BoardAddNewAndSubscribeResponse : WsResponseMsg
  {
    public override bool Read(NativeRefView<byte> data, ref int byteOffset)
    {
        return Wrangle.Read(data, ref byteOffset, out BoardId)
    && Wrangle.Read(data, ref byteOffset, out ResCode);
    }
    public Bounce.Unmanaged.NGuid BoardId;
    public int ResCode;
  }
}
