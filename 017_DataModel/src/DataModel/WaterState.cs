/*
 * Immutable value holding a water kind code, a depth and a fog factor, with equality and hashing
 * over all three fields.
 */
using System;
namespace DataModel
{
    public readonly struct WaterState : IEquatable<WaterState>
    {
        public readonly int WaterKind;
        public readonly float WaterDepth;
        public readonly float WaterFogFactor;

        public static readonly WaterState Default = new WaterState( 0, -1.0f, -1.0f );
        public WaterState( int waterKind, float waterDepth, float waterFogFactor )
        {
            WaterKind = waterKind;
            WaterDepth = waterDepth;
            WaterFogFactor = waterFogFactor;
        }

        public bool Equals( WaterState other )
        {
            // float.Equals, unlike ==, treats NaN as equal to NaN, which keeps Equals consistent
            // with GetHashCode.
            return WaterKind == other.WaterKind && WaterDepth.Equals( other.WaterDepth ) && WaterFogFactor.Equals( other.WaterFogFactor );
        }

        public override bool Equals( object obj ) => obj is WaterState other && Equals( other );

        public override int GetHashCode()
        {
            unchecked
            {
                // Mixes the fields by multiplying by 397 and XOR-ing. unchecked lets the
                // multiplication wrap on overflow instead of throwing in checked builds.
                return (((WaterKind * 397) ^ WaterDepth.GetHashCode()) * 397) ^ WaterFogFactor.GetHashCode();
            }
        }
    }
}
