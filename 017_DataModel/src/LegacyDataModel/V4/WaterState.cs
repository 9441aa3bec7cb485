using System;
namespace LegacyDataModel.V4
{
    /// <summary>
    ///     Specify water settings.
    ///     <para>Full immutable value type for performane.</para>
    ///     <para>
    ///         This is comprised out of the values which used to live inside AtmosphereDataV2.  Moving these out out to this
    ///         separate type allows us to serialize it a bit easier.
    ///     </para>
    /// </summary>
    public readonly struct WaterState : IEquatable<WaterState>
    {
        public static readonly WaterState Default = new WaterState(0, -1f, -1f);

        public readonly int WaterKind;
        public readonly float WaterDepth;
        public readonly float WaterFogFactor;


        /// <summary>
        /// The fields are set only here. To change one, build a new value.
        /// </summary>
        public WaterState(int waterKind, float waterDepth, float waterFogFactor)
        {
            WaterKind = waterKind;
            WaterDepth = waterDepth;
            WaterFogFactor = waterFogFactor;
        }

        /// <summary>
        /// The float fields compare with Equals, so NaN matches NaN and equality stays consistent
        /// with GetHashCode.
        /// </summary>
        public bool Equals(WaterState other)
        {
            return WaterKind == other.WaterKind
                && WaterDepth.Equals(other.WaterDepth)
                && WaterFogFactor.Equals(other.WaterFogFactor);
        }

        public override bool Equals(object obj)
        {
            return obj is WaterState state && Equals(state);
        }

        /// <summary>
        /// Multiply-and-XOR combine. The unchecked block lets the int multiply wrap instead of
        /// throwing in a checked build.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {   //(hash * RANDOM_PRIME1)^ hashOfNextArg;
                var hashCode = WaterKind;
                hashCode = (hashCode * 397) ^ WaterDepth.GetHashCode();
                hashCode = (hashCode * 397) ^ WaterFogFactor.GetHashCode();
                return hashCode;
            }
        }
    }//end struct

} //end namespace
