/*
 * Defines the binary messages for one group of campaign, board, unique-creature and member
 * operations; every request and event writes a header of group 3 plus its own message number.
 * Request classes are filled through Reset and serialised by Write, which emits the header, then
 * the caller's requestId, then each field in a fixed order. Response classes only parse, chaining
 * Wrangle.Read calls with && so parsing stops at the first failed read. Event classes implement
 * IWsMsg, write and read the same field order, and are recycled through a thread-safe pool held in
 * their Pool field.
 */
using System;
using System.Collections.Generic;
using Bounce.Unmanaged;
using Unity.Burst;
using Unity.Collections;
using UnityEngine;
using UnityEngine.Assertions;

namespace GarteTro{
	/// <summary>
	/// Reply that carries a board id followed by a result code; no request id is read in this
	/// parse.
	/// </summary>
	public class Api3CampaignBoardDuplicateResponse : WsResponseMsg {
		public NGuid BoardId;
		public Int32 ResCode;

		/// <summary>
		/// Reads BoardId and then ResCode from byteOffset onward. If the BoardId read fails, the
		/// &amp;&amp; stops there, ResCode keeps its previous value and the method returns false.
		/// </summary>
		public override bool Read(NativeRefView<byte> data, ref int byteOffset) 
			=> Wrangle.Read(data, ref byteOffset, out BoardId) 
			&& Wrangle.Read(data, ref byteOffset, out ResCode) 
		;
	}
  
	/// <summary>
	/// Asks to subscribe to events for one campaign, using message number 46.
	/// </summary>
	public class Api3SubscribeToCampaignEventsRequest : WsRequestMsg {
		public NGuid CampaignId;

		public void Reset(NGuid _campaignId){
			CampaignId = _campaignId;
		}
		/// <summary>
		/// Layout is header (3, 46), then the int requestId, then the campaign id. Every request in
		/// this group puts requestId right after the header.
		/// </summary>
		public override void Write(NativeList<byte> data, int requestId) {
			Wrangle.WriteMsgId(data,3,46);
			Wrangle.Write(data, requestId);
			Wrangle.Write(data, CampaignId);
		}
	}
	/// <summary>
	/// The reply has no payload: Read consumes no bytes, leaves byteOffset unchanged and always
	/// reports success.
	/// </summary>
	public class Api3SubscribeToCampaignEventsResponse : WsResponseMsg {
		public override bool Read(NativeRefView<byte> data, ref int byteOffset) 
			=> true 
		;
	}
	/// <summary>
	/// Unsubscribe counterpart of the campaign subscribe request.
	/// </summary>
	public class Api3UnsubscribeFromCampaignEventsRequest : WsRequestMsg {
		public NGuid CampaignId;

		public void Reset(NGuid _campaignId){
			CampaignId = _campaignId;
		}
		/// <summary>
		/// Same layout as the subscribe request; on the wire the two differ only in the number 47
		/// instead of 46.
		/// </summary>
		public override void Write(NativeList<byte> data, int requestId) {
			Wrangle.WriteMsgId(data,3,47);
			Wrangle.Write(data, requestId);
			Wrangle.Write(data, CampaignId);
		}
	}
	/// <summary>
	/// Empty reply like the subscribe reply; it always succeeds without reading.
	/// </summary>
	public class Api3UnsubscribeFromCampaignEventsResponse : WsResponseMsg {
		public override bool Read(NativeRefView<byte> data, ref int byteOffset) 
			=> true 
		;
	}
	/// <summary>
	/// Board-level subscribe request, number 48, keyed by board id.
	/// </summary>
	public class Api3SubscribeToBoardEventsRequest : WsRequestMsg {
		public NGuid BoardId;

		public void Reset(NGuid _boardId){
			BoardId = _boardId;
		}
		public override void Write(NativeList<byte> data, int requestId) {
			Wrangle.WriteMsgId(data,3,48);
			Wrangle.Write(data, requestId);
			Wrangle.Write(data, BoardId);
		}
	}
	/// <summary>
	/// Payload-free reply; Read returns true without touching byteOffset.
	/// </summary>
	public class Api3SubscribeToBoardEventsResponse : WsResponseMsg {
		public override bool Read(NativeRefView<byte> data, ref int byteOffset) 
			=> true 
		;
	}
	/// <summary>
	/// Board-level unsubscribe request, number 49; same layout as number 48.
	/// </summary>
	public class Api3UnsubscribeFromBoardEventsRequest : WsRequestMsg {
		public NGuid BoardId;

		public void Reset(NGuid _boardId){
			BoardId = _boardId;
		}
		public override void Write(NativeList<byte> data, int requestId) {
			Wrangle.WriteMsgId(data,3,49);
			Wrangle.Write(data, requestId);
			Wrangle.Write(data, BoardId);
		}
	}
	/// <summary>
	/// Payload-free reply, handled the same way as the other empty replies.
	/// </summary>
	public class Api3UnsubscribeFromBoardEventsResponse : WsResponseMsg {
		public override bool Read(NativeRefView<byte> data, ref int byteOffset) 
			=> true 
		;
	}
	/// <summary>
	/// Event number 53 announcing an added unique creature with its full state, including arrays
	/// for colours, owners, position, rotation and stats.
	/// </summary>
	public class Api3NewUniqueAdded : IWsMsg {
	
		/// <summary>
		/// Owning pool, assigned outside this class; ReturnToPool relies on it having been set.
		/// </summary>
		internal VerySimpleThreadSafePool<Api3NewUniqueAdded> Pool;
		public String Alias;
		public String AvatarThumbnailUrl;
		public NGuid BoardAssetId;
		public NGuid BoardId;
		public Int32[] Colors;
		public NGuid CreatureId;
		public Boolean ExplicitlyHidden;
		public Single Hp;
		public Single HpMax;
		public String Inventory;
		public String[] Owners;
		public Single[] Position;
		public Single[] Rotation;
		public Single[] Stats;
		public Single[] StatsMax;
		public Boolean TorchState;
	
		/// <summary>
		/// Hands this instance back to its pool, after which the pool owns the object and the
		/// caller should stop using it.
		/// </summary>
		public void ReturnToPool() {
			Pool.ReturnItem(this);
		}  
		/// <summary>
		/// Strings and arrays are kept as the given references, not copied, so later changes to a
		/// caller's array show through in this message.
		/// </summary>
		public void Reset(String _alias, String _avatarThumbnailUrl, NGuid _boardAssetId, NGuid _boardId, Int32[] _colors, NGuid _creatureId, Boolean _explicitlyHidden, Single _hp, Single _hpMax, String _inventory, String[] _owners, Single[] _position, Single[] _rotation, Single[] _stats, Single[] _statsMax, Boolean _torchState) {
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
			Stats = _stats;
			StatsMax = _statsMax;
			TorchState = _torchState;
		}
		/// <summary>
		/// MsgId reports this field, which starts at the same number Write puts in the header.
		/// </summary>
		public int MsgKind = 53;
		public int MsgId => MsgKind;
		/// <summary>
		/// This order defines the wire layout and must match Read below field for field. Alias is
		/// the only field here passed an extra numeric argument (150).
		/// </summary>
		public void Write(NativeList<byte> data) {
			Wrangle.WriteMsgId(data, 3, 53);
			Wrangle.Write(data, Alias, 150);
			Wrangle.Write(data, AvatarThumbnailUrl);
			Wrangle.Write(data, BoardAssetId);
			Wrangle.Write(data, BoardId);
			Wrangle.Write(data, Colors);
			Wrangle.Write(data, CreatureId);
			Wrangle.Write(data, ExplicitlyHidden);
			Wrangle.Write(data, Hp);
			Wrangle.Write(data, HpMax);
			Wrangle.Write(data, Inventory);
			Wrangle.Write(data, Owners);
			Wrangle.Write(data, Position);
			Wrangle.Write(data, Rotation);
			Wrangle.Write(data, Stats);
			Wrangle.Write(data, StatsMax);
			Wrangle.Write(data, TorchState);
		}
		/// <summary>
		/// Each read advances byteOffset and the &amp;&amp; chain stops at the first failure.
		/// Fields after a failed one keep whatever they already held, which for a reused pooled
		/// instance are its previous values, so the object should not be trusted when this returns
		/// false.
		/// </summary>
		public bool Read(NativeRefView<byte> data, ref int byteOffset) 
			=> Wrangle.Read(data, ref byteOffset, out Alias) 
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
			&& Wrangle.Read(data, ref byteOffset, out Stats) 
			&& Wrangle.Read(data, ref byteOffset, out StatsMax) 
			&& Wrangle.Read(data, ref byteOffset, out TorchState) 
		;
	}
	/// <summary>
	/// Event number 54 for an updated unique creature. It carries the same state as number 53 minus
	/// the asset id, avatar url, colours and owners.
	/// </summary>
	public class Api3UniqueUpdated : IWsMsg {
	
		internal VerySimpleThreadSafePool<Api3UniqueUpdated> Pool;
		public String Alias;
		public NGuid BoardId;
		public NGuid CreatureId;
		public Boolean ExplicitlyHidden;
		public Single Hp;
		public Single HpMax;
		public String Inventory;
		public Single[] Position;
		public Single[] Rotation;
		public Single[] Stats;
		public Single[] StatsMax;
		public Boolean TorchState;
	
		public void ReturnToPool() {
			Pool.ReturnItem(this);
		}  
		public void Reset(String _alias, NGuid _boardId, NGuid _creatureId, Boolean _explicitlyHidden, Single _hp, Single _hpMax, String _inventory, Single[] _position, Single[] _rotation, Single[] _stats, Single[] _statsMax, Boolean _torchState) {
			Alias = _alias;
			BoardId = _boardId;
			CreatureId = _creatureId;
			ExplicitlyHidden = _explicitlyHidden;
			Hp = _hp;
			HpMax = _hpMax;
			Inventory = _inventory;
			Position = _position;
			Rotation = _rotation;
			Stats = _stats;
			StatsMax = _statsMax;
			TorchState = _torchState;
		}
		public int MsgKind = 54;
		public int MsgId => MsgKind;
		/// <summary>
		/// The twelve fields must be written in the same order Read uses; Alias again gets the
		/// extra 150 argument.
		/// </summary>
		public void Write(NativeList<byte> data) {
			Wrangle.WriteMsgId(data, 3, 54);
			Wrangle.Write(data, Alias, 150);
			Wrangle.Write(data, BoardId);
			Wrangle.Write(data, CreatureId);
			Wrangle.Write(data, ExplicitlyHidden);
			Wrangle.Write(data, Hp);
			Wrangle.Write(data, HpMax);
			Wrangle.Write(data, Inventory);
			Wrangle.Write(data, Position);
			Wrangle.Write(data, Rotation);
			Wrangle.Write(data, Stats);
			Wrangle.Write(data, StatsMax);
			Wrangle.Write(data, TorchState);
		}
		/// <summary>
		/// Mirrors Write's order. A failure part way leaves later fields unchanged and yields
		/// false.
		/// </summary>
		public bool Read(NativeRefView<byte> data, ref int byteOffset) 
			=> Wrangle.Read(data, ref byteOffset, out Alias) 
			&& Wrangle.Read(data, ref byteOffset, out BoardId) 
			&& Wrangle.Read(data, ref byteOffset, out CreatureId) 
			&& Wrangle.Read(data, ref byteOffset, out ExplicitlyHidden) 
			&& Wrangle.Read(data, ref byteOffset, out Hp) 
			&& Wrangle.Read(data, ref byteOffset, out HpMax) 
			&& Wrangle.Read(data, ref byteOffset, out Inventory) 
			&& Wrangle.Read(data, ref byteOffset, out Position) 
			&& Wrangle.Read(data, ref byteOffset, out Rotation) 
			&& Wrangle.Read(data, ref byteOffset, out Stats) 
			&& Wrangle.Read(data, ref byteOffset, out StatsMax) 
			&& Wrangle.Read(data, ref byteOffset, out TorchState) 
		;
	}
	/// <summary>
	/// Event number 55, naming the removed creature by its id only.
	/// </summary>
	public class Api3UniqueRemoved : IWsMsg {
	
		internal VerySimpleThreadSafePool<Api3UniqueRemoved> Pool;
		public NGuid CreatureId;
	
		public void ReturnToPool() {
			Pool.ReturnItem(this);
		}  
		public void Reset(NGuid _creatureId) {
			CreatureId = _creatureId;
		}
		public int MsgKind = 55;
		public int MsgId => MsgKind;
		public void Write(NativeList<byte> data) {
			Wrangle.WriteMsgId(data, 3, 55);
			Wrangle.Write(data, CreatureId);
		}
		public bool Read(NativeRefView<byte> data, ref int byteOffset) 
			=> Wrangle.Read(data, ref byteOffset, out CreatureId) 
		;
	}
	/// <summary>
	/// Event number 56 for one user's rights: four permission flags followed by the user id.
	/// </summary>
	public class Api3MemberRightsUpdated : IWsMsg {
	
		internal VerySimpleThreadSafePool<Api3MemberRightsUpdated> Pool;
		public Boolean CanGm;
		public Boolean CanInvite;
		public Boolean CanPlay;
		public Boolean CanPromote;
		public NGuid UserId;
	
		public void ReturnToPool() {
			Pool.ReturnItem(this);
		}  
		public void Reset(Boolean _canGm, Boolean _canInvite, Boolean _canPlay, Boolean _canPromote, NGuid _userId) {
			CanGm = _canGm;
			CanInvite = _canInvite;
			CanPlay = _canPlay;
			CanPromote = _canPromote;
			UserId = _userId;
		}
		public int MsgKind = 56;
		public int MsgId => MsgKind;
		/// <summary>
		/// The flags go out before UserId and Read expects that order. Reordering either side
		/// shifts every later field.
		/// </summary>
		public void Write(NativeList<byte> data) {
			Wrangle.WriteMsgId(data, 3, 56);
			Wrangle.Write(data, CanGm);
			Wrangle.Write(data, CanInvite);
			Wrangle.Write(data, CanPlay);
			Wrangle.Write(data, CanPromote);
			Wrangle.Write(data, UserId);
		}
		public bool Read(NativeRefView<byte> data, ref int byteOffset) 
			=> Wrangle.Read(data, ref byteOffset, out CanGm) 
			&& Wrangle.Read(data, ref byteOffset, out CanInvite) 
			&& Wrangle.Read(data, ref byteOffset, out CanPlay) 
			&& Wrangle.Read(data, ref byteOffset, out CanPromote) 
			&& Wrangle.Read(data, ref byteOffset, out UserId) 
		;
	}
	/// <summary>
	/// Event number 57 carrying a single invite code string.
	/// </summary>
	public class Api3CampaignInviteAdded : IWsMsg {
	
		internal VerySimpleThreadSafePool<Api3CampaignInviteAdded> Pool;
		public String InviteCode;
	
		public void ReturnToPool() {
			Pool.ReturnItem(this);
		}  
		public void Reset(String _inviteCode) {
			InviteCode = _inviteCode;
		}
		public int MsgKind = 57;
		public int MsgId => MsgKind;
		public void Write(NativeList<byte> data) {
			Wrangle.WriteMsgId(data, 3, 57);
			Wrangle.Write(data, InviteCode);
		}
		public bool Read(NativeRefView<byte> data, ref int byteOffset) 
			=> Wrangle.Read(data, ref byteOffset, out InviteCode) 
		;
	}
	/// <summary>
	/// Event number 58; it has the same single-string layout as number 57 and differs only in that
	/// number.
	/// </summary>
	public class Api3CampaignInviteRemoved : IWsMsg {
	
		internal VerySimpleThreadSafePool<Api3CampaignInviteRemoved> Pool;
		public String InviteCode;
	
		public void ReturnToPool() {
			Pool.ReturnItem(this);
		}  
		public void Reset(String _inviteCode) {
			InviteCode = _inviteCode;
		}
		public int MsgKind = 58;
		public int MsgId => MsgKind;
		public void Write(NativeList<byte> data) {
			Wrangle.WriteMsgId(data, 3, 58);
			Wrangle.Write(data, InviteCode);
		}
		public bool Read(NativeRefView<byte> data, ref int byteOffset) 
			=> Wrangle.Read(data, ref byteOffset, out InviteCode) 
		;
	}
	/// <summary>
	/// Event number 59 for a new campaign member with alias, rights flags, owner flag and user id.
	/// </summary>
	public class Api3CampaignMemberAdded : IWsMsg {
	
		internal VerySimpleThreadSafePool<Api3CampaignMemberAdded> Pool;
		public String Alias;
		public Boolean CanGm;
		public Boolean CanInvite;
		public Boolean CanPromote;
		public Boolean IsOwner;
		public NGuid UserId;
	
		public void ReturnToPool() {
			Pool.ReturnItem(this);
		}  
		public void Reset(String _alias, Boolean _canGm, Boolean _canInvite, Boolean _canPromote, Boolean _isOwner, NGuid _userId) {
			Alias = _alias;
			CanGm = _canGm;
			CanInvite = _canInvite;
			CanPromote = _canPromote;
			IsOwner = _isOwner;
			UserId = _userId;
		}
		public int MsgKind = 59;
		public int MsgId => MsgKind;
		/// <summary>
		/// Alias with the extra 150 argument comes first, then four flags, then UserId last.
		/// </summary>
		public void Write(NativeList<byte> data) {
			Wrangle.WriteMsgId(data, 3, 59);
			Wrangle.Write(data, Alias, 150);
			Wrangle.Write(data, CanGm);
			Wrangle.Write(data, CanInvite);
			Wrangle.Write(data, CanPromote);
			Wrangle.Write(data, IsOwner);
			Wrangle.Write(data, UserId);
		}
		public bool Read(NativeRefView<byte> data, ref int byteOffset) 
			=> Wrangle.Read(data, ref byteOffset, out Alias) 
			&& Wrangle.Read(data, ref byteOffset, out CanGm) 
			&& Wrangle.Read(data, ref byteOffset, out CanInvite) 
			&& Wrangle.Read(data, ref byteOffset, out CanPromote) 
			&& Wrangle.Read(data, ref byteOffset, out IsOwner) 
			&& Wrangle.Read(data, ref byteOffset, out UserId) 
		;
	}
	/// <summary>
	/// Event number 60, identifying the removed member by user id only.
	/// </summary>
	public class Api3CampaignMemberRemoved : IWsMsg {
	
		internal VerySimpleThreadSafePool<Api3CampaignMemberRemoved> Pool;
		public NGuid UserId;
	
		public void ReturnToPool() {
			Pool.ReturnItem(this);
		}  
		public void Reset(NGuid _userId) {
			UserId = _userId;
		}
		public int MsgKind = 60;
		public int MsgId => MsgKind;
		public void Write(NativeList<byte> data) {
			Wrangle.WriteMsgId(data, 3, 60);
			Wrangle.Write(data, UserId);
		}
		public bool Read(NativeRefView<byte> data, ref int byteOffset) 
			=> Wrangle.Read(data, ref byteOffset, out UserId) 
		;
	}
	/// <summary>
	/// Event number 61 with a board's alias, id and description.
	/// </summary>
	public class Api3CampaignBoardUpdated : IWsMsg {
	
		internal VerySimpleThreadSafePool<Api3CampaignBoardUpdated> Pool;
		public String Alias;
		public NGuid BoardId;
		public String Description;
	
		public void ReturnToPool() {
			Pool.ReturnItem(this);
		}  
		public void Reset(String _alias, NGuid _boardId, String _description) {
			Alias = _alias;
			BoardId = _boardId;
			Description = _description;
		}
		public int MsgKind = 61;
		public int MsgId => MsgKind;
		/// <summary>
		/// Alias and Description both take an extra numeric argument, 150 and 400. BoardId sits
		/// between them, and Read expects it there.
		/// </summary>
		public void Write(NativeList<byte> data) {
			Wrangle.WriteMsgId(data, 3, 61);
			Wrangle.Write(data, Alias, 150);
			Wrangle.Write(data, BoardId);
			Wrangle.Write(data, Description, 400);
		}
		public bool Read(NativeRefView<byte> data, ref int byteOffset) 
			=> Wrangle.Read(data, ref byteOffset, out Alias) 
			&& Wrangle.Read(data, ref byteOffset, out BoardId) 
			&& Wrangle.Read(data, ref byteOffset, out Description) 
		;
	}
	/// <summary>
	/// Event number 62, carrying only the removed board's id.
	/// </summary>
	public class Api3CampaignBoardRemoved : IWsMsg {
	
		internal VerySimpleThreadSafePool<Api3CampaignBoardRemoved> Pool;
		public NGuid BoardId;
	
		public void ReturnToPool() {
			Pool.ReturnItem(this);
		}  
		public void Reset(NGuid _boardId) {
			BoardId = _boardId;
		}
		public int MsgKind = 62;
		public int MsgId => MsgKind;
		public void Write(NativeList<byte> data) {
			Wrangle.WriteMsgId(data, 3, 62);
			Wrangle.Write(data, BoardId);
		}
		public bool Read(NativeRefView<byte> data, ref int byteOffset) 
			=> Wrangle.Read(data, ref byteOffset, out BoardId) 
		;
	}
	/// <summary>
	/// Event number 63: a campaign id followed by one play flag.
	/// </summary>
	public class Api3UserCampaignPlayStateChanged : IWsMsg {
	
		internal VerySimpleThreadSafePool<Api3UserCampaignPlayStateChanged> Pool;
		public NGuid CampaignId;
		public Boolean CanPlay;
	
		public void ReturnToPool() {
			Pool.ReturnItem(this);
		}  
		public void Reset(NGuid _campaignId, Boolean _canPlay) {
			CampaignId = _campaignId;
			CanPlay = _canPlay;
		}
		public int MsgKind = 63;
		public int MsgId => MsgKind;
		public void Write(NativeList<byte> data) {
			Wrangle.WriteMsgId(data, 3, 63);
			Wrangle.Write(data, CampaignId);
			Wrangle.Write(data, CanPlay);
		}
		public bool Read(NativeRefView<byte> data, ref int byteOffset) 
			=> Wrangle.Read(data, ref byteOffset, out CampaignId) 
			&& Wrangle.Read(data, ref byteOffset, out CanPlay) 
		;
	}
	/// <summary>
	/// Request number 64 that carries only the session id after the requestId.
	/// </summary>
	public class Api3CampaignList2Request : WsRequestMsg {
		public NGuid SessionId;

		public void Reset(NGuid _sessionId){
			SessionId = _sessionId;
		}
		public override void Write(NativeList<byte> data, int requestId) {
			Wrangle.WriteMsgId(data,3,64);
			Wrangle.Write(data, requestId);
			Wrangle.Write(data, SessionId);
		}
	}
	/// <summary>
	/// Reply whose Campaigns list is parsed with the generic Read&lt;T&gt; overload before ResCode.
	/// If the list read fails, ResCode is never read.
	/// </summary>
	public class Api3CampaignList2Response : WsResponseMsg {
		public List<Api3CampaignInfo> Campaigns;
		public Int32 ResCode;

		public override bool Read(NativeRefView<byte> data, ref int byteOffset) 
			=> Wrangle.Read<Api3CampaignInfo>(data, ref byteOffset, out Campaigns) 
			&& Wrangle.Read(data, ref byteOffset, out ResCode) 
		;
	}
	/// <summary>
	/// Request number 65: an invite string, written with the extra 150 argument, then the session
	/// id.
	/// </summary>
	public class Api3CampaignRedeemInvite2Request : WsRequestMsg {
		public String Invite;
		public NGuid SessionId;

		public void Reset(String _invite, NGuid _sessionId){
			Invite = _invite;
			SessionId = _sessionId;
		}
		public override void Write(NativeList<byte> data, int requestId) {
			Wrangle.WriteMsgId(data,3,65);
			Wrangle.Write(data, requestId);
			Wrangle.Write(data, Invite, 150);
			Wrangle.Write(data, SessionId);
		}
	}
	/// <summary>
	/// The single Campaign field is still a list, read with Read&lt;Api3RedeemedInvite&gt; ahead of
	/// ResCode.
	/// </summary>
	public class Api3CampaignRedeemInvite2Response : WsResponseMsg {
		public List<Api3RedeemedInvite> Campaign;
		public Int32 ResCode;

		public override bool Read(NativeRefView<byte> data, ref int byteOffset) 
			=> Wrangle.Read<Api3RedeemedInvite>(data, ref byteOffset, out Campaign) 
			&& Wrangle.Read(data, ref byteOffset, out ResCode) 
		;
	}
	/// <summary>
	/// Event number 66 with the same layout as number 56 plus IsOwner, placed after CanPromote and
	/// before UserId.
	/// </summary>
	public class Api3MemberRightsUpdated2 : IWsMsg {
	
		internal VerySimpleThreadSafePool<Api3MemberRightsUpdated2> Pool;
		public Boolean CanGm;
		public Boolean CanInvite;
		public Boolean CanPlay;
		public Boolean CanPromote;
		public Boolean IsOwner;
		public NGuid UserId;
	
		public void ReturnToPool() {
			Pool.ReturnItem(this);
		}  
		public void Reset(Boolean _canGm, Boolean _canInvite, Boolean _canPlay, Boolean _canPromote, Boolean _isOwner, NGuid _userId) {
			CanGm = _canGm;
			CanInvite = _canInvite;
			CanPlay = _canPlay;
			CanPromote = _canPromote;
			IsOwner = _isOwner;
			UserId = _userId;
		}
		public int MsgKind = 66;
		public int MsgId => MsgKind;
		public void Write(NativeList<byte> data) {
			Wrangle.WriteMsgId(data, 3, 66);
			Wrangle.Write(data, CanGm);
			Wrangle.Write(data, CanInvite);
			Wrangle.Write(data, CanPlay);
			Wrangle.Write(data, CanPromote);
			Wrangle.Write(data, IsOwner);
			Wrangle.Write(data, UserId);
		}
		public bool Read(NativeRefView<byte> data, ref int byteOffset) 
			=> Wrangle.Read(data, ref byteOffset, out CanGm) 
			&& Wrangle.Read(data, ref byteOffset, out CanInvite) 
			&& Wrangle.Read(data, ref byteOffset, out CanPlay) 
			&& Wrangle.Read(data, ref byteOffset, out CanPromote) 
			&& Wrangle.Read(data, ref byteOffset, out IsOwner) 
			&& Wrangle.Read(data, ref byteOffset, out UserId) 
		;
	}
	/// <summary>
	/// Request number 68 that asks for one campaign's invites by campaign id.
	/// </summary>
	public class Api3CampaignListInvites2Request : WsRequestMsg {
		public NGuid CampaignId;

		public void Reset(NGuid _campaignId){
			CampaignId = _campaignId;
		}
		public override void Write(NativeList<byte> data, int requestId) {
			Wrangle.WriteMsgId(data,3,68);
			Wrangle.Write(data, requestId);
			Wrangle.Write(data, CampaignId);
		}
	}
	/// <summary>
	/// The invite list is read first and ResCode second; a failure in the list short-circuits the
	/// result code.
	/// </summary>
	public class Api3CampaignListInvites2Response : WsResponseMsg {
		public List<Api3InviteItem> Invites;
		public Int32 ResCode;

		public override bool Read(NativeRefView<byte> data, ref int byteOffset) 
			=> Wrangle.Read<Api3InviteItem>(data, ref byteOffset, out Invites) 
			&& Wrangle.Read(data, ref byteOffset, out ResCode) 
		;
	}
	/// <summary>
	/// Request number 71 that sends a creature's full state. It adds campaign, session and
	/// non-unique creature ids, plus a Scale value that the unique events do not carry.
	/// </summary>
	public class Api3CampaignMakeCreatureUnique2Request : WsRequestMsg {
		public String Alias;
		public String AvatarThumbnailUrl;
		public NGuid BoardAssetId;
		public NGuid BoardId;
		public NGuid CampaignId;
		public Int32[] Colors;
		public Boolean ExplicitlyHidden;
		public Single Hp;
		public Single HpMax;
		public String Inventory;
		public NGuid NonuniqueCreatureId;
		public String[] Owners;
		public Single[] Position;
		public Single[] Rotation;
		public Single Scale;
		public NGuid SessionId;
		public Single[] Stats;
		public Single[] StatsMax;
		public Boolean TorchState;

		/// <summary>
		/// Strings and arrays are stored by reference here too, so the caller's arrays must stay
		/// unchanged until Write has run.
		/// </summary>
		public void Reset(String _alias, String _avatarThumbnailUrl, NGuid _boardAssetId, NGuid _boardId, NGuid _campaignId, Int32[] _colors, Boolean _explicitlyHidden, Single _hp, Single _hpMax, String _inventory, NGuid _nonuniqueCreatureId, String[] _owners, Single[] _position, Single[] _rotation, Single _scale, NGuid _sessionId, Single[] _stats, Single[] _statsMax, Boolean _torchState){
			Alias = _alias;
			AvatarThumbnailUrl = _avatarThumbnailUrl;
			BoardAssetId = _boardAssetId;
			BoardId = _boardId;
			CampaignId = _campaignId;
			Colors = _colors;
			ExplicitlyHidden = _explicitlyHidden;
			Hp = _hp;
			HpMax = _hpMax;
			Inventory = _inventory;
			NonuniqueCreatureId = _nonuniqueCreatureId;
			Owners = _owners;
			Position = _position;
			Rotation = _rotation;
			Scale = _scale;
			SessionId = _sessionId;
			Stats = _stats;
			StatsMax = _statsMax;
			TorchState = _torchState;
		}
		/// <summary>
		/// After requestId, Scale and SessionId come between Rotation and Stats, unlike the event
		/// layouts. Any change to this order must also be made on the receiving side.
		/// </summary>
		public override void Write(NativeList<byte> data, int requestId) {
			Wrangle.WriteMsgId(data,3,71);
			Wrangle.Write(data, requestId);
			Wrangle.Write(data, Alias, 150);
			Wrangle.Write(data, AvatarThumbnailUrl);
			Wrangle.Write(data, BoardAssetId);
			Wrangle.Write(data, BoardId);
			Wrangle.Write(data, CampaignId);
			Wrangle.Write(data, Colors);
			Wrangle.Write(data, ExplicitlyHidden);
			Wrangle.Write(data, Hp);
			Wrangle.Write(data, HpMax);
			Wrangle.Write(data, Inventory);
			Wrangle.Write(data, NonuniqueCreatureId);
			Wrangle.Write(data, Owners);
			Wrangle.Write(data, Position);
			Wrangle.Write(data, Rotation);
			Wrangle.Write(data, Scale);
			Wrangle.Write(data, SessionId);
			Wrangle.Write(data, Stats);
			Wrangle.Write(data, StatsMax);
			Wrangle.Write(data, TorchState);
		}
	}
	/// <summary>
	/// This reply reads ResCode before the new creature id, the opposite of the board duplicate
	/// reply, which reads its id first.
	/// </summary>
	public class Api3CampaignMakeCreatureUnique2Response : WsResponseMsg {
		public Int32 ResCode;
		public NGuid UniqueCreatureId;

		public override bool Read(NativeRefView<byte> data, ref int byteOffset) 
			=> Wrangle.Read(data, ref byteOffset, out ResCode) 
			&& Wrangle.Read(data, ref byteOffset, out UniqueCreatureId) 
		;
	}
	/// <summary>
	/// Request number 72, carrying campaign, session and unique creature ids in that order.
	/// </summary>
	public class Api3CampaignRemoveUniqueCreatureRequest : WsRequestMsg {
		public NGuid CampaignId;
		public NGuid SessionId;
		public NGuid UniqueCreatureId;

		public void Reset(NGuid _campaignId, NGuid _sessionId, NGuid _uniqueCreatureId){
			CampaignId = _campaignId;
			SessionId = _sessionId;
			UniqueCreatureId = _uniqueCreatureId;
		}
		/// <summary>
		/// Header, then requestId, then the three ids. Swapping any two ids would keep the byte
		/// length the same but change their meaning.
		/// </summary>
		public override void Write(NativeList<byte> data, int requestId) {
			Wrangle.WriteMsgId(data,3,72);
			Wrangle.Write(data, requestId);
			Wrangle.Write(data, CampaignId);
			Wrangle.Write(data, SessionId);
			Wrangle.Write(data, UniqueCreatureId);
		}
	}
	/// <summary>
	/// Reply that holds only a result code; a failed read returns false and leaves ResCode as it
	/// was.
	/// </summary>
	public class Api3CampaignRemoveUniqueCreatureResponse : WsResponseMsg {
		public Int32 ResCode;

		public override bool Read(NativeRefView<byte> data, ref int byteOffset) 
			=> Wrangle.Read(data, ref byteOffset, out ResCode) 
		;
	}
}
