/*
 * Serializable value type holding music and ambient tracks with their volumes, a day cycle and
 * time of day, sun direction, a post effect with its amount, fog, water settings and exposure. It
 * compares field by field.
 */
using Bounce.Unmanaged;

namespace LegacyDataModel.V4
{
    [System.Serializable]
    public struct AtmosphereData : System.IEquatable<AtmosphereData>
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


        

        
        public override bool Equals(object other)
        {
            // The type test makes null or any other type return false before the cast.
            return other is AtmosphereData && Equals((AtmosphereData) other);
        }

        
        /// <summary>
        /// Every field takes part in equality, exposure included.
        /// </summary>
        public bool Equals(AtmosphereData other)
        {
            // Floats compare with ==, so 0 equals -0, and a NaN in any float field makes a value
            // unequal even to itself.
            return music == other.music && musicVolume == other.musicVolume && ambientMusic == other.ambientMusic &&
                   ambientVolume == other.ambientVolume && dayCycle == other.dayCycle && timeOfDay == other.timeOfDay &&
                   sunDirection == other.sunDirection && posteffect == other.posteffect &&
                   postEffectAmount == other.postEffectAmount && fogMultiplier == other.fogMultiplier && waterKind == other.waterKind && waterDepth == other.waterDepth && waterFogFactor == other.waterFogFactor && exposure == other.exposure;
        }
        
        /// <summary>
        /// The hash uses a subset of the fields that Equals compares, so equal values always hash
        /// alike; values differing only in water fields or exposure collide.
        /// </summary>
        public override int GetHashCode()
        {
            return HashCode.Combine(music, musicVolume, ambientMusic, ambientVolume, dayCycle, timeOfDay, sunDirection,
                posteffect, postEffectAmount, fogMultiplier);
        }

        /// <summary>
        /// Both operators route through the typed Equals, so they share its float behaviour.
        /// </summary>
        public static bool operator ==(AtmosphereData lhs, AtmosphereData rhs) { return lhs.Equals(rhs); }
        public static bool operator !=(AtmosphereData lhs, AtmosphereData rhs) { return !lhs.Equals(rhs); }
    }
}
