/*
 * Defines plain data classes that convert to and from bytes through Wrangle. Each class writes its
 * fields with Wrangle.Write into a NativeList<byte>, and reads them back with Wrangle.Read from a
 * NativeRefView<byte>, moving a by-reference byteOffset forward. Write and Read visit the fields
 * in the same order, and that order is the byte layout. Read chains its calls with &&, so it stops
 * at the first read that returns false and returns false; fields after that point are never
 * assigned and keep their previous values. Nested types such as Api3Atmosphere0 and
 * Api3WaterState0 go through the same Write and Read calls as plain fields.
 */
using System;
using Bounce.Unmanaged;
using Unity.Collections;

namespace GarteTro
{
	/// <summary>
	/// Twelve fields, with NGuid asset ids mixed between floats and a nested Api3WaterState0 at the
	/// end. The declaration order matches the order Write and Read use.
	/// </summary>
	public class Api3Atmosphere0 : IWsData
	{
		public NGuid AmbientMusic;
		public float AmbientVolume;
		public NGuid DayCycle;
		public float Exposure;
		public float FogMultiplier;
		public NGuid Music;
		public float MusicVolume;
		public NGuid PostEffect;
		public float PostEffectAmount;
		public float SunDirection;
		public float TimeOfDay;
		public Api3WaterState0 WaterState;

		/// <summary>
		/// Appends fields in declaration order. WaterState goes through the in overload, which
		/// passes the field by read-only reference.
		/// </summary>
		public void Write(NativeList<byte> data)
		{
			Wrangle.Write(data, AmbientMusic);
			Wrangle.Write(data, AmbientVolume);
			Wrangle.Write(data, DayCycle);
			Wrangle.Write(data, Exposure);
			Wrangle.Write(data, FogMultiplier);
			Wrangle.Write(data, Music);
			Wrangle.Write(data, MusicVolume);
			Wrangle.Write(data, PostEffect);
			Wrangle.Write(data, PostEffectAmount);
			Wrangle.Write(data, SunDirection);
			Wrangle.Write(data, TimeOfDay);
			Wrangle.Write(data, in WaterState);
		}

		/// <summary>
		/// Returns true only if all twelve reads succeed. If, say, the Music read fails,
		/// MusicVolume through WaterState are not read and keep their old values, and byteOffset is
		/// left wherever the failed read put it.
		/// </summary>
		public bool Read(NativeRefView<byte> data, ref int byteOffset)
		{
			return Wrangle.Read(data, ref byteOffset, out AmbientMusic) &&
				   Wrangle.Read(data, ref byteOffset, out AmbientVolume) &&
				   Wrangle.Read(data, ref byteOffset, out DayCycle) &&
				   Wrangle.Read(data, ref byteOffset, out Exposure) &&
				   Wrangle.Read(data, ref byteOffset, out FogMultiplier) &&
				   Wrangle.Read(data, ref byteOffset, out Music) &&
				   Wrangle.Read(data, ref byteOffset, out MusicVolume) &&
				   Wrangle.Read(data, ref byteOffset, out PostEffect) &&
				   Wrangle.Read(data, ref byteOffset, out PostEffectAmount) &&
				   Wrangle.Read(data, ref byteOffset, out SunDirection) &&
				   Wrangle.Read(data, ref byteOffset, out TimeOfDay) &&
				   Wrangle.Read(data, ref byteOffset, out WaterState);
		}
	}

	/// <summary>
	/// Both Atmosphere and WaterState are nested. Atmosphere also contains a WaterState, so one
	/// board state writes two Api3WaterState0 values into its bytes.
	/// </summary>
	public class Api3BoardState0 : IWsData
	{
		public Api3Atmosphere0 Atmosphere;
		public byte BoardMatColorIndex;
		public NGuid Checksum;
		public long MostRecentGlobalId;
		public float North;
		public string Url;
		public Api3WaterState0 WaterState;

		public void Write(NativeList<byte> data)
		{
			Wrangle.Write(data, in Atmosphere);
			Wrangle.Write(data, BoardMatColorIndex);
			Wrangle.Write(data, Checksum);
			Wrangle.Write(data, MostRecentGlobalId);
			Wrangle.Write(data, North);
			// Url is written without the extra numeric argument that the Alias and Description
			// fields elsewhere in this file receive.
			Wrangle.Write(data, Url);
			Wrangle.Write(data, in WaterState);
		}

		public bool Read(NativeRefView<byte> data, ref int byteOffset)
		{
			// Atmosphere and WaterState are assigned through out parameters, so the field
			// references are replaced by whatever Wrangle.Read produces rather than filled in
			// place.
			return Wrangle.Read(data, ref byteOffset, out Atmosphere) &&
				   Wrangle.Read(data, ref byteOffset, out BoardMatColorIndex) &&
				   Wrangle.Read(data, ref byteOffset, out Checksum) &&
				   Wrangle.Read(data, ref byteOffset, out MostRecentGlobalId) &&
				   Wrangle.Read(data, ref byteOffset, out North) &&
				   Wrangle.Read(data, ref byteOffset, out Url) &&
				   Wrangle.Read(data, ref byteOffset, out WaterState);
		}
	}

	/// <summary>
	/// Alias is written with 150 and Description with 400, while Checksum and FileName get no extra
	/// argument. The matching Read calls take no such argument for any field.
	/// </summary>
	public class Api3BoardSummary : IWsData
	{
		public string Alias;
		public NGuid BoardGuid;
		public string Checksum;
		public string Description;
		public string FileName;
		public int Version;

		public void Write(NativeList<byte> data)
		{
			Wrangle.Write(data, Alias, 150);
			Wrangle.Write(data, BoardGuid);
			Wrangle.Write(data, Checksum);
			Wrangle.Write(data, Description, 400);
			Wrangle.Write(data, FileName);
			Wrangle.Write(data, Version);
		}

		public bool Read(NativeRefView<byte> data, ref int byteOffset)
		{
			// Six reads in the same order as Write, ending with the int Version.
			return Wrangle.Read(data, ref byteOffset, out Alias) &&
				   Wrangle.Read(data, ref byteOffset, out BoardGuid) &&
				   Wrangle.Read(data, ref byteOffset, out Checksum) &&
				   Wrangle.Read(data, ref byteOffset, out Description) &&
				   Wrangle.Read(data, ref byteOffset, out FileName) &&
				   Wrangle.Read(data, ref byteOffset, out Version);
		}
	}

	/// <summary>
	/// Position is a Unity.Mathematics.float3 and is written and read as a single value, unlike the
	/// float[] position in Api3NonUniqueCreature.
	/// </summary>
	public class Api3BookmarkItem : IWsData
	{
		public string Alias;
		public NGuid BookmarkId;
		public string Description;
		public float Height;
		public Unity.Mathematics.float3 Position;

		public void Write(NativeList<byte> data)
		{
			Wrangle.Write(data, Alias, 150);
			Wrangle.Write(data, BookmarkId);
			Wrangle.Write(data, Description, 400);
			Wrangle.Write(data, Height);
			Wrangle.Write(data, Position);
		}

		public bool Read(NativeRefView<byte> data, ref int byteOffset)
		{
			return Wrangle.Read(data, ref byteOffset, out Alias) &&
				   Wrangle.Read(data, ref byteOffset, out BookmarkId) &&
				   Wrangle.Read(data, ref byteOffset, out Description) &&
				   Wrangle.Read(data, ref byteOffset, out Height) &&
				   Wrangle.Read(data, ref byteOffset, out Position);
		}
	}

	/// <summary>
	/// Owners is a string array written and read with one call each; the three Can flags and
	/// IsOwner are separate bools in the layout.
	/// </summary>
	public class Api3CampaignInfo : IWsData
	{
		public string Alias;
		public NGuid CampaignGuid;
		public bool CanGm;
		public bool CanInvite;
		public bool CanPromote;
		public string DefaultBoardAlias;
		public string DefaultBoardDescription;
		public NGuid DefaultBoardGuid;
		public string Description;
		public bool IsOwner;
		public string LastPlayed;
		public string[] Owners;
		public string Region;
		public int Version;

		public void Write(NativeList<byte> data)
		{
			Wrangle.Write(data, Alias, 150);
			Wrangle.Write(data, CampaignGuid);
			Wrangle.Write(data, CanGm);
			Wrangle.Write(data, CanInvite);
			Wrangle.Write(data, CanPromote);
			Wrangle.Write(data, DefaultBoardAlias, 150);
			Wrangle.Write(data, DefaultBoardDescription, 400);
			Wrangle.Write(data, DefaultBoardGuid);
			Wrangle.Write(data, Description, 400);
			Wrangle.Write(data, IsOwner);
			Wrangle.Write(data, LastPlayed);
			Wrangle.Write(data, Owners);
			Wrangle.Write(data, Region);
			Wrangle.Write(data, Version);
		}

		public bool Read(NativeRefView<byte> data, ref int byteOffset)
		{
			// Fourteen chained reads. A failure at Owners, for example, leaves Region and Version
			// unread.
			return Wrangle.Read(data, ref byteOffset, out Alias) &&
				   Wrangle.Read(data, ref byteOffset, out CampaignGuid) &&
				   Wrangle.Read(data, ref byteOffset, out CanGm) &&
				   Wrangle.Read(data, ref byteOffset, out CanInvite) &&
				   Wrangle.Read(data, ref byteOffset, out CanPromote) &&
				   Wrangle.Read(data, ref byteOffset, out DefaultBoardAlias) &&
				   Wrangle.Read(data, ref byteOffset, out DefaultBoardDescription) &&
				   Wrangle.Read(data, ref byteOffset, out DefaultBoardGuid) &&
				   Wrangle.Read(data, ref byteOffset, out Description) &&
				   Wrangle.Read(data, ref byteOffset, out IsOwner) &&
				   Wrangle.Read(data, ref byteOffset, out LastPlayed) &&
				   Wrangle.Read(data, ref byteOffset, out Owners) &&
				   Wrangle.Read(data, ref byteOffset, out Region) &&
				   Wrangle.Read(data, ref byteOffset, out Version);
		}
	}

	/// <summary>
	/// Same fields as Api3CampaignInfo plus CreatedBeforeEarlyAccess right after CanPromote. Every
	/// field from DefaultBoardAlias onward therefore sits one bool later in the bytes, and the two
	/// types cannot read each other's data.
	/// </summary>
	public class Api3CampaignInfo2 : IWsData
	{
		public string Alias;
		public NGuid CampaignGuid;
		public bool CanGm;
		public bool CanInvite;
		public bool CanPromote;
		public bool CreatedBeforeEarlyAccess;
		public string DefaultBoardAlias;
		public string DefaultBoardDescription;
		public NGuid DefaultBoardGuid;
		public string Description;
		public bool IsOwner;
		public string LastPlayed;
		public string[] Owners;
		public string Region;
		public int Version;

		public void Write(NativeList<byte> data)
		{
			Wrangle.Write(data, Alias, 150);
			Wrangle.Write(data, CampaignGuid);
			Wrangle.Write(data, CanGm);
			Wrangle.Write(data, CanInvite);
			Wrangle.Write(data, CanPromote);
			// The one write that Api3CampaignInfo does not have; it must stay between CanPromote
			// and DefaultBoardAlias to match Read.
			Wrangle.Write(data, CreatedBeforeEarlyAccess);
			Wrangle.Write(data, DefaultBoardAlias, 150);
			Wrangle.Write(data, DefaultBoardDescription, 400);
			Wrangle.Write(data, DefaultBoardGuid);
			// Description is written here with 400 as its argument, as are the other description
			// fields in this file.
			Wrangle.Write(data, Description, 400);
			Wrangle.Write(data, IsOwner);
			Wrangle.Write(data, LastPlayed);
			Wrangle.Write(data, Owners);
			Wrangle.Write(data, Region);
			Wrangle.Write(data, Version);
		}

		public bool Read(NativeRefView<byte> data, ref int byteOffset)
		{
			// Fifteen chained reads, with CreatedBeforeEarlyAccess in the same sixth position
			// Write gives it.
			return Wrangle.Read(data, ref byteOffset, out Alias) &&
				   Wrangle.Read(data, ref byteOffset, out CampaignGuid) &&
				   Wrangle.Read(data, ref byteOffset, out CanGm) &&
				   Wrangle.Read(data, ref byteOffset, out CanInvite) &&
				   Wrangle.Read(data, ref byteOffset, out CanPromote) &&
				   Wrangle.Read(data, ref byteOffset, out CreatedBeforeEarlyAccess) &&
				   Wrangle.Read(data, ref byteOffset, out DefaultBoardAlias) &&
				   Wrangle.Read(data, ref byteOffset, out DefaultBoardDescription) &&
				   Wrangle.Read(data, ref byteOffset, out DefaultBoardGuid) &&
				   Wrangle.Read(data, ref byteOffset, out Description) &&
				   Wrangle.Read(data, ref byteOffset, out IsOwner) &&
				   Wrangle.Read(data, ref byteOffset, out LastPlayed) &&
				   Wrangle.Read(data, ref byteOffset, out Owners) &&
				   Wrangle.Read(data, ref byteOffset, out Region) &&
				   Wrangle.Read(data, ref byteOffset, out Version);
		}
	}

	/// <summary>
	/// Has a CanPlay flag that the campaign info types lack; UserGuid comes last in both Write and
	/// Read.
	/// </summary>
	public class Api3CampaignMember : IWsData
	{
		public string Alias;
		public bool CanGm;
		public bool CanInvite;
		public bool CanPlay;
		public bool CanPromote;
		public bool IsOwner;
		public NGuid UserGuid;

		public void Write(NativeList<byte> data)
		{
			Wrangle.Write(data, Alias, 150);
			Wrangle.Write(data, CanGm);
			Wrangle.Write(data, CanInvite);
			Wrangle.Write(data, CanPlay);
			Wrangle.Write(data, CanPromote);
			Wrangle.Write(data, IsOwner);
			Wrangle.Write(data, UserGuid);
		}

		public bool Read(NativeRefView<byte> data, ref int byteOffset)
		{
			return Wrangle.Read(data, ref byteOffset, out Alias) &&
				   Wrangle.Read(data, ref byteOffset, out CanGm) &&
				   Wrangle.Read(data, ref byteOffset, out CanInvite) &&
				   Wrangle.Read(data, ref byteOffset, out CanPlay) &&
				   Wrangle.Read(data, ref byteOffset, out CanPromote) &&
				   Wrangle.Read(data, ref byteOffset, out IsOwner) &&
				   Wrangle.Read(data, ref byteOffset, out UserGuid);
		}
	}

	/// <summary>
	/// Both fields are strings, and ExpiryDatetime is kept as text with no parsing in this class.
	/// </summary>
	public class Api3InviteItem : IWsData
	{
		public string Code;
		public string ExpiryDatetime;

		public void Write(NativeList<byte> data)
		{
			Wrangle.Write(data, Code);
			Wrangle.Write(data, ExpiryDatetime);
		}

		public bool Read(NativeRefView<byte> data, ref int byteOffset)
		{
			return Wrangle.Read(data, ref byteOffset, out Code) &&
				   Wrangle.Read(data, ref byteOffset, out ExpiryDatetime);
		}
	}

	/// <summary>
	/// Position, Rotation, Stats and StatsMax are float arrays, so their lengths are whatever the
	/// sender wrote; this class sets no fixed size.
	/// </summary>
	public class Api3NonUniqueCreature : IWsData
	{
		public string Alias;
		public NGuid BoardAssetId;
		public NGuid CreatureId;
		public bool ExplicitlyHidden;
		public bool Flying;
		public float Hp;
		public float HpMax;
		public string[] Owners;
		public float[] Position;
		public float[] Rotation;
		public float Scale;
		public float[] Stats;
		public float[] StatsMax;
		public bool TorchState;

		public void Write(NativeList<byte> data)
		{
			Wrangle.Write(data, Alias, 150);
			Wrangle.Write(data, BoardAssetId);
			Wrangle.Write(data, CreatureId);
			Wrangle.Write(data, ExplicitlyHidden);
			Wrangle.Write(data, Flying);
			Wrangle.Write(data, Hp);
			Wrangle.Write(data, HpMax);
			Wrangle.Write(data, Owners);
			Wrangle.Write(data, Position);
			Wrangle.Write(data, Rotation);
			Wrangle.Write(data, Scale);
			Wrangle.Write(data, Stats);
			Wrangle.Write(data, StatsMax);
			Wrangle.Write(data, TorchState);
		}

		public bool Read(NativeRefView<byte> data, ref int byteOffset)
		{
			// Fourteen chained reads ending with TorchState; any failed read stops the rest.
			return Wrangle.Read(data, ref byteOffset, out Alias) &&
				   Wrangle.Read(data, ref byteOffset, out BoardAssetId) &&
				   Wrangle.Read(data, ref byteOffset, out CreatureId) &&
				   Wrangle.Read(data, ref byteOffset, out ExplicitlyHidden) &&
				   Wrangle.Read(data, ref byteOffset, out Flying) &&
				   Wrangle.Read(data, ref byteOffset, out Hp) &&
				   Wrangle.Read(data, ref byteOffset, out HpMax) &&
				   Wrangle.Read(data, ref byteOffset, out Owners) &&
				   Wrangle.Read(data, ref byteOffset, out Position) &&
				   Wrangle.Read(data, ref byteOffset, out Rotation) &&
				   Wrangle.Read(data, ref byteOffset, out Scale) &&
				   Wrangle.Read(data, ref byteOffset, out Stats) &&
				   Wrangle.Read(data, ref byteOffset, out StatsMax) &&
				   Wrangle.Read(data, ref byteOffset, out TorchState);
		}
	}

	/// <summary>
	/// Description comes first in this layout, unlike the other summaries. GroupName and Name are
	/// written with 150 and Description with 400.
	/// </summary>
	public class Api3PublishedBoardSummary0 : IWsData
	{
		public string Description;
		public bool Enabled;
		public NGuid GroupId;
		public string GroupName;
		public NGuid Id;
		public string Name;

		public void Write(NativeList<byte> data)
		{
			Wrangle.Write(data, Description, 400);
			Wrangle.Write(data, Enabled);
			Wrangle.Write(data, GroupId);
			Wrangle.Write(data, GroupName, 150);
			Wrangle.Write(data, Id);
			Wrangle.Write(data, Name, 150);
		}

		public bool Read(NativeRefView<byte> data, ref int byteOffset)
		{
			return Wrangle.Read(data, ref byteOffset, out Description) &&
				   Wrangle.Read(data, ref byteOffset, out Enabled) &&
				   Wrangle.Read(data, ref byteOffset, out GroupId) &&
				   Wrangle.Read(data, ref byteOffset, out GroupName) &&
				   Wrangle.Read(data, ref byteOffset, out Id) &&
				   Wrangle.Read(data, ref byteOffset, out Name);
		}
	}

	/// <summary>
	/// Same field order as Api3CampaignInfo without the three DefaultBoard fields, so Description
	/// follows CanPromote directly.
	/// </summary>
	public class Api3RedeemedInvite : IWsData
	{
		public string Alias;
		public NGuid CampaignGuid;
		public bool CanGm;
		public bool CanInvite;
		public bool CanPromote;
		public string Description;
		public bool IsOwner;
		public string LastPlayed;
		public string[] Owners;
		public string Region;
		public int Version;

		public void Write(NativeList<byte> data)
		{
			Wrangle.Write(data, Alias, 150);
			Wrangle.Write(data, CampaignGuid);
			Wrangle.Write(data, CanGm);
			Wrangle.Write(data, CanInvite);
			Wrangle.Write(data, CanPromote);
			Wrangle.Write(data, Description, 400);
			Wrangle.Write(data, IsOwner);
			Wrangle.Write(data, LastPlayed);
			Wrangle.Write(data, Owners);
			Wrangle.Write(data, Region);
			Wrangle.Write(data, Version);
		}

		public bool Read(NativeRefView<byte> data, ref int byteOffset)
		{
			// Eleven chained reads mirroring Write; Version is read last.
			return Wrangle.Read(data, ref byteOffset, out Alias) &&
				   Wrangle.Read(data, ref byteOffset, out CampaignGuid) &&
				   Wrangle.Read(data, ref byteOffset, out CanGm) &&
				   Wrangle.Read(data, ref byteOffset, out CanInvite) &&
				   Wrangle.Read(data, ref byteOffset, out CanPromote) &&
				   Wrangle.Read(data, ref byteOffset, out Description) &&
				   Wrangle.Read(data, ref byteOffset, out IsOwner) &&
				   Wrangle.Read(data, ref byteOffset, out LastPlayed) &&
				   Wrangle.Read(data, ref byteOffset, out Owners) &&
				   Wrangle.Read(data, ref byteOffset, out Region) &&
				   Wrangle.Read(data, ref byteOffset, out Version);
		}
	}
}
