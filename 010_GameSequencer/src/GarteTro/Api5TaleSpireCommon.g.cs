using System;
using UnityEngine;
using Unity.Mathematics;
using Unity.Collections;
using Unity.Entities;
using Unity.Collections.LowLevel.Unsafe;
using Bounce.Unmanaged;


namespace GarteTro
{
	public class Api5BoardState : IWsData
	{
		public Api3Atmosphere0 Atmosphere;
		public Byte BoardMatColorIndex;
		public NGuid Checksum;
		public Int64 MostRecentGlobalId;
		public float North;
		public string Url;
		public Api3WaterState0 WaterState;

		public void Write( NativeList<byte> data )
		{
			Wrangle.Write( data, Atmosphere );
			Wrangle.Write( data, BoardMatColorIndex );
			Wrangle.Write( data, Checksum );
			Wrangle.Write( data, MostRecentGlobalId );
			Wrangle.Write( data, North );
			Wrangle.Write( data, Url );
			Wrangle.Write( data, WaterState );
		}

		public bool Read( NativeRefView<byte> data, ref int byteOffset )
		{
			return true 
				&& Wrangle.Read( data, ref byteOffset, out Atmosphere )
				&& Wrangle.Read( data, ref byteOffset, out BoardMatColorIndex )
				&& Wrangle.Read( data, ref byteOffset, out Checksum )
				&& Wrangle.Read( data, ref byteOffset, out MostRecentGlobalId )
				&& Wrangle.Read( data, ref byteOffset, out North )
				&& Wrangle.Read( data, ref byteOffset, out Url )
				&& Wrangle.Read( data, ref byteOffset, out WaterState )
				;
		}
	}


	public class Api5Bookmark : IWsData
	{
		public string Alias;
		public NGuid BoardId;
		public string Description;
		public float Height;
		public NGuid Id;
		public string Link;
		public float3 Position;

		public void Write( NativeList<byte> data )
		{
			Wrangle.Write( data, Alias, 150 );
			Wrangle.Write( data, BoardId );
			Wrangle.Write( data, Description, 400 );
			Wrangle.Write( data, Height );
			Wrangle.Write( data, Id );
			Wrangle.Write( data, Link, 300 );
			Wrangle.Write( data, Position );
		}

		public bool Read( NativeRefView<byte> data, ref int byteOffset )
		{
			return true 
				&& Wrangle.Read( data, ref byteOffset, out Alias )
				&& Wrangle.Read( data, ref byteOffset, out BoardId )
				&& Wrangle.Read( data, ref byteOffset, out Description )
				&& Wrangle.Read( data, ref byteOffset, out Height )
				&& Wrangle.Read( data, ref byteOffset, out Id )
				&& Wrangle.Read( data, ref byteOffset, out Link )
				&& Wrangle.Read( data, ref byteOffset, out Position )
				;
		}
	}


	public class Api5CampaignInfo : IWsData
	{
		public string Alias;
		public NGuid CampaignId;
		public bool CanGm;
		public bool CanInvite;
		public bool CanPromote;
		public bool CreatedBeforeEarlyAccess;
		public NGuid DefaultBoardId;
		public string Description;
		public bool IsOwner;
		public string LastPlayed;
		public string[] Owners;
		public string Region;
		public int Version;

		public void Write( NativeList<byte> data )
		{
			Wrangle.Write( data, Alias, 150 );
			Wrangle.Write( data, CampaignId );
			Wrangle.Write( data, CanGm );
			Wrangle.Write( data, CanInvite );
			Wrangle.Write( data, CanPromote );
			Wrangle.Write( data, CreatedBeforeEarlyAccess );
			Wrangle.Write( data, DefaultBoardId );
			Wrangle.Write( data, Description, 400 );
			Wrangle.Write( data, IsOwner );
			Wrangle.Write( data, LastPlayed );
			Wrangle.Write( data, Owners );
			Wrangle.Write( data, Region );
			Wrangle.Write( data, Version );
		}

		public bool Read( NativeRefView<byte> data, ref int byteOffset )
		{
			return true 
				&& Wrangle.Read( data, ref byteOffset, out Alias )
				&& Wrangle.Read( data, ref byteOffset, out CampaignId )
				&& Wrangle.Read( data, ref byteOffset, out CanGm )
				&& Wrangle.Read( data, ref byteOffset, out CanInvite )
				&& Wrangle.Read( data, ref byteOffset, out CanPromote )
				&& Wrangle.Read( data, ref byteOffset, out CreatedBeforeEarlyAccess )
				&& Wrangle.Read( data, ref byteOffset, out DefaultBoardId )
				&& Wrangle.Read( data, ref byteOffset, out Description )
				&& Wrangle.Read( data, ref byteOffset, out IsOwner )
				&& Wrangle.Read( data, ref byteOffset, out LastPlayed )
				&& Wrangle.Read( data, ref byteOffset, out Owners )
				&& Wrangle.Read( data, ref byteOffset, out Region )
				&& Wrangle.Read( data, ref byteOffset, out Version )
				;
		}
	}


}
