using System;
using UnityEngine;
using Unity.Mathematics;
using Unity.Collections;
using Unity.Entities;
using Unity.Collections.LowLevel.Unsafe;
using Bounce.Unmanaged;


namespace GarteTro
{
	public class Api4UpdateUniqueCreatureMoveStateRequest : WsRequestMsg 
	{
		public NGuid CreatureId;
		public bool Flying;

		public void Reset(
			NGuid _creatureId,
			bool _flying)
		{
			CreatureId = _creatureId;
			Flying = _flying;
		}

		public override void Write( NativeList<byte> data, int requestId )
		{
			Wrangle.WriteMsgId( data, 4, 20 );
			Wrangle.Write( data, requestId );
			Wrangle.Write( data, CreatureId );
			Wrangle.Write( data, Flying );
		}
	}

	public class Api4UpdateUniqueCreatureMoveStateResponse : WsResponseMsg
	{
		public int ResCode;

		public override bool Read( NativeRefView<byte> data, ref int byteOffset )
		{
			return Wrangle.Read( data, ref byteOffset, out ResCode );
		}
	}

	public class Api4UniqueCreatureMoveStateUpdated : IWsMsg
	{
		public int MsgKind = 21;
		internal GarteTro.VerySimpleThreadSafePool< Api4UniqueCreatureMoveStateUpdated > Pool;

		public int MsgId { get { return MsgKind; } }

		// gen data
		public NGuid CreatureId;
		public bool Flying;

		public void ReturnToPool() { Pool.ReturnItem( this ); }

		public void Reset(
			NGuid _creatureId,
			bool _flying)
		{
			CreatureId = _creatureId;
			Flying = _flying;
		}

		public void Write( NativeList<byte> data )
		{
			Wrangle.WriteMsgId( data, 4, 21 );
			Wrangle.Write( data, CreatureId );
			Wrangle.Write( data, Flying );
		}

		public bool Read( NativeRefView<byte> data, ref int byteOffset )
		{
			return true 
				&& Wrangle.Read( data, ref byteOffset, out CreatureId )
				&& Wrangle.Read( data, ref byteOffset, out Flying )
				;
		}

	}


	public class Api4UpdateUniqueCreatureMorphAssetsRequest : WsRequestMsg 
	{
		public NGuid CreatureId;
		public NGuid[] MorphAssetIds;

		public void Reset(
			NGuid _creatureId,
			NGuid[] _morphAssetIds)
		{
			CreatureId = _creatureId;
			MorphAssetIds = _morphAssetIds;
		}

		public override void Write( NativeList<byte> data, int requestId )
		{
			Wrangle.WriteMsgId( data, 4, 22 );
			Wrangle.Write( data, requestId );
			Wrangle.Write( data, CreatureId );
			Wrangle.Write( data, MorphAssetIds );
		}
	}

	public class Api4UpdateUniqueCreatureMorphAssetsResponse : WsResponseMsg
	{
		public int ResCode;

		public override bool Read( NativeRefView<byte> data, ref int byteOffset )
		{
			return Wrangle.Read( data, ref byteOffset, out ResCode );
		}
	}

	public class Api4UniqueCreatureMorphAssetsUpdated : IWsMsg
	{
		public int MsgKind = 23;
		internal GarteTro.VerySimpleThreadSafePool< Api4UniqueCreatureMorphAssetsUpdated > Pool;

		public int MsgId { get { return MsgKind; } }

		// gen data
		public NGuid CreatureId;
		public NGuid[] MorphAssetIds;

		public void ReturnToPool() { Pool.ReturnItem( this ); }

		public void Reset(
			NGuid _creatureId,
			NGuid[] _morphAssetIds)
		{
			CreatureId = _creatureId;
			MorphAssetIds = _morphAssetIds;
		}

		public void Write( NativeList<byte> data )
		{
			Wrangle.WriteMsgId( data, 4, 23 );
			Wrangle.Write( data, CreatureId );
			Wrangle.Write( data, MorphAssetIds );
		}

		public bool Read( NativeRefView<byte> data, ref int byteOffset )
		{
			return true 
				&& Wrangle.Read( data, ref byteOffset, out CreatureId )
				&& Wrangle.Read( data, ref byteOffset, out MorphAssetIds )
				;
		}

	}


	public class Api4UpdateUniqueCreatureScalesRequest : WsRequestMsg 
	{
		public NGuid CreatureId;
		public long PackedScales;

		public void Reset(
			NGuid _creatureId,
			long _packedScales)
		{
			CreatureId = _creatureId;
			PackedScales = _packedScales;
		}

		public override void Write( NativeList<byte> data, int requestId )
		{
			Wrangle.WriteMsgId( data, 4, 24 );
			Wrangle.Write( data, requestId );
			Wrangle.Write( data, CreatureId );
			Wrangle.Write( data, PackedScales );
		}
	}

	public class Api4UpdateUniqueCreatureScalesResponse : WsResponseMsg
	{
		public int ResCode;

		public override bool Read( NativeRefView<byte> data, ref int byteOffset )
		{
			return Wrangle.Read( data, ref byteOffset, out ResCode );
		}
	}

	public class Api4UniqueCreatureScalesUpdated : IWsMsg
	{
		public int MsgKind = 25;
		internal GarteTro.VerySimpleThreadSafePool< Api4UniqueCreatureScalesUpdated > Pool;

		public int MsgId { get { return MsgKind; } }

		// gen data
		public NGuid CreatureId;
		public long PackedScales;

		public void ReturnToPool() { Pool.ReturnItem( this ); }

		public void Reset(
			NGuid _creatureId,
			long _packedScales)
		{
			CreatureId = _creatureId;
			PackedScales = _packedScales;
		}

		public void Write( NativeList<byte> data )
		{
			Wrangle.WriteMsgId( data, 4, 25 );
			Wrangle.Write( data, CreatureId );
			Wrangle.Write( data, PackedScales );
		}

		public bool Read( NativeRefView<byte> data, ref int byteOffset )
		{
			return true 
				&& Wrangle.Read( data, ref byteOffset, out CreatureId )
				&& Wrangle.Read( data, ref byteOffset, out PackedScales )
				;
		}

	}


	public class Api4UpdateUniqueEmoteOverridesRequest : WsRequestMsg 
	{
		public NGuid CreatureId;
		public Api4EmoteSlotOverride[] EmoteOverrides;

		public void Reset(
			NGuid _creatureId,
			Api4EmoteSlotOverride[] _emoteOverrides)
		{
			CreatureId = _creatureId;
			EmoteOverrides = _emoteOverrides;
		}

		public override void Write( NativeList<byte> data, int requestId )
		{
			Wrangle.WriteMsgId( data, 4, 26 );
			Wrangle.Write( data, requestId );
			Wrangle.Write( data, CreatureId );
			Wrangle.Write( data, EmoteOverrides );
		}
	}

	public class Api4UpdateUniqueEmoteOverridesResponse : WsResponseMsg
	{
		public int ResCode;

		public override bool Read( NativeRefView<byte> data, ref int byteOffset )
		{
			return Wrangle.Read( data, ref byteOffset, out ResCode );
		}
	}

	public class Api4UniqueCreatureEmoteOverridesUpdated : IWsMsg
	{
		public int MsgKind = 27;
		internal GarteTro.VerySimpleThreadSafePool< Api4UniqueCreatureEmoteOverridesUpdated > Pool;

		public int MsgId { get { return MsgKind; } }

		// gen data
		public NGuid CreatureId;
		public Api4EmoteSlotOverride[] EmoteOverrides;

		public void ReturnToPool() { Pool.ReturnItem( this ); }

		public void Reset(
			NGuid _creatureId,
			Api4EmoteSlotOverride[] _emoteOverrides)
		{
			CreatureId = _creatureId;
			EmoteOverrides = _emoteOverrides;
		}

		public void Write( NativeList<byte> data )
		{
			Wrangle.WriteMsgId( data, 4, 27 );
			Wrangle.Write( data, CreatureId );
			Wrangle.Write( data, EmoteOverrides );
		}

		public bool Read( NativeRefView<byte> data, ref int byteOffset )
		{
			return true 
				&& Wrangle.Read( data, ref byteOffset, out CreatureId )
				&& Wrangle.Read( data, ref byteOffset, out EmoteOverrides )
				;
		}

	}


	public class Api4UpdateUniqueActiveMorphRequest : WsRequestMsg 
	{
		public Byte ActiveMorphIndex;
		public NGuid CreatureId;

		public void Reset(
			Byte _activeMorphIndex,
			NGuid _creatureId)
		{
			ActiveMorphIndex = _activeMorphIndex;
			CreatureId = _creatureId;
		}

		public override void Write( NativeList<byte> data, int requestId )
		{
			Wrangle.WriteMsgId( data, 4, 28 );
			Wrangle.Write( data, requestId );
			Wrangle.Write( data, ActiveMorphIndex );
			Wrangle.Write( data, CreatureId );
		}
	}

	public class Api4UpdateUniqueActiveMorphResponse : WsResponseMsg
	{
		public int ResCode;

		public override bool Read( NativeRefView<byte> data, ref int byteOffset )
		{
			return Wrangle.Read( data, ref byteOffset, out ResCode );
		}
	}

	public class Api4UniqueCreatureActiveMorphUpdated : IWsMsg
	{
		public int MsgKind = 29;
		internal GarteTro.VerySimpleThreadSafePool< Api4UniqueCreatureActiveMorphUpdated > Pool;

		public int MsgId { get { return MsgKind; } }

		// gen data
		public Byte ActiveMorphIndex;
		public NGuid CreatureId;

		public void ReturnToPool() { Pool.ReturnItem( this ); }

		public void Reset(
			Byte _activeMorphIndex,
			NGuid _creatureId)
		{
			ActiveMorphIndex = _activeMorphIndex;
			CreatureId = _creatureId;
		}

		public void Write( NativeList<byte> data )
		{
			Wrangle.WriteMsgId( data, 4, 29 );
			Wrangle.Write( data, ActiveMorphIndex );
			Wrangle.Write( data, CreatureId );
		}

		public bool Read( NativeRefView<byte> data, ref int byteOffset )
		{
			return true 
				&& Wrangle.Read( data, ref byteOffset, out ActiveMorphIndex )
				&& Wrangle.Read( data, ref byteOffset, out CreatureId )
				;
		}

	}


	public class Api4UpdateUniqueCreatureActiveEmotesRequest : WsRequestMsg 
	{
		public NGuid[] ActiveEmoteIds;
		public NGuid CreatureId;

		public void Reset(
			NGuid[] _activeEmoteIds,
			NGuid _creatureId)
		{
			ActiveEmoteIds = _activeEmoteIds;
			CreatureId = _creatureId;
		}

		public override void Write( NativeList<byte> data, int requestId )
		{
			Wrangle.WriteMsgId( data, 4, 30 );
			Wrangle.Write( data, requestId );
			Wrangle.Write( data, ActiveEmoteIds );
			Wrangle.Write( data, CreatureId );
		}
	}

	public class Api4UpdateUniqueCreatureActiveEmotesResponse : WsResponseMsg
	{
		public int ResCode;

		public override bool Read( NativeRefView<byte> data, ref int byteOffset )
		{
			return Wrangle.Read( data, ref byteOffset, out ResCode );
		}
	}

	public class Api4UniqueCreatureActiveEmotesUpdated : IWsMsg
	{
		public int MsgKind = 31;
		internal GarteTro.VerySimpleThreadSafePool< Api4UniqueCreatureActiveEmotesUpdated > Pool;

		public int MsgId { get { return MsgKind; } }

		// gen data
		public NGuid[] ActiveEmoteIds;
		public NGuid CreatureId;

		public void ReturnToPool() { Pool.ReturnItem( this ); }

		public void Reset(
			NGuid[] _activeEmoteIds,
			NGuid _creatureId)
		{
			ActiveEmoteIds = _activeEmoteIds;
			CreatureId = _creatureId;
		}

		public void Write( NativeList<byte> data )
		{
			Wrangle.WriteMsgId( data, 4, 31 );
			Wrangle.Write( data, ActiveEmoteIds );
			Wrangle.Write( data, CreatureId );
		}

		public bool Read( NativeRefView<byte> data, ref int byteOffset )
		{
			return true 
				&& Wrangle.Read( data, ref byteOffset, out ActiveEmoteIds )
				&& Wrangle.Read( data, ref byteOffset, out CreatureId )
				;
		}

	}


	public class Api4UpdateOwnUserAliasRequest : WsRequestMsg 
	{
		public string NewAlias;

		public void Reset(
			string _newAlias)
		{
			NewAlias = _newAlias;
		}

		public override void Write( NativeList<byte> data, int requestId )
		{
			Wrangle.WriteMsgId( data, 4, 32 );
			Wrangle.Write( data, requestId );
			Wrangle.Write( data, NewAlias );
		}
	}

	public class Api4UpdateOwnUserAliasResponse : WsResponseMsg
	{
		public int ResCode;

		public override bool Read( NativeRefView<byte> data, ref int byteOffset )
		{
			return Wrangle.Read( data, ref byteOffset, out ResCode );
		}
	}

	public class Api4UsernameUpdated : IWsMsg
	{
		public int MsgKind = 33;
		internal GarteTro.VerySimpleThreadSafePool< Api4UsernameUpdated > Pool;

		public int MsgId { get { return MsgKind; } }

		// gen data
		public string NewAlias;
		public NGuid UserId;

		public void ReturnToPool() { Pool.ReturnItem( this ); }

		public void Reset(
			string _newAlias,
			NGuid _userId)
		{
			NewAlias = _newAlias;
			UserId = _userId;
		}

		public void Write( NativeList<byte> data )
		{
			Wrangle.WriteMsgId( data, 4, 33 );
			Wrangle.Write( data, NewAlias );
			Wrangle.Write( data, UserId );
		}

		public bool Read( NativeRefView<byte> data, ref int byteOffset )
		{
			return true 
				&& Wrangle.Read( data, ref byteOffset, out NewAlias )
				&& Wrangle.Read( data, ref byteOffset, out UserId )
				;
		}

	}


	public class Api4UpdateCampaignAliasRequest : WsRequestMsg 
	{
		public NGuid CampaignId;
		public string NewAlias;

		public void Reset(
			NGuid _campaignId,
			string _newAlias)
		{
			CampaignId = _campaignId;
			NewAlias = _newAlias;
		}

		public override void Write( NativeList<byte> data, int requestId )
		{
			Wrangle.WriteMsgId( data, 4, 34 );
			Wrangle.Write( data, requestId );
			Wrangle.Write( data, CampaignId );
			Wrangle.Write( data, NewAlias );
		}
	}

	public class Api4UpdateCampaignAliasResponse : WsResponseMsg
	{
		public int ResCode;

		public override bool Read( NativeRefView<byte> data, ref int byteOffset )
		{
			return Wrangle.Read( data, ref byteOffset, out ResCode );
		}
	}

	public class Api4CampaignAliasUpdated : IWsMsg
	{
		public int MsgKind = 35;
		internal GarteTro.VerySimpleThreadSafePool< Api4CampaignAliasUpdated > Pool;

		public int MsgId { get { return MsgKind; } }

		// gen data
		public NGuid CampaignId;
		public string NewAlias;

		public void ReturnToPool() { Pool.ReturnItem( this ); }

		public void Reset(
			NGuid _campaignId,
			string _newAlias)
		{
			CampaignId = _campaignId;
			NewAlias = _newAlias;
		}

		public void Write( NativeList<byte> data )
		{
			Wrangle.WriteMsgId( data, 4, 35 );
			Wrangle.Write( data, CampaignId );
			Wrangle.Write( data, NewAlias );
		}

		public bool Read( NativeRefView<byte> data, ref int byteOffset )
		{
			return true 
				&& Wrangle.Read( data, ref byteOffset, out CampaignId )
				&& Wrangle.Read( data, ref byteOffset, out NewAlias )
				;
		}

	}


}
