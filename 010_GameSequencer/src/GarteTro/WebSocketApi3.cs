/*
 * Defines binary message types: three records that both write and read themselves, and
 * request/response pairs for campaign, board, creature, inventory, sync-file and error-report
 * calls. A caller fills a request with Reset. Its Write then appends a two-part message id, the
 * caller's requestId and the fields to a NativeList of bytes. The matching response's Read takes
 * its fields back out of a NativeRefView, starting at byteOffset. All encoding goes through
 * Wrangle overloads picked by field type, so each type's wire layout is simply the order of its
 * Write or Read calls; reads are chained with && and stop at the first field that fails.
 */
using System.Collections.Generic;
using GarteTro;
using Bounce.Unmanaged;
using System.Runtime.CompilerServices;

    //sectors
    namespace GarteTro
    {
        /// <summary>
        /// Record of two NGuid/string pairs and a sector id. Write and Read visit the five fields
        /// in the same order, and that shared order is the whole format. A field added to one
        /// method must go in at the same position in the other, or every field after it is decoded
        /// from the wrong bytes.
        /// </summary>
        public class Api3SectorSummary0 : IWsData
        {
            public Bounce.Unmanaged.NGuid AdditiveFileChecksum;
            public string AdditiveFileUrl;
            public Bounce.Unmanaged.NGuid PersistFileChecksum;
            public string PersistFileUrl;
            /// <summary>
            /// A uint, unlike the int ids used in the message headers; Wrangle is picked by static
            /// type, so changing this to int would select a different overload on both sides.
            /// </summary>
            public uint SubBoardSectorId;

            /// <summary>
            /// Writes no header or count of its own for the record, only the five fields back to
            /// back. Whoever reads it must already know that a sector record comes next in the
            /// stream.
            /// </summary>
            public void Write(Unity.Collections.NativeList<byte> data)
            {
                Wrangle.Write(data, AdditiveFileChecksum);
                Wrangle.Write(data, AdditiveFileUrl);
                Wrangle.Write(data, PersistFileChecksum);
                Wrangle.Write(data, PersistFileUrl);
                Wrangle.Write(data, SubBoardSectorId);
            }
            /// <summary>
            /// Returns false as soon as one field fails to read. Because &amp;&amp; skips the
            /// remaining calls, the fields after the failing one keep whatever this instance held
            /// before, so a reused instance can mix old and new values after a failed Read.
            /// byteOffset is passed by reference, so each field starts where the previous call left
            /// it.
            /// </summary>
            public bool Read(Bounce.Unmanaged.NativeRefView<byte> data, ref int byteOffset)
            {
                return Wrangle.Read(data, ref byteOffset, out AdditiveFileChecksum)
                    && Wrangle.Read(data, ref byteOffset, out AdditiveFileUrl)
                    && Wrangle.Read(data, ref byteOffset, out PersistFileChecksum)
                    && Wrangle.Read(data, ref byteOffset, out PersistFileUrl)
                    && Wrangle.Read(data, ref byteOffset, out SubBoardSectorId);
            }
        }
    }
    //unique creatures
    namespace GarteTro
    {
        /// <summary>
        /// Full record for one creature: guids, display strings, health, transform and stat arrays,
        /// and three flags. Like the sector record it writes and reads itself, and its nineteen
        /// fields go out and come back in the same listed order in both methods.
        /// </summary>
        public class Api3UniqueCreature : IWsData
        {
            public string Alias;
            public string AvatarThumbnailUrl;
            public Bounce.Unmanaged.NGuid BoardAssetId;
            public Bounce.Unmanaged.NGuid BoardId;
            /// <summary>
            /// Nothing in this type checks array lengths or nulls for Colors, Owners, Position,
            /// Rotation, Stats or StatsMax. Whatever each array holds is passed to Wrangle as it
            /// stands, and Read replaces the arrays with the ones it decodes.
            /// </summary>
            public int[] Colors;
            public Bounce.Unmanaged.NGuid CreatureId;
            /// <summary>
            /// Stored and sent as a plain string; nothing here parses or validates it, so its text
            /// format is set entirely by whoever fills the field.
            /// </summary>
            public string DatetimeJoinedBoard;
            public bool ExplicitlyHidden;
            public bool Flying;
            /// <summary>
            /// Hp and HpMax are independent floats. No check keeps Hp at or below HpMax on either
            /// the write or the read side.
            /// </summary>
            public float Hp;
            public float HpMax;
            /// <summary>
            /// Opaque text to this type, written without the extra argument that Alias gets. It is
            /// the same kind of field as the Inventory string in the campaign get/set inventory
            /// messages further down.
            /// </summary>
            public string Inventory;
            public string[] Owners;
            public float[] Position;
            public float[] Rotation;
            public float Scale;
            public float[] Stats;
            public float[] StatsMax;
            public bool TorchState;

            public void Write(Unity.Collections.NativeList<byte> data)
            {
                // Alias is the only string in this record written with the extra argument 150.
                // Read takes no such argument, so whatever that value does inside Wrangle applies
                // only when writing.
                Wrangle.Write(data, Alias, 150);
                Wrangle.Write(data, AvatarThumbnailUrl);
                Wrangle.Write(data, BoardAssetId);
                Wrangle.Write(data, BoardId);
                Wrangle.Write(data, Colors);
                Wrangle.Write(data, CreatureId);
                Wrangle.Write(data, DatetimeJoinedBoard);
                Wrangle.Write(data, ExplicitlyHidden);
                Wrangle.Write(data, Flying);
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
            public bool Read(Bounce.Unmanaged.NativeRefView<byte> data, ref int byteOffset)
            {
                // The nineteen reads must match Write exactly, one for one. Swapping same-typed
                // neighbours such as Hp and HpMax, Stats and StatsMax, or Position and Rotation
                // would still parse without error but land values in the wrong fields. A failure
                // midway leaves every later field unchanged.
                return Wrangle.Read(data, ref byteOffset, out Alias)
                    && Wrangle.Read(data, ref byteOffset, out AvatarThumbnailUrl)
                    && Wrangle.Read(data, ref byteOffset, out BoardAssetId)
                    && Wrangle.Read(data, ref byteOffset, out BoardId)
                    && Wrangle.Read(data, ref byteOffset, out Colors)
                    && Wrangle.Read(data, ref byteOffset, out CreatureId)
                    && Wrangle.Read(data, ref byteOffset, out DatetimeJoinedBoard)
                    && Wrangle.Read(data, ref byteOffset, out ExplicitlyHidden)
                    && Wrangle.Read(data, ref byteOffset, out Flying)
                    && Wrangle.Read(data, ref byteOffset, out Hp)
                    && Wrangle.Read(data, ref byteOffset, out HpMax)
                    && Wrangle.Read(data, ref byteOffset, out Inventory)
                    && Wrangle.Read(data, ref byteOffset, out Owners)
                    && Wrangle.Read(data, ref byteOffset, out Position)
                    && Wrangle.Read(data, ref byteOffset, out Rotation)
                    && Wrangle.Read(data, ref byteOffset, out Scale)
                    && Wrangle.Read(data, ref byteOffset, out Stats)
                    && Wrangle.Read(data, ref byteOffset, out StatsMax)
                    && Wrangle.Read(data, ref byteOffset, out TorchState);
            }
        }
    }
    //water states
    namespace GarteTro
    {
        /// <summary>
        /// Three numeric water settings, written and read in the same fixed order with no header.
        /// </summary>
        public class Api3WaterState0 : IWsData
        {
            public float WaterDepth;
            public float WaterFogFactor;
            /// <summary>
            /// An int, not an enum, so any value decoded from the stream is accepted here with no
            /// range check.
            /// </summary>
            public int WaterKind;

            public void Write(Unity.Collections.NativeList<byte> data)
            {
                Wrangle.Write(data, WaterDepth);
                Wrangle.Write(data, WaterFogFactor);
                Wrangle.Write(data, WaterKind);
            }
            public bool Read(Bounce.Unmanaged.NativeRefView<byte> data, ref int byteOffset)
            {
                return Wrangle.Read(data, ref byteOffset, out WaterDepth)
                    && Wrangle.Read(data, ref byteOffset, out WaterFogFactor)
                    && Wrangle.Read(data, ref byteOffset, out WaterKind);
            }
        }
    }
    //api - Create Campaign
    namespace GarteTro
    {
        /// <summary>
        /// Request to create a campaign. An instance can be reused: Reset replaces all three fields
        /// before each send, and the reply is read by Api3CampaignCreateCampaignResponse below as a
        /// CampaignGuid followed by a ResCode.
        /// </summary>
        public class Api3CreateCampaignRequest : WsRequestMsg
        {
            public string Name;
            public string Region;
            public Bounce.Unmanaged.NGuid SessionId;

            /// <summary>
            /// Assigns every field, so a reused instance carries nothing over from an earlier
            /// request. The parameter order matches the order Write uses.
            /// </summary>
            public void Reset(string _name, string _region, Bounce.Unmanaged.NGuid _sessionId)
            {
                this.Name = _name;
                this.Region = _region;
                this.SessionId = _sessionId;
            }

            /// <summary>
            /// Layout: message id (3, 2), then requestId, then Name and Region, each with the extra
            /// 150 argument, then SessionId. requestId is a parameter, not a field, so one filled
            /// instance can be sent under different request ids.
            /// </summary>
            public override void Write(Unity.Collections.NativeList<byte> data, int requestId)
            {
                // Every request in this file passes 3 as the first value. The second value differs
                // for each request class here, so copying a class without changing it would make
                // two classes produce the same header.
                Wrangle.WriteMsgId(data, 3, 2);
                Wrangle.Write(data, requestId);
                Wrangle.Write(data, Name, 150);
                Wrangle.Write(data, Region, 150);
                Wrangle.Write(data, SessionId);
            }
        }
        public class Api3CreateCampaignResponse : WsResponseMsg
        {
            public Bounce.Unmanaged.NGuid CampaignGuid;
            public int ResCode;
            /// <summary>
            /// Read begins straight at CampaignGuid and reads no header or request id. Anything in
            /// front of the payload must already have been consumed, with byteOffset pointing past
            /// it. Because ResCode comes last, a truncated buffer can leave CampaignGuid filled
            /// while Read still returns false.
            /// </summary>
            public override bool Read(Bounce.Unmanaged.NativeRefView<byte> data, ref int byteOffset)
            {
                return
                    Wrangle.Read(data, ref byteOffset, out CampaignGuid) &&
                    Wrangle.Read(data, ref byteOffset, out ResCode);
            }
        }
    }
    //api - Campaign Set Default Board
    namespace GarteTro
    {
        /// <summary>
        /// Three NGuids after the header (3, 3): the board, the campaign it belongs to, and the
        /// session. In every request of this file that has one, SessionId is written as a normal
        /// field and not as part of the header.
        /// </summary>
        public class Api3CampaignSetDefaultBoardRequest : WsRequestMsg
        {
            public Bounce.Unmanaged.NGuid BoardId;
            public Bounce.Unmanaged.NGuid CampaignId;
            public Bounce.Unmanaged.NGuid SessionId;

            public void Reset(Bounce.Unmanaged.NGuid _boardId, Bounce.Unmanaged.NGuid _campaignId, Bounce.Unmanaged.NGuid _sessionId)
            {
                this.BoardId = _boardId;
                this.CampaignId = _campaignId;
                this.SessionId = _sessionId;
            }

            public override void Write(Unity.Collections.NativeList<byte> data, int requestId)
            {
                Wrangle.WriteMsgId(data, 3, 3);
                Wrangle.Write(data, requestId);
                Wrangle.Write(data, BoardId);
                Wrangle.Write(data, CampaignId);
                Wrangle.Write(data, SessionId);
            }
        }
        /// <summary>
        /// The whole payload is one int. If the read fails, Read returns false and ResCode holds
        /// whatever value the failing Wrangle call assigned to its out parameter.
        /// </summary>
        public class Api3CampaignSetDefaultBoardResponse : WsResponseMsg
        {
            public int ResCode;
            public override bool Read(Bounce.Unmanaged.NativeRefView<byte> data, ref int byteOffset)
            {
                return
                    Wrangle.Read(data, ref byteOffset, out ResCode);
            }
        }
    }
    //api - Campaign Remove Member
    namespace GarteTro
    {
        /// <summary>
        /// The member is given by UserId within CampaignId. On the wire, SessionId sits between the
        /// two target ids: CampaignId, SessionId, UserId.
        /// </summary>
        public class Api3CampaignRemoveMemberRequest : WsRequestMsg
        {
            public Bounce.Unmanaged.NGuid CampaignId;
            public Bounce.Unmanaged.NGuid SessionId;
            public Bounce.Unmanaged.NGuid UserId;

            public void Reset(Bounce.Unmanaged.NGuid _campaignId, Bounce.Unmanaged.NGuid _sessionId, Bounce.Unmanaged.NGuid _userId)
            {
                this.CampaignId = _campaignId;
                this.SessionId = _sessionId;
                this.UserId = _userId;
            }

            public override void Write(Unity.Collections.NativeList<byte> data, int requestId)
            {
                // Header (3, 5). The three NGuids that follow are the same type, so swapping any
                // two of them in this method would still encode cleanly but send the wrong ids.
                Wrangle.WriteMsgId(data, 3, 5);
                Wrangle.Write(data, requestId);
                Wrangle.Write(data, CampaignId);
                Wrangle.Write(data, SessionId);
                Wrangle.Write(data, UserId);
            }
        }
        public class Api3CampaignRemoveMemberResponse : WsResponseMsg
        {
            public int ResCode;
            public override bool Read(Bounce.Unmanaged.NativeRefView<byte> data, ref int byteOffset)
            {
                return
                    Wrangle.Read(data, ref byteOffset, out ResCode);
            }
        }
    }
    //api - Campaign Update Member Rights
    namespace GarteTro
    {
        /// <summary>
        /// Carries four separate permission flags alongside the campaign, session and user ids. All
        /// four flags are written on every send; the message has no form that leaves one out.
        /// </summary>
        public class Api3CampaignUpdateMemberRightsRequest : WsRequestMsg
        {
            public Bounce.Unmanaged.NGuid CampaignId;
            public bool CanGm;
            public bool CanInvite;
            public bool CanPlay;
            public bool CanPromote;
            public Bounce.Unmanaged.NGuid SessionId;
            public Bounce.Unmanaged.NGuid UserId;

            /// <summary>
            /// Four bools sit next to each other in the order gm, invite, play, promote. The
            /// compiler cannot catch two of them swapped at a call site, and Write sends them in
            /// this same order between CampaignId and SessionId.
            /// </summary>
            public void Reset(Bounce.Unmanaged.NGuid _campaignId, bool _canGm, bool _canInvite, bool _canPlay, bool _canPromote, Bounce.Unmanaged.NGuid _sessionId, Bounce.Unmanaged.NGuid _userId)
            {
                this.CampaignId = _campaignId;
                this.CanGm = _canGm;
                this.CanInvite = _canInvite;
                this.CanPlay = _canPlay;
                this.CanPromote = _canPromote;
                this.SessionId = _sessionId;
                this.UserId = _userId;
            }

            public override void Write(Unity.Collections.NativeList<byte> data, int requestId)
            {
                Wrangle.WriteMsgId(data, 3, 6);
                Wrangle.Write(data, requestId);
                Wrangle.Write(data, CampaignId);
                Wrangle.Write(data, CanGm);
                Wrangle.Write(data, CanInvite);
                Wrangle.Write(data, CanPlay);
                Wrangle.Write(data, CanPromote);
                Wrangle.Write(data, SessionId);
                Wrangle.Write(data, UserId);
            }
        }
        public class Api3CampaignUpdateMemberRightsResponse : WsResponseMsg
        {
            public int ResCode;
            public override bool Read(Bounce.Unmanaged.NativeRefView<byte> data, ref int byteOffset)
            {
                return
                    Wrangle.Read(data, ref byteOffset, out ResCode);
            }
        }
    }
    //api - Campaign List Members
    namespace GarteTro
    {
        public class Api3CampaignListMembersRequest : WsRequestMsg
        {
            public Bounce.Unmanaged.NGuid CampaignId;
            public Bounce.Unmanaged.NGuid SessionId;

            public void Reset(Bounce.Unmanaged.NGuid _campaignId, Bounce.Unmanaged.NGuid _sessionId)
            {
                this.CampaignId = _campaignId;
                this.SessionId = _sessionId;
            }

            /// <summary>
            /// Header (3, 7), then requestId, CampaignId and SessionId; the reply uses the
            /// list-plus-status shape instead of a ResCode.
            /// </summary>
            public override void Write(Unity.Collections.NativeList<byte> data, int requestId)
            {
                Wrangle.WriteMsgId(data, 3, 7);
                Wrangle.Write(data, requestId);
                Wrangle.Write(data, CampaignId);
                Wrangle.Write(data, SessionId);
            }
        }
        /// <summary>
        /// Unlike the ResCode replies, this one reports a member list plus a Success flag and a
        /// Reason string.
        /// </summary>
        public class Api3CampaignListMembersResponse : WsResponseMsg
        {
            /// <summary>
            /// Decoded first by Wrangle's list overload into Api3CampaignMember items. If the list
            /// fails to decode, Reason and Success are never read and keep their previous values.
            /// </summary>
            public List<Api3CampaignMember> Members;
            public string Reason;
            public bool Success;
            public override bool Read(Bounce.Unmanaged.NativeRefView<byte> data, ref int byteOffset)
            {
                return
                    Wrangle.Read(data, ref byteOffset, out Members) &&
                    Wrangle.Read(data, ref byteOffset, out Reason) &&
                    Wrangle.Read(data, ref byteOffset, out Success);
            }
        }
    }
    //api - Campaign Remove
    namespace GarteTro
    {
        /// <summary>
        /// Sends only the campaign and session ids under header (3, 11). The reply is a single
        /// ResCode.
        /// </summary>
        public class Api3CampaignMarkDeletedRequest : WsRequestMsg
        {
            public Bounce.Unmanaged.NGuid CampaignId;
            public Bounce.Unmanaged.NGuid SessionId;

            public void Reset(Bounce.Unmanaged.NGuid _campaignId, Bounce.Unmanaged.NGuid _sessionId)
            {
                this.CampaignId = _campaignId;
                this.SessionId = _sessionId;
            }

            public override void Write(Unity.Collections.NativeList<byte> data, int requestId)
            {
                Wrangle.WriteMsgId(data, 3, 11);
                Wrangle.Write(data, requestId);
                Wrangle.Write(data, CampaignId);
                Wrangle.Write(data, SessionId);
            }
        }
        public class Api3CampaignMarkDeletedResponse : WsResponseMsg
        {
            public int ResCode;
            public override bool Read(Bounce.Unmanaged.NativeRefView<byte> data, ref int byteOffset)
            {
                return
                    Wrangle.Read(data, ref byteOffset, out ResCode);
            }
        }
    }
    //api - Campaign Update Last Played
    namespace GarteTro
    {
        /// <summary>
        /// No timestamp or other value is sent; the request carries only the campaign and session
        /// ids under header (3, 12).
        /// </summary>
        public class Api3CampaignUpdateLastPlayedRequest : WsRequestMsg
        {
            public Bounce.Unmanaged.NGuid CampaignId;
            public Bounce.Unmanaged.NGuid SessionId;

            public void Reset(Bounce.Unmanaged.NGuid _campaignId, Bounce.Unmanaged.NGuid _sessionId)
            {
                this.CampaignId = _campaignId;
                this.SessionId = _sessionId;
            }

            public override void Write(Unity.Collections.NativeList<byte> data, int requestId)
            {
                Wrangle.WriteMsgId(data, 3, 12);
                Wrangle.Write(data, requestId);
                Wrangle.Write(data, CampaignId);
                Wrangle.Write(data, SessionId);
            }
        }
        public class Api3CampaignUpdateLastPlayedResponse : WsResponseMsg
        {
            public string Reason;
            public bool Success;
            /// <summary>
            /// Reason is read before Success. Success is only meaningful once Read has returned
            /// true; after a failure it may still hold a value from an earlier reply.
            /// </summary>
            public override bool Read(Bounce.Unmanaged.NativeRefView<byte> data, ref int byteOffset)
            {
                return
                    Wrangle.Read(data, ref byteOffset, out Reason) &&
                    Wrangle.Read(data, ref byteOffset, out Success);
            }
        }
    }
    //api - Campaign Create Invite
    namespace GarteTro
    {
        /// <summary>
        /// Header (3, 13) with campaign and session ids. The invite itself comes back in the
        /// response.
        /// </summary>
        public class Api3CampaignCreateInviteRequest : WsRequestMsg
        {
            public Bounce.Unmanaged.NGuid CampaignId;
            public Bounce.Unmanaged.NGuid SessionId;

            public void Reset(Bounce.Unmanaged.NGuid _campaignId, Bounce.Unmanaged.NGuid _sessionId)
            {
                this.CampaignId = _campaignId;
                this.SessionId = _sessionId;
            }

            public override void Write(Unity.Collections.NativeList<byte> data, int requestId)
            {
                Wrangle.WriteMsgId(data, 3, 13);
                Wrangle.Write(data, requestId);
                Wrangle.Write(data, CampaignId);
                Wrangle.Write(data, SessionId);
            }
        }
        public class Api3CampaignCreateInviteResponse : WsResponseMsg
        {
            /// <summary>
            /// Returned as a string, the same type as the Invite field that
            /// Api3CampaignRevokeInviteRequest sends.
            /// </summary>
            public string Invite;
            public int ResCode;
            public override bool Read(Bounce.Unmanaged.NativeRefView<byte> data, ref int byteOffset)
            {
                return
                    Wrangle.Read(data, ref byteOffset, out Invite) &&
                    Wrangle.Read(data, ref byteOffset, out ResCode);
            }
        }
    }
    //api - Campaign Revoke Invite
    namespace GarteTro
    {
        /// <summary>
        /// Unlike the other campaign calls here, this one carries no CampaignId. Only the invite
        /// string and the session id are written, and the invite is written without the extra 150
        /// argument that names get.
        /// </summary>
        public class Api3CampaignRevokeInviteRequest : WsRequestMsg
        {
            public string Invite;
            public Bounce.Unmanaged.NGuid SessionId;

            public void Reset(string _invite, Bounce.Unmanaged.NGuid _sessionId)
            {
                this.Invite = _invite;
                this.SessionId = _sessionId;
            }

            public override void Write(Unity.Collections.NativeList<byte> data, int requestId)
            {
                Wrangle.WriteMsgId(data, 3, 15);
                Wrangle.Write(data, requestId);
                Wrangle.Write(data, Invite);
                Wrangle.Write(data, SessionId);
            }
        }
        public class Api3CampaignRevokeInviteResponse : WsResponseMsg
        {
            public int ResCode;
            public override bool Read(Bounce.Unmanaged.NativeRefView<byte> data, ref int byteOffset)
            {
                return
                    Wrangle.Read(data, ref byteOffset, out ResCode);
            }
        }
    }
    //api - Campaign Boards Summaries
    namespace GarteTro
    {
        public class Api3CampaignBoardsSummariesRequest : WsRequestMsg
        {
            public Bounce.Unmanaged.NGuid CampaignId;
            public Bounce.Unmanaged.NGuid SessionId;

            public void Reset(Bounce.Unmanaged.NGuid _campaignId, Bounce.Unmanaged.NGuid _sessionId)
            {
                this.CampaignId = _campaignId;
                this.SessionId = _sessionId;
            }

            /// <summary>
            /// Header (3, 17), followed by CampaignId and SessionId.
            /// </summary>
            public override void Write(Unity.Collections.NativeList<byte> data, int requestId)
            {
                Wrangle.WriteMsgId(data, 3, 17);
                Wrangle.Write(data, requestId);
                Wrangle.Write(data, CampaignId);
                Wrangle.Write(data, SessionId);
            }
        }
        public class Api3CampaignBoardsSummariesResponse : WsResponseMsg
        {
            /// <summary>
            /// Decoded first by Wrangle's list overload into Api3BoardSummary items.
            /// DefaultBoardId, Reason and Success follow only if every element decoded.
            /// </summary>
            public List<Api3BoardSummary> Boards;
            /// <summary>
            /// An NGuid of the same type as the BoardId that Api3CampaignSetDefaultBoardRequest
            /// sends.
            /// </summary>
            public Bounce.Unmanaged.NGuid DefaultBoardId;
            public string Reason;
            public bool Success;
            public override bool Read(Bounce.Unmanaged.NativeRefView<byte> data, ref int byteOffset)
            {
                return
                    Wrangle.Read(data, ref byteOffset, out Boards) &&
                    Wrangle.Read(data, ref byteOffset, out DefaultBoardId) &&
                    Wrangle.Read(data, ref byteOffset, out Reason) &&
                    Wrangle.Read(data, ref byteOffset, out Success);
            }
        }
    }
    //api - Board Mark Deleted
    namespace GarteTro
    {
        /// <summary>
        /// Same three NGuids in the same order as the set-default-board request, but under header
        /// (3, 20). Mixing up the two classes changes only the second id value on the wire.
        /// </summary>
        public class Api3BoardMarkDeletedRequest : WsRequestMsg
        {
            public Bounce.Unmanaged.NGuid BoardId;
            public Bounce.Unmanaged.NGuid CampaignId;
            public Bounce.Unmanaged.NGuid SessionId;

            public void Reset(Bounce.Unmanaged.NGuid _boardId, Bounce.Unmanaged.NGuid _campaignId, Bounce.Unmanaged.NGuid _sessionId)
            {
                this.BoardId = _boardId;
                this.CampaignId = _campaignId;
                this.SessionId = _sessionId;
            }

            public override void Write(Unity.Collections.NativeList<byte> data, int requestId)
            {
                Wrangle.WriteMsgId(data, 3, 20);
                Wrangle.Write(data, requestId);
                Wrangle.Write(data, BoardId);
                Wrangle.Write(data, CampaignId);
                Wrangle.Write(data, SessionId);
            }
        }
        public class Api3BoardMarkDeletedResponse : WsResponseMsg
        {
            public int ResCode;
            public override bool Read(Bounce.Unmanaged.NativeRefView<byte> data, ref int byteOffset)
            {
                return
                    Wrangle.Read(data, ref byteOffset, out ResCode);
            }
        }
    }
    //api - Board Get Info
    namespace GarteTro
    {
        /// <summary>
        /// Header (3, 24) with board, campaign and session ids. The reply gives a BoardUrl string
        /// and then a ResCode.
        /// </summary>
        public class Api3BoardGetInfoRequest : WsRequestMsg
        {
            public Bounce.Unmanaged.NGuid BoardId;
            public Bounce.Unmanaged.NGuid CampaignId;
            public Bounce.Unmanaged.NGuid SessionId;

            public void Reset(Bounce.Unmanaged.NGuid _boardId, Bounce.Unmanaged.NGuid _campaignId, Bounce.Unmanaged.NGuid _sessionId)
            {
                this.BoardId = _boardId;
                this.CampaignId = _campaignId;
                this.SessionId = _sessionId;
            }

            public override void Write(Unity.Collections.NativeList<byte> data, int requestId)
            {
                Wrangle.WriteMsgId(data, 3, 24);
                Wrangle.Write(data, requestId);
                Wrangle.Write(data, BoardId);
                Wrangle.Write(data, CampaignId);
                Wrangle.Write(data, SessionId);
            }
        }
        public class Api3BoardGetInfoResponse : WsResponseMsg
        {
            public string BoardUrl;
            public int ResCode;
            public override bool Read(Bounce.Unmanaged.NativeRefView<byte> data, ref int byteOffset)
            {
                // BoardUrl is read before ResCode, so on a truncated buffer the URL can be filled
                // while Read returns false.
                return
                    Wrangle.Read(data, ref byteOffset, out BoardUrl) &&
                    Wrangle.Read(data, ref byteOffset, out ResCode);
            }
        }
    }
    //api - Campaign Unique Creature Leave Board
    namespace GarteTro
    {
        /// <summary>
        /// Four NGuids after header (3, 26): board, campaign, creature, session. All four are the
        /// same type, so the order in Reset, the fields and Write must stay in step by hand.
        /// </summary>
        public class Api3CampaignUniqueCreatureLeaveBoardRequest : WsRequestMsg
        {
            public Bounce.Unmanaged.NGuid BoardId;
            public Bounce.Unmanaged.NGuid CampaignId;
            public Bounce.Unmanaged.NGuid CreatureId;
            public Bounce.Unmanaged.NGuid SessionId;

            public void Reset(Bounce.Unmanaged.NGuid _boardId, Bounce.Unmanaged.NGuid _campaignId, Bounce.Unmanaged.NGuid _creatureId, Bounce.Unmanaged.NGuid _sessionId)
            {
                this.BoardId = _boardId;
                this.CampaignId = _campaignId;
                this.CreatureId = _creatureId;
                this.SessionId = _sessionId;
            }

            public override void Write(Unity.Collections.NativeList<byte> data, int requestId)
            {
                Wrangle.WriteMsgId(data, 3, 26);
                Wrangle.Write(data, requestId);
                Wrangle.Write(data, BoardId);
                Wrangle.Write(data, CampaignId);
                Wrangle.Write(data, CreatureId);
                Wrangle.Write(data, SessionId);
            }
        }
        public class Api3CampaignUniqueCreatureLeaveBoardResponse : WsResponseMsg
        {
            public int ResCode;
            public override bool Read(Bounce.Unmanaged.NativeRefView<byte> data, ref int byteOffset)
            {
                return
                    Wrangle.Read(data, ref byteOffset, out ResCode);
            }
        }
    }
    //api - GiveControlOfUCr
    namespace GarteTro
    {
        /// <summary>
        /// Header (3, 32) followed by campaign, creature, session and user ids, in that order.
        /// </summary>
        public class Api3CampaignGiveControlOfUniqueCreatureRequest : WsRequestMsg
        {
            public Bounce.Unmanaged.NGuid CampaignId;
            public Bounce.Unmanaged.NGuid CreatureId;
            public Bounce.Unmanaged.NGuid SessionId;
            public Bounce.Unmanaged.NGuid UserId;

            public void Reset(Bounce.Unmanaged.NGuid _campaignId, Bounce.Unmanaged.NGuid _creatureId, Bounce.Unmanaged.NGuid _sessionId, Bounce.Unmanaged.NGuid _userId)
            {
                this.CampaignId = _campaignId;
                this.CreatureId = _creatureId;
                this.SessionId = _sessionId;
                this.UserId = _userId;
            }

            public override void Write(Unity.Collections.NativeList<byte> data, int requestId)
            {
                Wrangle.WriteMsgId(data, 3, 32);
                Wrangle.Write(data, requestId);
                Wrangle.Write(data, CampaignId);
                Wrangle.Write(data, CreatureId);
                Wrangle.Write(data, SessionId);
                Wrangle.Write(data, UserId);
            }
        }
        public class Api3CampaignGiveControlOfUniqueCreatureResponse : WsResponseMsg
        {
            public int ResCode;
            public override bool Read(Bounce.Unmanaged.NativeRefView<byte> data, ref int byteOffset)
            {
                return
                    Wrangle.Read(data, ref byteOffset, out ResCode);
            }
        }
    }
    //api - RemoveControlOfUCr
    namespace GarteTro
    {
        /// <summary>
        /// Same four fields in the same order as the give-control request; only the second id value
        /// differs, 33 against 32. Using the wrong class sends the opposite operation with nothing
        /// else on the wire to tell them apart.
        /// </summary>
        public class Api3CampaignRemoveControlOfUniqueCreatureRequest : WsRequestMsg
        {
            public Bounce.Unmanaged.NGuid CampaignId;
            public Bounce.Unmanaged.NGuid CreatureId;
            public Bounce.Unmanaged.NGuid SessionId;
            public Bounce.Unmanaged.NGuid UserId;

            public void Reset(Bounce.Unmanaged.NGuid _campaignId, Bounce.Unmanaged.NGuid _creatureId, Bounce.Unmanaged.NGuid _sessionId, Bounce.Unmanaged.NGuid _userId)
            {
                this.CampaignId = _campaignId;
                this.CreatureId = _creatureId;
                this.SessionId = _sessionId;
                this.UserId = _userId;
            }

            public override void Write(Unity.Collections.NativeList<byte> data, int requestId)
            {
                Wrangle.WriteMsgId(data, 3, 33);
                Wrangle.Write(data, requestId);
                Wrangle.Write(data, CampaignId);
                Wrangle.Write(data, CreatureId);
                Wrangle.Write(data, SessionId);
                Wrangle.Write(data, UserId);
            }
        }
        public class Api3CampaignRemoveControlOfUniqueCreatureResponse : WsResponseMsg
        {
            public int ResCode;
            public override bool Read(Bounce.Unmanaged.NativeRefView<byte> data, ref int byteOffset)
            {
                return
                    Wrangle.Read(data, ref byteOffset, out ResCode);
            }
        }
    }
    //Get/SetInventory
    namespace GarteTro
    {
        /// <summary>
        /// Header (3, 34). The reply carries the inventory string followed by a ResCode.
        /// </summary>
        public class Api3CampaignGetInventoryRequest : WsRequestMsg
        {
            public Bounce.Unmanaged.NGuid CampaignId;
            public Bounce.Unmanaged.NGuid SessionId;

            public void Reset(Bounce.Unmanaged.NGuid _campaignId, Bounce.Unmanaged.NGuid _sessionId)
            {
                this.CampaignId = _campaignId;
                this.SessionId = _sessionId;
            }

            public override void Write(Unity.Collections.NativeList<byte> data, int requestId)
            {
                Wrangle.WriteMsgId(data, 3, 34);
                Wrangle.Write(data, requestId);
                Wrangle.Write(data, CampaignId);
                Wrangle.Write(data, SessionId);
            }
        }
        public class Api3CampaignGetInventoryResponse : WsResponseMsg
        {
            public string Inventory;
            public int ResCode;
            public override bool Read(Bounce.Unmanaged.NativeRefView<byte> data, ref int byteOffset)
            {
                return
                    Wrangle.Read(data, ref byteOffset, out Inventory) &&
                    Wrangle.Read(data, ref byteOffset, out ResCode);
            }
        }
        /// <summary>
        /// Header (3, 35). Inventory is written between CampaignId and SessionId, without the 150
        /// argument used for names, so no different length handling is requested for it.
        /// </summary>
        public class Api3CampaignSetInventoryRequest : WsRequestMsg
        {
            public Bounce.Unmanaged.NGuid CampaignId;
            public string Inventory;
            public Bounce.Unmanaged.NGuid SessionId;

            public void Reset(Bounce.Unmanaged.NGuid _campaignId, string _inventory, Bounce.Unmanaged.NGuid _sessionId)
            {
                this.CampaignId = _campaignId;
                this.Inventory = _inventory;
                this.SessionId = _sessionId;
            }

            public override void Write(Unity.Collections.NativeList<byte> data, int requestId)
            {
                Wrangle.WriteMsgId(data, 3, 35);
                Wrangle.Write(data, requestId);
                Wrangle.Write(data, CampaignId);
                Wrangle.Write(data, Inventory);
                Wrangle.Write(data, SessionId);
            }
        }
        public class Api3CampaignSetInventoryResponse : WsResponseMsg
        {
            public int ResCode;
            public override bool Read(Bounce.Unmanaged.NativeRefView<byte> data, ref int byteOffset)
            {
                return
                    Wrangle.Read(data, ref byteOffset, out ResCode);
            }
        }
    }
    //api - GetSyncBoardFilePutUrl
    namespace GarteTro
    {
        /// <summary>
        /// Header (3, 36). Sends the campaign id, a checksum NGuid and the session id, in that
        /// order.
        /// </summary>
        public class Api3SyncBoardGetUploadUrlRequest : WsRequestMsg
        {
            public Bounce.Unmanaged.NGuid CampaignId;
            public Bounce.Unmanaged.NGuid Checksum;
            public Bounce.Unmanaged.NGuid SessionId;

            public void Reset(Bounce.Unmanaged.NGuid _campaignId, Bounce.Unmanaged.NGuid _checksum, Bounce.Unmanaged.NGuid _sessionId)
            {
                this.CampaignId = _campaignId;
                this.Checksum = _checksum;
                this.SessionId = _sessionId;
            }

            public override void Write(Unity.Collections.NativeList<byte> data, int requestId)
            {
                Wrangle.WriteMsgId(data, 3, 36);
                Wrangle.Write(data, requestId);
                Wrangle.Write(data, CampaignId);
                Wrangle.Write(data, Checksum);
                Wrangle.Write(data, SessionId);
            }
        }
        /// <summary>
        /// Four fields in order: Reason, Success, SyncId, Url. SyncId is a string of the same type
        /// as the SyncId that Api3SyncBoardGetDownloadUrlRequest sends.
        /// </summary>
        public class Api3SyncBoardGetUploadUrlResponse : WsResponseMsg
        {
            public string Reason;
            public bool Success;
            public string SyncId;
            public string Url;
            public override bool Read(Bounce.Unmanaged.NativeRefView<byte> data, ref int byteOffset)
            {
                return
                    Wrangle.Read(data, ref byteOffset, out Reason) &&
                    Wrangle.Read(data, ref byteOffset, out Success) &&
                    Wrangle.Read(data, ref byteOffset, out SyncId) &&
                    Wrangle.Read(data, ref byteOffset, out Url);
            }
        }
    }
    //api - GetSyncBoardFileGetUrl
    namespace GarteTro
    {
        /// <summary>
        /// Header (3, 37). SyncId is written last, after SessionId, which breaks the pattern where
        /// SessionId is the final id field of most requests here.
        /// </summary>
        public class Api3SyncBoardGetDownloadUrlRequest : WsRequestMsg
        {
            public Bounce.Unmanaged.NGuid CampaignId;
            public Bounce.Unmanaged.NGuid SessionId;
            public string SyncId;

            public void Reset(Bounce.Unmanaged.NGuid _campaignId, Bounce.Unmanaged.NGuid _sessionId, string _syncId)
            {
                this.CampaignId = _campaignId;
                this.SessionId = _sessionId;
                this.SyncId = _syncId;
            }

            public override void Write(Unity.Collections.NativeList<byte> data, int requestId)
            {
                Wrangle.WriteMsgId(data, 3, 37);
                Wrangle.Write(data, requestId);
                Wrangle.Write(data, CampaignId);
                Wrangle.Write(data, SessionId);
                Wrangle.Write(data, SyncId);
            }
        }
        /// <summary>
        /// Same Reason-then-Success start as the upload reply, but with no SyncId, so Url is the
        /// third field here instead of the fourth.
        /// </summary>
        public class Api3SyncBoardGetDownloadUrlResponse : WsResponseMsg
        {
            public string Reason;
            public bool Success;
            public string Url;
            public override bool Read(Bounce.Unmanaged.NativeRefView<byte> data, ref int byteOffset)
            {
                return
                    Wrangle.Read(data, ref byteOffset, out Reason) &&
                    Wrangle.Read(data, ref byteOffset, out Success) &&
                    Wrangle.Read(data, ref byteOffset, out Url);
            }
        }
    }
    //api - ReportError
    namespace GarteTro
    {
        /// <summary>
        /// Header (3, 42). Msg is written without the 150 argument that names get; only the message
        /// text and session id are sent.
        /// </summary>
        public class Api3ReportErrorRequest : WsRequestMsg
        {
            public string Msg;
            public Bounce.Unmanaged.NGuid SessionId;

            public void Reset(string _msg, Bounce.Unmanaged.NGuid _sessionId)
            {
                this.Msg = _msg;
                this.SessionId = _sessionId;
            }

            public override void Write(Unity.Collections.NativeList<byte> data, int requestId)
            {
                Wrangle.WriteMsgId(data, 3, 42);
                Wrangle.Write(data, requestId);
                Wrangle.Write(data, Msg);
                Wrangle.Write(data, SessionId);
            }
        }
        public class Api3ReportErrorResponse : WsResponseMsg
        {
            public int ResCode;
            public override bool Read(Bounce.Unmanaged.NativeRefView<byte> data, ref int byteOffset)
            {
                return
                    Wrangle.Read(data, ref byteOffset, out ResCode);
            }
        }
    }
    //api - Campaign Board Duplicate
    namespace GarteTro
    {
        /// <summary>
        /// Header (3, 44). NewBoardAlias is the only string and gets the 150 argument, like other
        /// alias and name fields. The two Noncrit ids and SessionId follow as plain NGuids.
        /// </summary>
        public class Api3CampaignBoardDuplicateRequest : WsRequestMsg
        {
            public string NewBoardAlias;
            public Bounce.Unmanaged.NGuid NoncritBoardId;
            public Bounce.Unmanaged.NGuid NoncritCampaignId;
            public Bounce.Unmanaged.NGuid SessionId;

            public void Reset(string _newBoardAlias, Bounce.Unmanaged.NGuid _noncritBoardId, Bounce.Unmanaged.NGuid _noncritCampaignId, Bounce.Unmanaged.NGuid _sessionId)
            {
                this.NewBoardAlias = _newBoardAlias;
                this.NoncritBoardId = _noncritBoardId;
                this.NoncritCampaignId = _noncritCampaignId;
                this.SessionId = _sessionId;
            }

            /// <summary>
            /// For example, a filled instance sent with requestId 9 writes (3, 44), then 9, then
            /// NewBoardAlias, NoncritBoardId, NoncritCampaignId and SessionId, in exactly that
            /// order.
            /// </summary>
            public override void Write(Unity.Collections.NativeList<byte> data, int requestId)
            {
                Wrangle.WriteMsgId(data, 3, 44);
                Wrangle.Write(data, requestId);
                Wrangle.Write(data, NewBoardAlias, 150);
                Wrangle.Write(data, NoncritBoardId);
                Wrangle.Write(data, NoncritCampaignId);
                Wrangle.Write(data, SessionId);
            }
        }
    }
