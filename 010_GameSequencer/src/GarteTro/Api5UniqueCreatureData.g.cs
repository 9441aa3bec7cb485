using System;
using System.Collections.Generic;
using UnityEngine;
using Unity.Mathematics;
using Unity.Collections;
using Unity.Entities;
using Unity.Collections.LowLevel.Unsafe;
using Bounce.Unmanaged;


namespace GarteTro
{
	public class Api5UniqueCreature : IWsData
	{
		public NGuid[] ActiveEmoteIds;
		public Byte ActiveMorphIndex;
		public string Alias;
		public Api4CreatureColors Colors;
		public NGuid CreatureId;
		public string DatetimeJoinedBoard;
		public Api4EmoteSlotOverride[] EmoteOverrides;
		public bool ExplicitlyHidden;
		public bool Flying;
		public string Inventory;
		public string Link;
		public Api4CreatureLocation Location;
		public NGuid[] MorphAssetIds;
		public NGuid[] Owners;
		public Int64 PackedScales;
		public Api4CreatureStats Stats;
		public bool TorchState;

		public void Write( NativeList<byte> data )
		{
			Wrangle.Write( data, ActiveEmoteIds );
			Wrangle.Write( data, ActiveMorphIndex );
			Wrangle.Write( data, Alias, 150 );
			Wrangle.Write( data, Colors );
			Wrangle.Write( data, CreatureId );
			Wrangle.Write( data, DatetimeJoinedBoard );
			Wrangle.Write( data, EmoteOverrides );
			Wrangle.Write( data, ExplicitlyHidden );
			Wrangle.Write( data, Flying );
			Wrangle.Write( data, Inventory );
			Wrangle.Write( data, Link, 300 );
			Wrangle.Write( data, Location );
			Wrangle.Write( data, MorphAssetIds );
			Wrangle.Write( data, Owners );
			Wrangle.Write( data, PackedScales );
			Wrangle.Write( data, Stats );
			Wrangle.Write( data, TorchState );
		}

		public bool Read( NativeRefView<byte> data, ref int byteOffset )
		{
			return true 
				&& Wrangle.Read( data, ref byteOffset, out ActiveEmoteIds )
				&& Wrangle.Read( data, ref byteOffset, out ActiveMorphIndex )
				&& Wrangle.Read( data, ref byteOffset, out Alias )
				&& Wrangle.Read( data, ref byteOffset, out Colors )
				&& Wrangle.Read( data, ref byteOffset, out CreatureId )
				&& Wrangle.Read( data, ref byteOffset, out DatetimeJoinedBoard )
				&& Wrangle.Read( data, ref byteOffset, out EmoteOverrides )
				&& Wrangle.Read( data, ref byteOffset, out ExplicitlyHidden )
				&& Wrangle.Read( data, ref byteOffset, out Flying )
				&& Wrangle.Read( data, ref byteOffset, out Inventory )
				&& Wrangle.Read( data, ref byteOffset, out Link )
				&& Wrangle.Read( data, ref byteOffset, out Location )
				&& Wrangle.Read( data, ref byteOffset, out MorphAssetIds )
				&& Wrangle.Read( data, ref byteOffset, out Owners )
				&& Wrangle.Read( data, ref byteOffset, out PackedScales )
				&& Wrangle.Read( data, ref byteOffset, out Stats )
				&& Wrangle.Read( data, ref byteOffset, out TorchState )
				;
		}
	}


	public class Api5ListUniqueCreaturesRequest : WsRequestMsg 
	{
		public void Reset( )
		{
		}

		public override void Write( NativeList<byte> data, int requestId )
		{
			Wrangle.WriteMsgId( data, 5, 0 );
			Wrangle.Write( data, requestId );
		}
	}

	public class Api5ListUniqueCreaturesResponse : WsResponseMsg
	{
		public List< Api5UniqueCreature > Creatures;
		public int ResCode;

		public override bool Read( NativeRefView<byte> data, ref int byteOffset )
		{
			return Wrangle.Read( data, ref byteOffset, out Creatures )
				&& Wrangle.Read( data, ref byteOffset, out ResCode );
		}
	}

	public class Api5AddUniqueCreatureRequest : WsRequestMsg 
	{
		public NGuid CampaignId;
		public Api5UniqueCreature Creature;

		public void Reset(
			NGuid _campaignId,
			Api5UniqueCreature _creature)
		{
			CampaignId = _campaignId;
			Creature = _creature;
		}

		public override void Write( NativeList<byte> data, int requestId )
		{
			Wrangle.WriteMsgId( data, 5, 1 );
			Wrangle.Write( data, requestId );
			Wrangle.Write( data, CampaignId );
			Wrangle.Write( data, Creature );
		}
	}

	public class Api5AddUniqueCreatureResponse : WsResponseMsg
	{
		public int ResCode;
		public NGuid UniqueCreatureId;

		public override bool Read( NativeRefView<byte> data, ref int byteOffset )
		{
			return Wrangle.Read( data, ref byteOffset, out ResCode )
				&& Wrangle.Read( data, ref byteOffset, out UniqueCreatureId );
		}
	}

	public class Api5NewUniqueAdded : IWsMsg
	{
		public int MsgKind = 2;
		internal GarteTro.VerySimpleThreadSafePool< Api5NewUniqueAdded > Pool;

		public int MsgId { get { return MsgKind; } }

		// gen data
		public Api5UniqueCreature Creature;

		public void ReturnToPool() { Pool.ReturnItem( this ); }

		public void Reset(
			Api5UniqueCreature _creature)
		{
			Creature = _creature;
		}

		public void Write( NativeList<byte> data )
		{
			Wrangle.WriteMsgId( data, 5, 2 );
			Wrangle.Write( data, Creature );
		}

		public bool Read( NativeRefView<byte> data, ref int byteOffset )
		{
			return true 
				&& Wrangle.Read( data, ref byteOffset, out Creature )
				;
		}

	}


	public class Api5UpdateUniqueCreatureLinkRequest : WsRequestMsg 
	{
		public NGuid CreatureId;
		public string Link;

		public void Reset(
			NGuid _creatureId,
			string _link)
		{
			CreatureId = _creatureId;
			Link = _link;
		}

		public override void Write( NativeList<byte> data, int requestId )
		{
			Wrangle.WriteMsgId( data, 5, 3 );
			Wrangle.Write( data, requestId );
			Wrangle.Write( data, CreatureId );
			Wrangle.Write( data, Link, 300 );
		}
	}

	public class Api5UpdateUniqueCreatureLinkResponse : WsResponseMsg
	{
		public int ResCode;

		public override bool Read( NativeRefView<byte> data, ref int byteOffset )
		{
			return Wrangle.Read( data, ref byteOffset, out ResCode );
		}
	}

	public class Api5UniqueCreatureLinkUpdated : IWsMsg
	{
		public int MsgKind = 4;
		internal GarteTro.VerySimpleThreadSafePool< Api5UniqueCreatureLinkUpdated > Pool;

		public int MsgId { get { return MsgKind; } }

		// gen data
		public NGuid CreatureId;
		public string Link;

		public void ReturnToPool() { Pool.ReturnItem( this ); }

		public void Reset(
			NGuid _creatureId,
			string _link)
		{
			CreatureId = _creatureId;
			Link = _link;
		}

		public void Write( NativeList<byte> data )
		{
			Wrangle.WriteMsgId( data, 5, 4 );
			Wrangle.Write( data, CreatureId );
			Wrangle.Write( data, Link, 300 );
		}

		public bool Read( NativeRefView<byte> data, ref int byteOffset )
		{
			return true 
				&& Wrangle.Read( data, ref byteOffset, out CreatureId )
				&& Wrangle.Read( data, ref byteOffset, out Link )
				;
		}

	}


	public class Api5BookmarkSetRequest : WsRequestMsg 
	{
		public Api5Bookmark Bookmark;

		public void Reset(
			Api5Bookmark _bookmark)
		{
			Bookmark = _bookmark;
		}

		public override void Write( NativeList<byte> data, int requestId )
		{
			Wrangle.WriteMsgId( data, 5, 5 );
			Wrangle.Write( data, requestId );
			Wrangle.Write( data, Bookmark );
		}
	}


}
