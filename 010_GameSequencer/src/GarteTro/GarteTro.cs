/*
 * Defines request, response and pushed message classes whose fields move into and out of a byte
 * buffer through Wrangle. A request is filled with Reset. Its Write then appends a message id made
 * of group 3 and a per-class number, then the caller's request id, then the fields in a fixed
 * order. A response's Read takes its fields back in its own fixed order, chaining Wrangle.Read
 * calls with && so decoding stops at the first failed read and returns false. Classes implementing
 * IWsMsg are pooled, carry no request id, can both write and read themselves, and report their
 * number through MsgId.
 */
namespace GarteTro {
  /// <summary>
  /// Request that sends an alias, a board id and a description, encoded under message number 101.
  /// </summary>
  public class Api3BoardUpdateInfoRequest : WsRequestMsg {
    public string  Alias;
    public Bounce.Unmanaged.NGuid  BoardId;
    public string  Description;
    /// <summary>
    /// Only stores the three arguments; nothing is encoded until Write is called, so the object can
    /// be reset and written again for each send.
    /// </summary>
    public void Reset (string _alias,Bounce.Unmanaged.NGuid _boardId,string _description) {
      Alias = _alias;
      BoardId = _boardId;
      Description = _description;
    }
    /// <summary>
    /// Appends to the end of data in the order id, request id, fields; the receiver decodes by
    /// position, so reordering these calls or changing a field's type changes the wire format.
    /// </summary>
    public override void Write (Unity.Collections.NativeList<byte> data,int requestId) {
      // The pair (3, 101) selects this message type on the receiving side; every class in this
      // namespace uses group 3 with its own second number.
      Wrangle.WriteMsgId(data,3,101);
      // The request id goes right after the message id, ahead of any field, so a response can be
      // matched to the request that caused it.
      Wrangle.Write(data,requestId);
      // The two string fields are written with the extra arguments 150 and 400 while some other
      // strings in this namespace are written without one, so the overload chosen here must match
      // what the receiver reads.
      Wrangle.Write(data,this.Alias,150);
      Wrangle.Write(data,this.BoardId);
      Wrangle.Write(data,this.Description,400);
    }
  }
  /// <summary>
  /// Reply whose whole body is a single int result code.
  /// </summary>
  public class Api3BoardUpdateInfoResponse : WsResponseMsg {
    public int  ResCode;
    /// <summary>
    /// Read starts directly at the result code, so the caller must already have moved byteOffset
    /// past any header in front of it; the return value is whatever Wrangle.Read reports for that
    /// one field.
    /// </summary>
    public override bool Read(Bounce.Unmanaged.NativeRefView<byte> data,ref int byteOffset) {
      return Wrangle.Read(data,ref byteOffset,out this.ResCode);
    }
  }
  /// <summary>
  /// Chat request with a list of attachments, a body and a single target, encoded under number 102.
  /// </summary>
  public class Api3SendChatMessageRequest : WsRequestMsg {
    public string[]  Attachments;
    public string  Body;
    public string  Target;
    public void Reset (string[] _attachments,string _body,string _target) {
      Attachments = _attachments;
      Body = _body;
      Target = _target;
    }
    /// <summary>
    /// Example: after Reset(new[]{"a"}, "hi", "t") and Write(data, 5), data gains the id (3, 102),
    /// then 5, then the attachment array, the body and the target, in that order.
    /// </summary>
    public override void Write (Unity.Collections.NativeList<byte> data,int requestId) {
      Wrangle.WriteMsgId(data,3,102);
      Wrangle.Write(data,requestId);
      // The array is written with no extra argument, unlike Body and Target.
      Wrangle.Write(data,this.Attachments);
      Wrangle.Write(data,this.Body,400);
      Wrangle.Write(data,this.Target,150);
    }
  }
  /// <summary>
  /// Reply to the single-target chat request; only ResCodeSuccess is named here, and other codes
  /// have no constants in this class.
  /// </summary>
  public class Api3SendChatMessageResponse : WsResponseMsg {
    public int  ResCode;
    /// <summary>
    /// A ResCode equal to 0 is the one value this class names as success.
    /// </summary>
    public const int ResCodeSuccess = 0;
    public override bool Read(Bounce.Unmanaged.NativeRefView<byte> data,ref int byteOffset) {
      return Wrangle.Read(data,ref byteOffset,out this.ResCode);
    }
  }
  /// <summary>
  /// Same layout as the single-target chat request except that Target is an array, and it is
  /// encoded under its own number, 103, so the receiver can tell the two shapes apart.
  /// </summary>
  public class Api3SendChatMessageExplicitMultiRequest : WsRequestMsg {
    public string[]  Attachments;
    public string  Body;
    public string[]  Target;
    public void Reset (string[] _attachments,string _body,string[] _target) {
      Attachments = _attachments;
      Body = _body;
      Target = _target;
    }
    /// <summary>
    /// Field order matches Api3SendChatMessageRequest, and only the encoding of the last field
    /// differs.
    /// </summary>
    public override void Write (Unity.Collections.NativeList<byte> data,int requestId) {
      Wrangle.WriteMsgId(data,3,103);
      Wrangle.Write(data,requestId);
      Wrangle.Write(data,this.Attachments);
      Wrangle.Write(data,this.Body,400);
      Wrangle.Write(data,this.Target);
    }
  }
  public class Api3SendChatMessageExplicitMultiResponse : WsResponseMsg {
    public int  ResCode;
    public override bool Read(Bounce.Unmanaged.NativeRefView<byte> data,ref int byteOffset) {
      return Wrangle.Read(data,ref byteOffset,out this.ResCode);
    }
  }
  /// <summary>
  /// Pushed chat message, number 104: it has no request id and both writes and reads itself, so the
  /// same class encodes and decodes it.
  /// </summary>
  public class Api3ChatMessage : IWsMsg {
    /// <summary>
    /// Pool the instance goes back to; ReturnToPool dereferences it, so it must be assigned before
    /// that call.
    /// </summary>
    internal VerySimpleThreadSafePool<Api3ChatMessage> Pool;
    public string[]  Attachments;
    public string  Board;
    public string  Body;
    public string  Sender;
    public string  Target;
    /// <summary>
    /// Hands this instance back to its pool; the caller should not keep using it afterwards, since
    /// the pool may give it out again and Reset may overwrite its fields.
    /// </summary>
    public void ReturnToPool () {
      this.Pool.ReturnItem(this);
    }
    /// <summary>
    /// Arrays are stored by reference, so later changes to the caller's attachments array show up
    /// here and in any later Write.
    /// </summary>
    public void Reset (string[] _attachments,string _board,string _body,string _sender,string _target) {
      Attachments = _attachments;
      Board = _board;
      Body = _body;
      Sender = _sender;
      Target = _target;
    }
    /// <summary>
    /// Returns the MsgKind field rather than a constant, so it reports whatever that public field
    /// holds at the time.
    /// </summary>
    public int MsgId {
      get {
        return this.MsgKind;
      }
    }
    /// <summary>
    /// Writes no request id, unlike the request classes, so the byte layout is id (3, 104) followed
    /// directly by the five fields.
    /// </summary>
    public void Write (Unity.Collections.NativeList<byte> data) {
      Wrangle.WriteMsgId(data,3,104);
      Wrangle.Write(data,this.Attachments);
      Wrangle.Write(data,this.Board,150);
      Wrangle.Write(data,this.Body,400);
      Wrangle.Write(data,this.Sender,150);
      Wrangle.Write(data,this.Target,150);
    }
    /// <summary>
    /// Reads the fields in the same order Write emits them but does not read the message id, so
    /// byteOffset must already point past it; if one read fails, the &amp;&amp; chain skips the
    /// rest and those fields keep their earlier values.
    /// </summary>
    public bool Read (Bounce.Unmanaged.NativeRefView<byte> data,ref int byteOffset) {
      return Wrangle.Read(data,ref byteOffset,out this.Attachments) &&
             Wrangle.Read(data,ref byteOffset,out this.Board) &&
             Wrangle.Read(data,ref byteOffset,out this.Body) &&
             Wrangle.Read(data,ref byteOffset,out this.Sender) &&
             Wrangle.Read(data,ref byteOffset,out this.Target);
    }
    /// <summary>
    /// Initialised to 104 to match the number passed to WriteMsgId in Write; both must change
    /// together.
    /// </summary>
    public int MsgKind = 104;
  }
  /// <summary>
  /// Asks for an upload location for sector data, number 106; the sector ids are packed into one
  /// uint whose layout is not given here.
  /// </summary>
  public class Api3GetSectorUploadUrlRequest : WsRequestMsg {
    public Bounce.Unmanaged.NGuid  Checksum;
    public int  Format;
    public Bounce.Unmanaged.NGuid  NonCritBoardId;
    public Bounce.Unmanaged.NGuid  NonCritCampaignId;
    public uint  PackedSectorIds;
    public void Reset (Bounce.Unmanaged.NGuid _checksum,int _format,Bounce.Unmanaged.NGuid _nonCritBoardId,Bounce.Unmanaged.NGuid _nonCritCampaignId,uint _packedSectorIds) {
      Checksum = _checksum;
      Format = _format;
      NonCritBoardId = _nonCritBoardId;
      NonCritCampaignId = _nonCritCampaignId;
      PackedSectorIds = _packedSectorIds;
    }
    /// <summary>
    /// Example: the fields follow the request id in declaration order, Checksum, Format, the two
    /// NonCrit ids and then PackedSectorIds.
    /// </summary>
    public override void Write (Unity.Collections.NativeList<byte> data,int requestId) {
      Wrangle.WriteMsgId(data,3,106);
      Wrangle.Write(data,requestId);
      Wrangle.Write(data,this.Checksum);
      Wrangle.Write(data,this.Format);
      Wrangle.Write(data,this.NonCritBoardId);
      Wrangle.Write(data,this.NonCritCampaignId);
      Wrangle.Write(data,this.PackedSectorIds);
    }
  }
  /// <summary>
  /// Reply carrying a result code, a token and a URL; the token is what the commit request below
  /// sends back as UploadToken.
  /// </summary>
  public class Api3GetSectorUploadUrlResponse : WsResponseMsg {
    public int  ResCode;
    public string  Token;
    public string  Url;
    /// <summary>
    /// The result code is read first here, so a failure to read it stops decoding before Token and
    /// Url are touched.
    /// </summary>
    public override bool Read(Bounce.Unmanaged.NativeRefView<byte> data,ref int byteOffset) {
      return Wrangle.Read(data,ref byteOffset,out this.ResCode) &&
             Wrangle.Read(data,ref byteOffset,out this.Token) &&
             Wrangle.Read(data,ref byteOffset,out this.Url);
    }
  }
  /// <summary>
  /// Commits an upload earlier obtained with Api3GetSectorUploadUrlRequest, number 107, passing the
  /// returned token back together with a state-file flag and a global id.
  /// </summary>
  public class Api3CommitSectorUploadRequest : WsRequestMsg {
    public bool  IsStateFile;
    public ulong  MostRecentGlobalId;
    public Bounce.Unmanaged.NGuid  NonCritBoardId;
    public Bounce.Unmanaged.NGuid  NonCritCampaignId;
    public string  UploadToken;
    public void Reset (bool _isStateFile,ulong _mostRecentGlobalId,Bounce.Unmanaged.NGuid _nonCritBoardId,Bounce.Unmanaged.NGuid _nonCritCampaignId,string _uploadToken) {
      IsStateFile = _isStateFile;
      MostRecentGlobalId = _mostRecentGlobalId;
      NonCritBoardId = _nonCritBoardId;
      NonCritCampaignId = _nonCritCampaignId;
      UploadToken = _uploadToken;
    }
    public override void Write (Unity.Collections.NativeList<byte> data,int requestId) {
      Wrangle.WriteMsgId(data,3,107);
      Wrangle.Write(data,requestId);
      Wrangle.Write(data,this.IsStateFile);
      Wrangle.Write(data,this.MostRecentGlobalId);
      Wrangle.Write(data,this.NonCritBoardId);
      Wrangle.Write(data,this.NonCritCampaignId);
      // UploadToken is written without the extra argument the other string writes in this
      // namespace take.
      Wrangle.Write(data,this.UploadToken);
    }
  }
  public class Api3CommitSectorUploadResponse : WsResponseMsg {
    public int  ResCode;
    public override bool Read(Bounce.Unmanaged.NativeRefView<byte> data,ref int byteOffset) {
      return Wrangle.Read(data,ref byteOffset,out this.ResCode);
    }
  }
  /// <summary>
  /// Sends an Api3Atmosphere0 value, number 108; this class holds no board id, so which board it
  /// applies to is not carried in this message.
  /// </summary>
  public class Api3UpdateBoardAtmosphereState0Request : WsRequestMsg {
    public Api3Atmosphere0  Atmosphere;
    public void Reset (Api3Atmosphere0 _atmosphere) {
      Atmosphere = _atmosphere;
    }
    public override void Write (Unity.Collections.NativeList<byte> data,int requestId) {
      Wrangle.WriteMsgId(data,3,108);
      Wrangle.Write(data,requestId);
      // Passed with in, so Write receives a read-only reference to the field instead of a by-value
      // argument.
      Wrangle.Write(data,in this.Atmosphere);
    }
  }
  public class Api3UpdateBoardAtmosphereState0Response : WsResponseMsg {
    public int  ResCode;
    public override bool Read(Bounce.Unmanaged.NativeRefView<byte> data,ref int byteOffset) {
      return Wrangle.Read(data,ref byteOffset,out this.ResCode);
    }
  }
  /// <summary>
  /// Sends a single byte colour index, number 109.
  /// </summary>
  public class Api3UpdateBoardMatState0Request : WsRequestMsg {
    public byte  BoardMatColorIndex;
    public void Reset (byte _boardMatColorIndex) {
      BoardMatColorIndex = _boardMatColorIndex;
    }
    public override void Write (Unity.Collections.NativeList<byte> data,int requestId) {
      Wrangle.WriteMsgId(data,3,109);
      Wrangle.Write(data,requestId);
      Wrangle.Write(data,this.BoardMatColorIndex);
    }
  }
  public class Api3UpdateBoardMatState0Response : WsResponseMsg {
    public int  ResCode;
    public override bool Read(Bounce.Unmanaged.NativeRefView<byte> data,ref int byteOffset) {
      return Wrangle.Read(data,ref byteOffset,out this.ResCode);
    }
  }
  /// <summary>
  /// Sends an Api3WaterState0, number 110, passed by read-only reference like the atmosphere
  /// request.
  /// </summary>
  public class Api3UpdateBoardWaterState0Request : WsRequestMsg {
    public Api3WaterState0  WaterState;
    public void Reset (Api3WaterState0 _waterState) {
      WaterState = _waterState;
    }
    public override void Write (Unity.Collections.NativeList<byte> data,int requestId) {
      Wrangle.WriteMsgId(data,3,110);
      Wrangle.Write(data,requestId);
      Wrangle.Write(data,in this.WaterState);
    }
  }
  public class Api3UpdateBoardWaterState0Response : WsResponseMsg {
    public int  ResCode;
    public override bool Read(Bounce.Unmanaged.NativeRefView<byte> data,ref int byteOffset) {
      return Wrangle.Read(data,ref byteOffset,out this.ResCode);
    }
  }
  /// <summary>
  /// Sends one float, number 111. Example: Reset(1.5f) then Write(data, 7) appends (3, 111), then
  /// 7, then 1.5f.
  /// </summary>
  public class Api3UpdateBoardNavState0Request : WsRequestMsg {
    public float  North;
    public void Reset (float _north) {
      North = _north;
    }
    public override void Write (Unity.Collections.NativeList<byte> data,int requestId) {
      Wrangle.WriteMsgId(data,3,111);
      Wrangle.Write(data,requestId);
      Wrangle.Write(data,this.North);
    }
  }
  public class Api3UpdateBoardNavState0Response : WsResponseMsg {
    public int  ResCode;
    public override bool Read(Bounce.Unmanaged.NativeRefView<byte> data,ref int byteOffset) {
      return Wrangle.Read(data,ref byteOffset,out this.ResCode);
    }
  }
  /// <summary>
  /// Requests board state for one board id, number 112.
  /// </summary>
  public class Api3GetBoardState0Request : WsRequestMsg {
    public Bounce.Unmanaged.NGuid  NonCritBoardId;
    public void Reset (Bounce.Unmanaged.NGuid _nonCritBoardId) {
      NonCritBoardId = _nonCritBoardId;
    }
    public override void Write (Unity.Collections.NativeList<byte> data,int requestId) {
      Wrangle.WriteMsgId(data,3,112);
      Wrangle.Write(data,requestId);
      Wrangle.Write(data,this.NonCritBoardId);
    }
  }
  /// <summary>
  /// Unlike most replies here, the result code comes last, after the board state and the bookmark
  /// array.
  /// </summary>
  public class Api3GetBoardState0Response : WsResponseMsg {
    public Api3BoardState0  BoardState;
    public Api3BookmarkItem[]  Bookmarks;
    public int  ResCode;
    /// <summary>
    /// Because ResCode is read last, a failed read of BoardState or Bookmarks returns false before
    /// ResCode is read, leaving it at its earlier value.
    /// </summary>
    public override bool Read(Bounce.Unmanaged.NativeRefView<byte> data,ref int byteOffset) {
      return Wrangle.Read(data,ref byteOffset,out this.BoardState) &&
             Wrangle.Read(data,ref byteOffset,out this.Bookmarks) &&
             Wrangle.Read(data,ref byteOffset,out this.ResCode);
    }
  }
  /// <summary>
  /// Sends an array of ushort sub-board ids, number 113; the reply returns one long array of masks.
  /// </summary>
  public class Api3GetSubBoardSectorMasks0Request : WsRequestMsg {
    public ushort[]  SubBoardIds;
    public void Reset (ushort[] _subBoardIds) {
      SubBoardIds = _subBoardIds;
    }
    public override void Write (Unity.Collections.NativeList<byte> data,int requestId) {
      Wrangle.WriteMsgId(data,3,113);
      Wrangle.Write(data,requestId);
      Wrangle.Write(data,this.SubBoardIds);
    }
  }
  public class Api3GetSubBoardSectorMasks0Response : WsResponseMsg {
    public long[]  Masks;
    public int  ResCode;
    public override bool Read(Bounce.Unmanaged.NativeRefView<byte> data,ref int byteOffset) {
      return Wrangle.Read(data,ref byteOffset,out this.Masks) &&
             Wrangle.Read(data,ref byteOffset,out this.ResCode);
    }
  }
  /// <summary>
  /// Sends sector masks and sub-board ids as two separate arrays, number 114; their lengths are not
  /// checked against each other here.
  /// </summary>
  public class Api3GetSubBoardSectorSummaries0Request : WsRequestMsg {
    public long[]  SectorMasks;
    public ushort[]  SubBoardIds;
    public void Reset (long[] _sectorMasks,ushort[] _subBoardIds) {
      SectorMasks = _sectorMasks;
      SubBoardIds = _subBoardIds;
    }
    public override void Write (Unity.Collections.NativeList<byte> data,int requestId) {
      Wrangle.WriteMsgId(data,3,114);
      Wrangle.Write(data,requestId);
      Wrangle.Write(data,this.SectorMasks);
      Wrangle.Write(data,this.SubBoardIds);
    }
  }
  /// <summary>
  /// Reply whose result code is a byte, not an int as in the other replies, and is read before the
  /// summaries.
  /// </summary>
  public class Api3GetSubBoardSectorSummaries0Response : WsResponseMsg {
    public byte  ResCode;
    public Api3SectorSummary0[]  Summaries;
    /// <summary>
    /// Order here is ResCode then Summaries, the reverse of the mask reply above, so each reply
    /// class must be decoded with its own Read.
    /// </summary>
    public override bool Read(Bounce.Unmanaged.NativeRefView<byte> data,ref int byteOffset) {
      return Wrangle.Read(data,ref byteOffset,out this.ResCode) &&
             Wrangle.Read(data,ref byteOffset,out this.Summaries);
    }
  }
  /// <summary>
  /// Same shape as the sector upload URL request minus the packed sector ids, under number 115.
  /// </summary>
  public class Api3GetNonuniqueCreaturesUploadUrlRequest : WsRequestMsg {
    public Bounce.Unmanaged.NGuid  Checksum;
    public int  Format;
    public Bounce.Unmanaged.NGuid  NonCritBoardId;
    public Bounce.Unmanaged.NGuid  NonCritCampaignId;
    public void Reset (Bounce.Unmanaged.NGuid _checksum,int _format,Bounce.Unmanaged.NGuid _nonCritBoardId,Bounce.Unmanaged.NGuid _nonCritCampaignId) {
      Checksum = _checksum;
      Format = _format;
      NonCritBoardId = _nonCritBoardId;
      NonCritCampaignId = _nonCritCampaignId;
    }
    public override void Write (Unity.Collections.NativeList<byte> data,int requestId) {
      Wrangle.WriteMsgId(data,3,115);
      Wrangle.Write(data,requestId);
      Wrangle.Write(data,this.Checksum);
      Wrangle.Write(data,this.Format);
      Wrangle.Write(data,this.NonCritBoardId);
      Wrangle.Write(data,this.NonCritCampaignId);
    }
  }
  public class Api3GetNonuniqueCreaturesUploadUrlResponse : WsResponseMsg {
    public int  ResCode;
    public string  Token;
    public string  Url;
    public override bool Read(Bounce.Unmanaged.NativeRefView<byte> data,ref int byteOffset) {
      return Wrangle.Read(data,ref byteOffset,out this.ResCode) &&
             Wrangle.Read(data,ref byteOffset,out this.Token) &&
             Wrangle.Read(data,ref byteOffset,out this.Url);
    }
  }
  /// <summary>
  /// Commits an upload obtained with Api3GetNonuniqueCreaturesUploadUrlRequest, number 116, by
  /// sending back its token.
  /// </summary>
  public class Api3CommitNonuniqueCreaturesUploadRequest : WsRequestMsg {
    public Bounce.Unmanaged.NGuid  NonCritBoardId;
    public Bounce.Unmanaged.NGuid  NonCritCampaignId;
    public string  UploadToken;
    public void Reset (Bounce.Unmanaged.NGuid _nonCritBoardId,Bounce.Unmanaged.NGuid _nonCritCampaignId,string _uploadToken) {
      NonCritBoardId = _nonCritBoardId;
      NonCritCampaignId = _nonCritCampaignId;
      UploadToken = _uploadToken;
    }
    public override void Write (Unity.Collections.NativeList<byte> data,int requestId) {
      Wrangle.WriteMsgId(data,3,116);
      Wrangle.Write(data,requestId);
      Wrangle.Write(data,this.NonCritBoardId);
      Wrangle.Write(data,this.NonCritCampaignId);
      Wrangle.Write(data,this.UploadToken);
    }
  }
  public class Api3CommitNonuniqueCreaturesUploadResponse : WsResponseMsg {
    public int  ResCode;
    public override bool Read(Bounce.Unmanaged.NativeRefView<byte> data,ref int byteOffset) {
      return Wrangle.Read(data,ref byteOffset,out this.ResCode);
    }
  }
  /// <summary>
  /// Carries no fields: Reset does nothing and Write emits only the id (3, 117) and the request id.
  /// </summary>
  public class Api3MarkBoardUpgradedForEarlyAccessRequest : WsRequestMsg {
    public void Reset () {
    }
    public override void Write (Unity.Collections.NativeList<byte> data,int requestId) {
      Wrangle.WriteMsgId(data,3,117);
      Wrangle.Write(data,requestId);
    }
  }
  public class Api3MarkBoardUpgradedForEarlyAccessResponse : WsResponseMsg {
    public int  ResCode;
    public override bool Read(Bounce.Unmanaged.NativeRefView<byte> data,ref int byteOffset) {
      return Wrangle.Read(data,ref byteOffset,out this.ResCode);
    }
  }
  /// <summary>
  /// Also field-free, differing from the previous request only by its number, 118.
  /// </summary>
  public class Api3MarkCampaignUpgradedForEarlyAccessRequest : WsRequestMsg {
    public void Reset () {
    }
    public override void Write (Unity.Collections.NativeList<byte> data,int requestId) {
      Wrangle.WriteMsgId(data,3,118);
      Wrangle.Write(data,requestId);
    }
  }
  public class Api3MarkCampaignUpgradedForEarlyAccessResponse : WsResponseMsg {
    public int  ResCode;
    public override bool Read(Bounce.Unmanaged.NativeRefView<byte> data,ref int byteOffset) {
      return Wrangle.Read(data,ref byteOffset,out this.ResCode);
    }
  }
  /// <summary>
  /// Pushed notice, number 119, holding one campaign id; its Write and Read handle that single
  /// field.
  /// </summary>
  public class Api3CampaignUpgradedForEarlyAccess : IWsMsg {
    internal VerySimpleThreadSafePool<Api3CampaignUpgradedForEarlyAccess> Pool;
    public Bounce.Unmanaged.NGuid  CampaignId;
    public void ReturnToPool () {
      this.Pool.ReturnItem(this);
    }
    public void Reset (Bounce.Unmanaged.NGuid _campaignId) {
      CampaignId = _campaignId;
    }
    public int MsgId {
      get {
        return this.MsgKind;
      }
    }
    /// <summary>
    /// No request id is written, and Read below expects the offset to be past the message id
    /// already.
    /// </summary>
    public void Write (Unity.Collections.NativeList<byte> data) {
      Wrangle.WriteMsgId(data,3,119);
      Wrangle.Write(data,this.CampaignId);
    }
    public bool Read (Bounce.Unmanaged.NativeRefView<byte> data,ref int byteOffset) {
      return Wrangle.Read(data,ref byteOffset,out this.CampaignId);
    }
    /// <summary>
    /// Must stay equal to the 119 passed to WriteMsgId.
    /// </summary>
    public int MsgKind = 119;
  }
  /// <summary>
  /// Publishes a board with a description and a name, number 120; the reply returns the id of the
  /// published board.
  /// </summary>
  public class Api3PublishBoardRequest : WsRequestMsg {
    public Bounce.Unmanaged.NGuid  BoardId;
    public string  Description;
    public string  Name;
    public void Reset (Bounce.Unmanaged.NGuid _boardId,string _description,string _name) {
      BoardId = _boardId;
      Description = _description;
      Name = _name;
    }
    public override void Write (Unity.Collections.NativeList<byte> data,int requestId) {
      Wrangle.WriteMsgId(data,3,120);
      Wrangle.Write(data,requestId);
      Wrangle.Write(data,this.BoardId);
      Wrangle.Write(data,this.Description,400);
      Wrangle.Write(data,this.Name,150);
    }
  }
  /// <summary>
  /// PublishedBoardId is read before ResCode, so a failed id read means ResCode is never read.
  /// </summary>
  public class Api3PublishBoardResponse : WsResponseMsg {
    public Bounce.Unmanaged.NGuid  PublishedBoardId;
    public int  ResCode;
    public override bool Read(Bounce.Unmanaged.NativeRefView<byte> data,ref int byteOffset) {
      return Wrangle.Read(data,ref byteOffset,out this.PublishedBoardId) &&
             Wrangle.Read(data,ref byteOffset,out this.ResCode);
    }
  }
  public class Api3ListOwnPublishedBoardsRequest : WsRequestMsg {
    public void Reset () {
    }
    public override void Write (Unity.Collections.NativeList<byte> data,int requestId) {
      Wrangle.WriteMsgId(data,3,121);
      Wrangle.Write(data,requestId);
    }
  }
  /// <summary>
  /// Lists the published board summaries first and the result code last.
  /// </summary>
  public class Api3ListOwnPublishedBoardsResponse : WsResponseMsg {
    public Api3PublishedBoardSummary0[]  Published;
    public int  ResCode;
    public override bool Read(Bounce.Unmanaged.NativeRefView<byte> data,ref int byteOffset) {
      return Wrangle.Read(data,ref byteOffset,out this.Published) &&
             Wrangle.Read(data,ref byteOffset,out this.ResCode);
    }
  }
  public class Api3DeletePublishedBoardRequest : WsRequestMsg {
    public Bounce.Unmanaged.NGuid  PublishedBoardId;
    public void Reset (Bounce.Unmanaged.NGuid _publishedBoardId) {
      PublishedBoardId = _publishedBoardId;
    }
    public override void Write (Unity.Collections.NativeList<byte> data,int requestId) {
      Wrangle.WriteMsgId(data,3,122);
      Wrangle.Write(data,requestId);
      Wrangle.Write(data,this.PublishedBoardId);
    }
  }
  public class Api3DeletePublishedBoardResponse : WsResponseMsg {
    public int  ResCode;
    public override bool Read(Bounce.Unmanaged.NativeRefView<byte> data,ref int byteOffset) {
      return Wrangle.Read(data,ref byteOffset,out this.ResCode);
    }
  }
  /// <summary>
  /// Sets the enabled flag of one published board, number 123, writing the bool before the id.
  /// </summary>
  public class Api3SetPublishedBoardStateRequest : WsRequestMsg {
    public bool  Enabled;
    public Bounce.Unmanaged.NGuid  PublishedBoardId;
    public void Reset (bool _enabled,Bounce.Unmanaged.NGuid _publishedBoardId) {
      Enabled = _enabled;
      PublishedBoardId = _publishedBoardId;
    }
    public override void Write (Unity.Collections.NativeList<byte> data,int requestId) {
      Wrangle.WriteMsgId(data,3,123);
      Wrangle.Write(data,requestId);
      Wrangle.Write(data,this.Enabled);
      Wrangle.Write(data,this.PublishedBoardId);
    }
  }
  public class Api3SetPublishedBoardStateResponse : WsResponseMsg {
    public int  ResCode;
    public override bool Read(Bounce.Unmanaged.NativeRefView<byte> data,ref int byteOffset) {
      return Wrangle.Read(data,ref byteOffset,out this.ResCode);
    }
  }
  /// <summary>
  /// Pushed notice, number 124, describing a published board; field order matches between Write and
  /// Read.
  /// </summary>
  public class Api3PublishedBoardUpdated : IWsMsg {
    internal VerySimpleThreadSafePool<Api3PublishedBoardUpdated> Pool;
    public string  Description;
    public bool  Enabled;
    public Bounce.Unmanaged.NGuid  GroupId;
    public string  GroupName;
    public string  Name;
    public Bounce.Unmanaged.NGuid  PublishedBoardId;
    public void ReturnToPool () {
      this.Pool.ReturnItem(this);
    }
    public void Reset (string _description,bool _enabled,Bounce.Unmanaged.NGuid _groupId,string _groupName,string _name,Bounce.Unmanaged.NGuid _publishedBoardId) {
      Description = _description;
      Enabled = _enabled;
      GroupId = _groupId;
      GroupName = _groupName;
      Name = _name;
      PublishedBoardId = _publishedBoardId;
    }
    public int MsgId {
      get {
        return this.MsgKind;
      }
    }
    /// <summary>
    /// The strings take the extra arguments 400 and 150 when written, while the bool and the two
    /// ids are written plainly.
    /// </summary>
    public void Write (Unity.Collections.NativeList<byte> data) {
      Wrangle.WriteMsgId(data,3,124);
      Wrangle.Write(data,this.Description,400);
      Wrangle.Write(data,this.Enabled);
      Wrangle.Write(data,this.GroupId);
      Wrangle.Write(data,this.GroupName,150);
      Wrangle.Write(data,this.Name,150);
      Wrangle.Write(data,this.PublishedBoardId);
    }
    /// <summary>
    /// Reads the six fields in Write's order; a failure part way returns false and leaves the
    /// remaining fields unchanged.
    /// </summary>
    public bool Read (Bounce.Unmanaged.NativeRefView<byte> data,ref int byteOffset) {
      return Wrangle.Read(data,ref byteOffset,out this.Description) &&
             Wrangle.Read(data,ref byteOffset,out this.Enabled) &&
             Wrangle.Read(data,ref byteOffset,out this.GroupId) &&
             Wrangle.Read(data,ref byteOffset,out this.GroupName) &&
             Wrangle.Read(data,ref byteOffset,out this.Name) &&
             Wrangle.Read(data,ref byteOffset,out this.PublishedBoardId);
    }
    /// <summary>
    /// Kept equal to the 124 passed to WriteMsgId.
    /// </summary>
    public int MsgKind = 124;
  }
  /// <summary>
  /// Pushed notice, number 125, carrying only the id of a deleted published board.
  /// </summary>
  public class Api3PublishedBoardDeleted : IWsMsg {
    internal VerySimpleThreadSafePool<Api3PublishedBoardDeleted> Pool;
    public Bounce.Unmanaged.NGuid  PublishedBoardId;
    public void ReturnToPool () {
      this.Pool.ReturnItem(this);
    }
    public void Reset (Bounce.Unmanaged.NGuid _publishedBoardId) {
      PublishedBoardId = _publishedBoardId;
    }
    public int MsgId {
      get {
        return this.MsgKind;
      }
    }
    public void Write (Unity.Collections.NativeList<byte> data) {
      Wrangle.WriteMsgId(data,3,125);
      Wrangle.Write(data,this.PublishedBoardId);
    }
    public bool Read (Bounce.Unmanaged.NativeRefView<byte> data,ref int byteOffset) {
      return Wrangle.Read(data,ref byteOffset,out this.PublishedBoardId);
    }
    public int MsgKind = 125;
  }
  /// <summary>
  /// Imports a published board under a given name, number 126; the reply's ImportedBoardId is read
  /// before its result code.
  /// </summary>
  public class Api3AddPublishedBoardToCampaignRequest : WsRequestMsg {
    public string  Name;
    public Bounce.Unmanaged.NGuid  PublishedBoardId;
    public void Reset (string _name,Bounce.Unmanaged.NGuid _publishedBoardId) {
      Name = _name;
      PublishedBoardId = _publishedBoardId;
    }
    public override void Write (Unity.Collections.NativeList<byte> data,int requestId) {
      Wrangle.WriteMsgId(data,3,126);
      Wrangle.Write(data,requestId);
      Wrangle.Write(data,this.Name,150);
      Wrangle.Write(data,this.PublishedBoardId);
    }
  }
  public class Api3AddPublishedBoardToCampaignResponse : WsResponseMsg {
    public Bounce.Unmanaged.NGuid  ImportedBoardId;
    public int  ResCode;
    public override bool Read(Bounce.Unmanaged.NativeRefView<byte> data,ref int byteOffset) {
      return Wrangle.Read(data,ref byteOffset,out this.ImportedBoardId) &&
             Wrangle.Read(data,ref byteOffset,out this.ResCode);
    }
  }
  /// <summary>
  /// Bookmark data sent as six separate arrays, number 127; entries belong together by index, and
  /// nothing here ties the array lengths together, so the caller keeps them parallel.
  /// </summary>
  public class Api3BookmarksSetRequest : WsRequestMsg {
    public string[]  Alias;
    public string[]  Description;
    public float[]  Height;
    public float[]  PosXs;
    public float[]  PosYs;
    public float[]  PosZs;
    public void Reset (string[] _alias,string[] _description,float[] _height,float[] _posXs,float[] _posYs,float[] _posZs) {
      Alias = _alias;
      Description = _description;
      Height = _height;
      PosXs = _posXs;
      PosYs = _posYs;
      PosZs = _posZs;
    }
    /// <summary>
    /// Each array is written on its own, in declaration order, with no per-element grouping.
    /// </summary>
    public override void Write (Unity.Collections.NativeList<byte> data,int requestId) {
      Wrangle.WriteMsgId(data,3,127);
      Wrangle.Write(data,requestId);
      Wrangle.Write(data,this.Alias);
      Wrangle.Write(data,this.Description);
      Wrangle.Write(data,this.Height);
      Wrangle.Write(data,this.PosXs);
      Wrangle.Write(data,this.PosYs);
      Wrangle.Write(data,this.PosZs);
    }
  }
  public class Api3BookmarksSetResponse : WsResponseMsg {
    public int  ResCode;
    public override bool Read(Bounce.Unmanaged.NativeRefView<byte> data,ref int byteOffset) {
      return Wrangle.Read(data,ref byteOffset,out this.ResCode);
    }
  }
  /// <summary>
  /// Asks to roll back a campaign's early access upgrade, number 128.
  /// </summary>
  public class Api3RollbackEarlyAccessCampaignUpgradeRequest : WsRequestMsg {
    public Bounce.Unmanaged.NGuid  CampaignId;
    public void Reset (Bounce.Unmanaged.NGuid _campaignId) {
      CampaignId = _campaignId;
    }
    public override void Write (Unity.Collections.NativeList<byte> data,int requestId) {
      Wrangle.WriteMsgId(data,3,128);
      Wrangle.Write(data,requestId);
      Wrangle.Write(data,this.CampaignId);
    }
  }
  public class Api3RollbackEarlyAccessCampaignUpgradeResponse : WsResponseMsg {
    public int  ResCode;
    public override bool Read(Bounce.Unmanaged.NativeRefView<byte> data,ref int byteOffset) {
      return Wrangle.Read(data,ref byteOffset,out this.ResCode);
    }
  }
  /// <summary>
  /// Pushed notice, number 129, with the same single-id layout as
  /// Api3CampaignUpgradedForEarlyAccess but its own number.
  /// </summary>
  public class Api3CampaignDowngradedFromEarlyAccess : IWsMsg {
    internal VerySimpleThreadSafePool<Api3CampaignDowngradedFromEarlyAccess> Pool;
    public Bounce.Unmanaged.NGuid  CampaignId;
    public void ReturnToPool () {
      this.Pool.ReturnItem(this);
    }
    public void Reset (Bounce.Unmanaged.NGuid _campaignId) {
      CampaignId = _campaignId;
    }
    public int MsgId {
      get {
        return this.MsgKind;
      }
    }
    public void Write (Unity.Collections.NativeList<byte> data) {
      Wrangle.WriteMsgId(data,3,129);
      Wrangle.Write(data,this.CampaignId);
    }
    public bool Read (Bounce.Unmanaged.NativeRefView<byte> data,ref int byteOffset) {
      return Wrangle.Read(data,ref byteOffset,out this.CampaignId);
    }
    /// <summary>
    /// Must match the 129 passed to WriteMsgId.
    /// </summary>
    public int MsgKind = 129;
  }
  /// <summary>
  /// Requests a campaign list for a session id, number 130, using the same
  /// id-then-request-id-then-field layout.
  /// </summary>
  public class Api3CampaignList3Request : WsRequestMsg {
    public Bounce.Unmanaged.NGuid  SessionId;
    public void Reset (Bounce.Unmanaged.NGuid _sessionId) {
      SessionId = _sessionId;
    }
    public override void Write (Unity.Collections.NativeList<byte> data,int requestId) {
      Wrangle.WriteMsgId(data,3,130);
      Wrangle.Write(data,requestId);
      Wrangle.Write(data,this.SessionId);
    }
  }
}
