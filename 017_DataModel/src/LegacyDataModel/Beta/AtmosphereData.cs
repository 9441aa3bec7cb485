/*
 * Defines three versions of a board atmosphere record, each holding every field of the one before
 * plus new ones, so stored data of any version can be raised step by step to the newest.
 * AtmosphereDataV1 is built from a V0 value and AtmosphereDataV2 from a V1 value; there is no
 * direct V0 to V2 path, so a V0 value goes through V1 first. Each struct defines value equality
 * over its fields and matching == and != operators.
 */
using System;
using System.Runtime.InteropServices;
using Bounce.Unmanaged;

namespace LegacyDataModel.Beta
{
    /// <summary>
    /// Sequential layout keeps the fields in declaration order in memory, so reordering, adding or
    /// retyping a field changes what a whole-struct read of this type produces.
    /// </summary>
    [Serializable, StructLayout(LayoutKind.Sequential)]
    public struct AtmosphereDataV0 : IEquatable<AtmosphereDataV0>
    {
        public NGuid music;
        public float musicVolume;
        public NGuid ambientMusic;
        public float ambientVolume;
        public NGuid dayCycle;
        public float timeOfDay;
        public float sunDirection;
        public NGuid posteffect;
        public float postEffectAmount;

        public override bool Equals(object other) => other is AtmosphereDataV0 && Equals((AtmosphereDataV0)other);
        /// <summary>
        /// Float fields are compared with ==, so a value holding NaN in any float field is not
        /// equal to itself, and 0f equals -0f.
        /// </summary>
        public bool Equals(AtmosphereDataV0 other) => music == other.music && musicVolume == other.musicVolume && ambientMusic == other.ambientMusic && ambientVolume == other.ambientVolume && dayCycle == other.dayCycle && timeOfDay == other.timeOfDay && sunDirection == other.sunDirection && posteffect == other.posteffect && postEffectAmount == other.postEffectAmount;
        public override int GetHashCode() => Bounce.Unmanaged.HashCode.Combine(music, musicVolume, ambientMusic, ambientVolume, dayCycle, timeOfDay, sunDirection, posteffect, postEffectAmount);
        public static bool operator ==(AtmosphereDataV0 lhs, AtmosphereDataV0 rhs) => lhs.Equals(rhs);
        public static bool operator !=(AtmosphereDataV0 lhs, AtmosphereDataV0 rhs) => !lhs.Equals(rhs);
    }

    [Serializable, StructLayout(LayoutKind.Sequential)]
    public struct AtmosphereDataV1 : IEquatable<AtmosphereDataV1>
    {
        public NGuid music;
        public float musicVolume;
        public NGuid ambientMusic;
        public float ambientVolume;
        public NGuid dayCycle;
        public float timeOfDay;
        public float sunDirection;
        public NGuid posteffect;
        public float postEffectAmount;
        public float fogMultiplier;

        /// <summary>
        /// Upgrades a V0 value by copying its nine fields unchanged and supplying a fixed value for
        /// the one field V0 lacks.
        /// </summary>
        public AtmosphereDataV1(AtmosphereDataV0 v0)
        {
            music = v0.music;
            musicVolume = v0.musicVolume;
            ambientMusic = v0.ambientMusic;
            ambientVolume = v0.ambientVolume;
            dayCycle = v0.dayCycle;
            timeOfDay = v0.timeOfDay;
            sunDirection = v0.sunDirection;
            posteffect = v0.posteffect;
            postEffectAmount = v0.postEffectAmount;

            // V0 data has no fog setting, so every upgraded value starts at 0.5; for example, a V0
            // record with postEffectAmount 0.8 becomes a V1 record with postEffectAmount 0.8 and
            // fogMultiplier 0.5.
            fogMultiplier = 0.5f;
        }

        public override bool Equals(object other) => other is AtmosphereDataV1 && Equals((AtmosphereDataV1)other);
        public bool Equals(AtmosphereDataV1 other) => music == other.music && musicVolume == other.musicVolume && ambientMusic == other.ambientMusic && ambientVolume == other.ambientVolume && dayCycle == other.dayCycle && timeOfDay == other.timeOfDay && sunDirection == other.sunDirection && posteffect == other.posteffect && postEffectAmount == other.postEffectAmount && fogMultiplier == other.fogMultiplier;
        public override int GetHashCode() => Bounce.Unmanaged.HashCode.Combine(music, musicVolume, ambientMusic, ambientVolume, dayCycle, timeOfDay, sunDirection, posteffect, postEffectAmount, fogMultiplier);
        public static bool operator ==(AtmosphereDataV1 lhs, AtmosphereDataV1 rhs) => lhs.Equals(rhs);
        public static bool operator !=(AtmosphereDataV1 lhs, AtmosphereDataV1 rhs) => !lhs.Equals(rhs);
    }

    [Serializable, StructLayout(LayoutKind.Sequential)]
    public struct AtmosphereDataV2 : IEquatable<AtmosphereDataV2>
    {
        public NGuid music;
        public float musicVolume;
        public NGuid ambientMusic;
        public float ambientVolume;
        public NGuid dayCycle;
        public float timeOfDay;
        public float sunDirection;
        public NGuid posteffect;
        public float postEffectAmount;
        public float fogMultiplier;
        public int waterKind;
        public float waterDepth;
        public float waterFogFactor;
        public float exposure;

        /// <summary>
        /// Upgrades a V1 value by copying its ten fields and filling the four new ones with fixed
        /// starting values.
        /// </summary>
        public AtmosphereDataV2(AtmosphereDataV1 v1)
        {
            music = v1.music;
            musicVolume = v1.musicVolume;
            ambientMusic = v1.ambientMusic;
            ambientVolume = v1.ambientVolume;
            dayCycle = v1.dayCycle;
            timeOfDay = v1.timeOfDay;
            sunDirection = v1.sunDirection;
            posteffect = v1.posteffect;
            postEffectAmount = v1.postEffectAmount;
            fogMultiplier = v1.fogMultiplier;
            // Water kind 0 with depth and fog factor of -1 are the same numbers as
            // WaterState.Default, so an upgraded atmosphere and an upgraded board start from
            // matching water settings.
            waterKind = 0;

            waterDepth = -1f;
            waterFogFactor = -1f;
            // Exposure starts at 1 for every upgraded value.
            exposure = 1f;
        }

        public override bool Equals(object other) => other is AtmosphereDataV2 && Equals((AtmosphereDataV2)other);
        public bool Equals(AtmosphereDataV2 other) => music == other.music && musicVolume == other.musicVolume && ambientMusic == other.ambientMusic && ambientVolume == other.ambientVolume && dayCycle == other.dayCycle && timeOfDay == other.timeOfDay && sunDirection == other.sunDirection && posteffect == other.posteffect && postEffectAmount == other.postEffectAmount && fogMultiplier == other.fogMultiplier && waterKind == other.waterKind && waterDepth == other.waterDepth && waterFogFactor == other.waterFogFactor && exposure == other.exposure;
        /// <summary>
        /// Combines only the ten fields carried over from V1; two values that differ only in the
        /// water or exposure fields get the same hash, which still agrees with Equals.
        /// </summary>
        public override int GetHashCode() => Bounce.Unmanaged.HashCode.Combine(music, musicVolume, ambientMusic, ambientVolume, dayCycle, timeOfDay, sunDirection, posteffect, postEffectAmount, fogMultiplier);
        public static bool operator ==(AtmosphereDataV2 lhs, AtmosphereDataV2 rhs) => lhs.Equals(rhs);
        public static bool operator !=(AtmosphereDataV2 lhs, AtmosphereDataV2 rhs) => !lhs.Equals(rhs);
    }
}
