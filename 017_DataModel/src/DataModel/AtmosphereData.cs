/*
 * A value type holding atmosphere settings: music and ambient tracks with volumes, day cycle, time
 * of day, sun direction, post effect, fog, water and exposure. It is marked [Serializable].
 * Equality compares every field, while the hash covers only a subset; this stays consistent
 * because equal values agree on that subset.
 */
using System;
using static BrSerialize;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Burst;
using Unity.Mathematics;
using Bounce.Unmanaged;

namespace DataModel
{
	/// <summary>
	/// A struct holding all data required to serialize atmosphere settings changes
	/// </summary>
	[Serializable]
	public struct AtmosphereData : IEquatable<AtmosphereData>
	{
		public NGuid music;
		public Single musicVolume;
		public NGuid ambientMusic;
		public Single ambientVolume;
		public NGuid dayCycle;
		public Single timeOfDay;
		public Single sunDirection;
		public NGuid posteffect;
		public Single postEffectAmount;
		public Single fogMultiplier;
		public Int32 waterKind;
		public Single waterDepth;
		public Single waterFogFactor;
		public Single exposure;

		public override bool Equals(object other)
		{
			if (!(other is AtmosphereData)) return false;

			return Equals((AtmosphereData)other);
		}
		
		public bool Equals(AtmosphereData other)
		{
			// Floats are compared exactly with ==, so volumes of 0.5 and 0.50001 make two settings
			// unequal.
			return music == other.music
					&& musicVolume == other.musicVolume
					&& ambientMusic == other.ambientMusic
					&& ambientVolume == other.ambientVolume
					&& dayCycle == other.dayCycle
					&& timeOfDay == other.timeOfDay
					&& sunDirection == other.sunDirection
					&& posteffect == other.posteffect
					&& postEffectAmount == other.postEffectAmount
					&& fogMultiplier == other.fogMultiplier
					&& waterKind == other.waterKind
					&& waterDepth == other.waterDepth
					&& waterFogFactor == other.waterFogFactor
					&& exposure == other.exposure;
		}

		public override int GetHashCode()
		{
			// waterKind, waterDepth and waterFogFactor are left out, so settings that differ only
			// in water share a hash; Equals still tells them apart.
			return Bounce.Unmanaged.HashCode.Combine(music, musicVolume, ambientMusic,
				ambientVolume, dayCycle, timeOfDay, sunDirection,
				posteffect, postEffectAmount, fogMultiplier,
				exposure);
		}
		
		public static bool operator ==(AtmosphereData lhs, AtmosphereData rhs)
		{
			return lhs.Equals(rhs);
		}

		public static bool operator !=(AtmosphereData lhs, AtmosphereData rhs)
		{
			return !lhs.Equals(rhs);
		}
	}
}
