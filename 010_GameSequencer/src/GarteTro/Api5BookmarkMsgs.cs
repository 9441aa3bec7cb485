/*
 * Serializes and decodes one group of socket messages for bookmarks, board state and
 * unique-creature control. Request classes only write, and they write a header through
 * WriteMsgId(data, 5, kind), then the caller's requestId, then their fields. Response classes only
 * read: they decode fields in a fixed order, with the result code last. The IWsMsg classes both
 * write and read, carry a MsgKind equal to their header kind, and write no requestId. Their Reset
 * refills every field so that pooled instances can be reused, and ReturnToPool gives the instance
 * back to its pool.
 */
using System.Collections.Generic;
using Unity.Collections;
using Bounce.Unmanaged;

namespace GarteTro {
  // #1
  public class Api5BookmarkSetResponse : WsResponseMsg {
    /// <summary>
    /// Result code, the only value in this response's body, so Read consumes a single int.
    /// </summary>
    public int ResCode;

    public override bool Read(NativeRefView<byte> data, ref int byteOffset) {
      return 
        Wrangle.Read(data, ref byteOffset, out ResCode)
     ;
    }
  }

  // #2
  public class Api5BookmarkWasSet : IWsMsg {
    /// <summary>
    /// Equals the kind passed to WriteMsgId in Write, but Write uses the literal 6 rather than this
    /// field, so a change to one has to be made to the other as well.
    /// </summary>
    public int MsgKind = 6;
    /// <summary>
    /// Assigned by whoever creates the instance; ReturnToPool depends on it to hand the object
    /// back.
    /// </summary>
    internal VerySimpleThreadSafePool<Api5BookmarkWasSet> Pool;

    public Api5Bookmark Bookmark;

    /// <summary>
    /// After this call the instance can be handed out and overwritten again, so no reference to it
    /// or its fields should be used afterwards.
    /// </summary>
    public void ReturnToPool() { Pool.ReturnItem(this); }

    /// <summary>
    /// Overwrites the only payload field, so a reused pooled instance carries nothing from its
    /// previous message.
    /// </summary>
    public void Reset(Api5Bookmark _bookmark) {
      Bookmark = _bookmark;
    }

    public int MsgId { get { return MsgKind; } }

    public void Write(NativeList<byte> data) {
      // Only the header precedes the payload, with no requestId, and Read below starts at the
      // bookmark, so the header must already be consumed when Read is called.
      Wrangle.WriteMsgId(data, 5, 6);
      Wrangle.Write( data, Bookmark );
    }

    public bool Read(NativeRefView<byte> data, ref int byteOffset) {
      return 
        Wrangle.Read( data, ref byteOffset, out Bookmark )
     ;
    }
  }

  // #3
  public class Api5BookmarkUpdateNameRequest : WsRequestMsg {
    public NGuid BookmarkId;
    public string Name;

    public void Reset( NGuid _bookmarkId, string _name) {
      BookmarkId = _bookmarkId;
      Name = _name;
    }

    /// <summary>
    /// The wire order is header (group 5, kind 7), requestId, BookmarkId, then Name; any decoder
    /// has to read the fields in exactly this sequence.
    /// </summary>
    public override void Write(NativeList<byte> data, int requestId) {
      Wrangle.WriteMsgId(data, 5, 7 );
      Wrangle.Write( data, requestId );
      Wrangle.Write( data, BookmarkId );
      // The same 300 is passed when Api5BookmarkNameUpdated writes Name, so both writes of a
      // bookmark name use matching arguments.
      Wrangle.Write( data, Name, 300 );
    }
  }

  // #4
  public class Api5BookmarkUpdateNameResponse : WsResponseMsg {
    public int ResCode;

    public override bool Read(NativeRefView<byte> data, ref int byteOffset) {
      return 
        Wrangle.Read(data, ref byteOffset, out ResCode)
     ;
    }
  }

  // #5
  public class Api5BookmarkNameUpdated : IWsMsg {
    /// <summary>
    /// Kept equal to the literal 8 in Write; MsgId reports this field, not the header actually
    /// written.
    /// </summary>
    public int MsgKind = 8;
    internal VerySimpleThreadSafePool<Api5BookmarkNameUpdated> Pool;

    public NGuid BookmarkId;
    public string Name;

    public void ReturnToPool() { Pool.ReturnItem(this); }

    public void Reset(NGuid _bookmarkId, string _name) {
      BookmarkId = _bookmarkId;
      Name = _name;
    }

    public int MsgId { get { return MsgKind; } }

    public void Write(NativeList<byte> data) {
      Wrangle.WriteMsgId(data, 5, 8);
      Wrangle.Write( data, BookmarkId );
      Wrangle.Write( data, Name, 300 );
    }

    /// <summary>
    /// The &amp;&amp; chain stops at the first failed read and returns false, and by then
    /// byteOffset may already have advanced past BookmarkId while Name holds whatever the failed
    /// out read assigned.
    /// </summary>
    public bool Read(NativeRefView<byte> data, ref int byteOffset) {
      return 
        Wrangle.Read(data, ref byteOffset, out BookmarkId)&&
        Wrangle.Read(data, ref byteOffset, out Name)
     ;
    }
  }

  // #6
  public class Api5BookmarkUpdateLinkRequest : WsRequestMsg {
    public NGuid BookmarkId;
    public string Link;

    public void Reset( NGuid _bookmarkId, string _link) {
      BookmarkId = _bookmarkId;
      Link = _link;
    }

    /// <summary>
    /// Same layout as the name-update request, with kind 9 and Link in the place of Name.
    /// </summary>
    public override void Write(NativeList<byte> data, int requestId) {
      Wrangle.WriteMsgId(data, 5, 9 );
      Wrangle.Write( data, requestId );
      Wrangle.Write( data, BookmarkId );
      Wrangle.Write( data, Link, 300 );
    }
  }

  // #7
  public class Api5BookmarkUpdateLinkResponse : WsResponseMsg {
    public int ResCode;

    public override bool Read(NativeRefView<byte> data, ref int byteOffset) {
      return 
        Wrangle.Read(data, ref byteOffset, out ResCode)
     ;
    }
  }

  // #8
  public class Api5BookmarkLinkUpdated : IWsMsg {
    /// <summary>
    /// Kept equal to the literal 10 in Write.
    /// </summary>
    public int MsgKind = 10;
    internal VerySimpleThreadSafePool<Api5BookmarkLinkUpdated> Pool;

    public NGuid BookmarkId;
    public string Link;

    public void ReturnToPool() { Pool.ReturnItem(this); }

    public void Reset(NGuid _bookmarkId, string _link) {
      BookmarkId = _bookmarkId;
      Link = _link;
    }

    public int MsgId { get { return MsgKind; } }

    public void Write(NativeList<byte> data) {
      Wrangle.WriteMsgId(data, 5, 10);
      Wrangle.Write( data, BookmarkId );
      Wrangle.Write( data, Link, 300 );
    }

    /// <summary>
    /// Reads in the same order Write writes after its header: the id first, then Link.
    /// </summary>
    public bool Read(NativeRefView<byte> data, ref int byteOffset) {
      return 
        Wrangle.Read(data, ref byteOffset, out BookmarkId)&&
        Wrangle.Read(data, ref byteOffset, out Link)
     ;
    }
  }

  // #9
  public class Api5BookmarkListCurrentCampaignRequest : WsRequestMsg {

    /// <summary>
    /// Nothing to reset: this request carries no payload beyond its header and requestId.
    /// </summary>
    public void Reset() {
    }

    public override void Write(NativeList<byte> data, int requestId) {
      Wrangle.WriteMsgId(data, 5, 11 );
      Wrangle.Write( data, requestId );
    }
  }

  // #10
  public class Api5BookmarkListCurrentCampaignResponse : WsResponseMsg {
    public List<Api5Bookmark> Bookmarks;
    public int ResCode;

    /// <summary>
    /// Bookmarks decodes first; if that read fails, ResCode is never read and Read returns false.
    /// </summary>
    public override bool Read(NativeRefView<byte> data, ref int byteOffset) {
      return 
        Wrangle.Read( data, ref byteOffset, out Bookmarks )&&
        Wrangle.Read(data, ref byteOffset, out ResCode)
     ;
    }
  }

  // #11
  public class Api5GetBoardStateRequest : WsRequestMsg {
    public NGuid NonCritBoardId;

    public void Reset( NGuid _nonCritBoardId) {
      NonCritBoardId = _nonCritBoardId;
    }

    public override void Write(NativeList<byte> data, int requestId) {
      Wrangle.WriteMsgId(data, 5, 12 );
      Wrangle.Write( data, requestId );
      // The whole payload after requestId is this single id.
      Wrangle.Write( data, NonCritBoardId );
    }
  }

  // #12
  public class Api5GetBoardStateResponse : WsResponseMsg {
    public Api5BoardState BoardState;
    public int ResCode;

    /// <summary>
    /// The board state is read before ResCode, so a failed board-state read leaves ResCode unread.
    /// </summary>
    public override bool Read(NativeRefView<byte> data, ref int byteOffset) {
      return 
        Wrangle.Read( data, ref byteOffset, out BoardState )&&
        Wrangle.Read(data, ref byteOffset, out ResCode)
     ;
    }
  }

  // #13
  public class Api5CampaignGiveControlOfUniqueCreatureRequest : WsRequestMsg {
    public NGuid CampaignId;
    public NGuid CreatureId;
    public NGuid UserId;

    public void Reset( NGuid _campaignId, NGuid _creatureId, NGuid _userId) {
      CampaignId = _campaignId;
      CreatureId = _creatureId;
      UserId = _userId;
    }

    /// <summary>
    /// The wire order is CampaignId, CreatureId, UserId. The remove-control request writes an
    /// identical layout, so only kind 13 versus 15 tells them apart.
    /// </summary>
    public override void Write(NativeList<byte> data, int requestId) {
      Wrangle.WriteMsgId(data, 5, 13 );
      Wrangle.Write( data, requestId );
      Wrangle.Write( data, CampaignId );
      Wrangle.Write( data, CreatureId );
      Wrangle.Write( data, UserId );
    }
  }

  // #14
  public class Api5CampaignGiveControlOfUniqueCreatureResponse : WsResponseMsg {
    public int ResCode;

    public override bool Read(NativeRefView<byte> data, ref int byteOffset) {
      return 
        Wrangle.Read(data, ref byteOffset, out ResCode)
     ;
    }
  }

  // #15
  public class Api5UniqueCreatureOwnerAdded : IWsMsg {
    /// <summary>
    /// Kept equal to the literal 14 in Write.
    /// </summary>
    public int MsgKind = 14;
    internal VerySimpleThreadSafePool<Api5UniqueCreatureOwnerAdded> Pool;

    public NGuid CreatureId;
    public NGuid UserId;

    public void ReturnToPool() { Pool.ReturnItem(this); }

    /// <summary>
    /// Unlike the give-control request, this message has no campaign id, only the creature and the
    /// user.
    /// </summary>
    public void Reset(NGuid _creatureId, NGuid _userId) {
      CreatureId = _creatureId;
      UserId = _userId;
    }

    public int MsgId { get { return MsgKind; } }

    public void Write(NativeList<byte> data) {
      Wrangle.WriteMsgId(data, 5, 14);
      Wrangle.Write( data, CreatureId );
      Wrangle.Write( data, UserId );
    }

    /// <summary>
    /// Mirrors Write's order. Both fields are NGuid, so swapping these two reads would still
    /// succeed but would exchange creature and user without any error.
    /// </summary>
    public bool Read(NativeRefView<byte> data, ref int byteOffset) {
      return 
        Wrangle.Read(data, ref byteOffset, out CreatureId)&&
        Wrangle.Read(data, ref byteOffset, out UserId)
     ;
    }
  }

  // #16
  public class Api5CampaignRemoveControlOfUniqueCreatureRequest : WsRequestMsg {
    public NGuid CampaignId;
    public NGuid CreatureId;
    public NGuid UserId;

    public void Reset( NGuid _campaignId, NGuid _creatureId, NGuid _userId) {
      CampaignId = _campaignId;
      CreatureId = _creatureId;
      UserId = _userId;
    }

    /// <summary>
    /// Same layout as the give-control request; only kind 15 differs.
    /// </summary>
    public override void Write(NativeList<byte> data, int requestId) {
      Wrangle.WriteMsgId(data, 5, 15 );
      Wrangle.Write( data, requestId );
      Wrangle.Write( data, CampaignId );
      Wrangle.Write( data, CreatureId );
      Wrangle.Write( data, UserId );
    }
  }

  // #17
  public class Api5CampaignRemoveControlOfUniqueCreatureResponse : WsResponseMsg {
    public int ResCode;

    public override bool Read(NativeRefView<byte> data, ref int byteOffset) {
      return 
        Wrangle.Read(data, ref byteOffset, out ResCode)
     ;
    }
  }

  // #18
  public class Api5UniqueCreatureOwnerRemoved : IWsMsg {
    /// <summary>
    /// Kept equal to the literal 16 in Write.
    /// </summary>
    public int MsgKind = 16;
    internal VerySimpleThreadSafePool<Api5UniqueCreatureOwnerRemoved> Pool;

    public NGuid CreatureId;
    public NGuid UserId;

    public void ReturnToPool() { Pool.ReturnItem(this); }

    public void Reset(NGuid _creatureId, NGuid _userId) {
      CreatureId = _creatureId;
      UserId = _userId;
    }

    public int MsgId { get { return MsgKind; } }

    public void Write(NativeList<byte> data) {
      Wrangle.WriteMsgId(data, 5, 16);
      Wrangle.Write( data, CreatureId );
      Wrangle.Write( data, UserId );
    }

    /// <summary>
    /// Same two-field decode as the owner-added message, and the same order matters.
    /// </summary>
    public bool Read(NativeRefView<byte> data, ref int byteOffset) {
      return 
        Wrangle.Read(data, ref byteOffset, out CreatureId)&&
        Wrangle.Read(data, ref byteOffset, out UserId)
     ;
    }
  }

  // #19
  public class Api5BookmarkGetRequest : WsRequestMsg {
    public NGuid BookmarkId;

    public void Reset( NGuid _bookmarkId) {
      BookmarkId = _bookmarkId;
    }

    /// <summary>
    /// The header, requestId, and then only the bookmark id.
    /// </summary>
    public override void Write(NativeList<byte> data, int requestId) {
      Wrangle.WriteMsgId(data, 5, 17 );
      Wrangle.Write( data, requestId );
      Wrangle.Write( data, BookmarkId );
    }
  }

  // #20
  public class Api5BookmarkGetResponse : WsResponseMsg {
    public Api5Bookmark Bookmark;
    public Api5CampaignInfo CampaignInfo;
    public int ResCode;

    /// <summary>
    /// Decodes three values in order (bookmark, campaign info, result code); the first failed read
    /// short-circuits the rest and makes Read return false.
    /// </summary>
    public override bool Read(NativeRefView<byte> data, ref int byteOffset) {
      return 
        Wrangle.Read( data, ref byteOffset, out Bookmark )&&
        Wrangle.Read( data, ref byteOffset, out CampaignInfo )&&
        Wrangle.Read(data, ref byteOffset, out ResCode)
     ;
    }
  }
}
