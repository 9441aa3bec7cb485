/*
 * Carries transform, light and mesh values together with a byte mask that records which of them
 * were set. Each Set property owns one bit and reads or writes only that bit. Assigning a value
 * field does not touch its flag, so callers set both the value and the matching flag.
 */
using Unity.Mathematics;
using UnityEngine;

namespace Spaghet.VM
{
    public struct ScriptTransform
    {
        /////////////////////////For set tracking
        private byte _setMask;

        public bool PositionSet
        {
            get => ( _setMask & 0b0000_0001 ) != 0;
            // True ORs the bit in, and false ANDs with its complement, so other bits are
            // unchanged. For example, mask 0b0000_0110 with PositionSet = true becomes
            // 0b0000_0111. The byte cast is needed because the bit operators produce an int.
            set => _setMask = ( byte )( value ? _setMask | 0b0000_0001 : _setMask & ~0b0000_0001 );
        }

        public bool EulerRotationSet
        {
            get => ( _setMask & 0b0000_0010 ) != 0;
            set => _setMask = ( byte )( value ? _setMask | 0b0000_0010 : _setMask & ~0b0000_0010 );
        }

        public bool LocalPositionSet
        {
            get => ( _setMask & 0b0000_0100 ) != 0;
            set => _setMask = ( byte )( value ? _setMask | 0b0000_0100 : _setMask & ~0b0000_0100 );
        }

        public bool LocalEulerRotationSet
        {
            get => ( _setMask & 0b0000_1000 ) != 0;
            set => _setMask = ( byte )( value ? _setMask | 0b0000_1000 : _setMask & ~0b0000_1000 );
        }
        
        public bool ScaleSet
        {
            get => ( _setMask & 0b0001_0000 ) != 0;
            set => _setMask = ( byte )( value ? _setMask | 0b0001_0000 : _setMask & ~0b0001_0000 );
        }
        
        public bool MeshSet
        {
            get => ( _setMask & 0b0010_0000 ) != 0;
            set => _setMask = ( byte )( value ? _setMask | 0b0010_0000 : _setMask & ~0b0010_0000 );
        }
        public bool LightIntensitySet
        {
            get => ( _setMask & 0b0100_0000 ) != 0;
            set => _setMask = ( byte )( value ? _setMask | 0b0100_0000 : _setMask & ~0b0100_0000 );
        }
        public bool LightColorSet
        {
            get => ( _setMask & 0b1000_0000 ) != 0;
            set => _setMask = ( byte )( value ? _setMask | 0b1000_0000 : _setMask & ~0b1000_0000 );
        }
        
        
        ////////////////////////////Values

        public float3    Position;
        public float3    EulerRotation;
        public float3    Scale;
        public float3    LocalPosition;
        public float3    LocalEulerRotation;
        public Color     LightColor;
        public float     LightIntensity;
        /// <summary>
        /// MeshSet is the flag that goes with this field.
        /// </summary>
        public int       MeshIndex;
    }
}
