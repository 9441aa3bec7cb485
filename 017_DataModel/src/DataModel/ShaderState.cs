/*
 * Packs a placeable's per-instance shader data into 16 bytes: two animation start times and two
 * 32-bit words of bit fields. It also provides a seeded generator that produces drop-in states
 * with staggered start times. _packedState0 holds hide flags in its low byte, with a static light
 * index and count above them. _packedState1 holds the drop-in and additive animation selectors in
 * its low byte, with a dynamic light index and count above them. The update methods rewrite only
 * one part of a word, either the low byte or the light bits, using the two clear masks, so
 * animation changes and light changes never overwrite each other.
 */
using UnityEngine;
using Unity.Burst;
using Bounce.Unmanaged;
using static Bounce.Unmanaged.BurstRandom;

namespace DataModel 
{
    [BurstCompile]
    public struct ShaderState
    {
        /// <summary>
        /// Every state shares _time. SfRand takes _seed by ref, so each call can advance it and
        /// give each placeable a different small offset.
        /// </summary>
        public struct StateGen : IShaderStateGenerator
        {
            private readonly float _time;
            private int _seed;

            /// <summary>
            /// The seed is (int)(time * 1000), so time 2.5 gives 2500. Any time with magnitude
            /// under 0.001 gives 0, and that generator reports IsCreated false.
            /// </summary>
            public bool IsCreated => _seed != 0;

            public StateGen( float time )
            {
                _time = time;
                _seed = (int)(time * 1000.0f);

            }

            [BurstCompile]
            public ShaderState Gen( int a )
            {
                // The int argument is unused. Each call draws a value, scales it by 0.1 and adds
                // 0.1. The new state has no hide bits, no lights, an Animate/In drop-in and no
                // additive animation.
                var offset = (Bounce.Unmanaged.BurstRandom.SfRand( ref _seed ) * 0.1f) + 0.1f;
                return new ShaderState( 0, _time + offset, 0, ShaderState.DropInAnimationKind.Animate, ShaderState.DropInDirection.In, AdditiveAnimationKind.None, AdditiveDirection.Out, AdditiveModifier.Option0 );
            }

            [BurstCompile]
            public void ReDrop( ref ShaderState shaderState, int a )
            {
                // Draws an offset the same way as Gen, then restarts the drop-in. It also clears
                // any additive animation, such as a highlight, with a zero additive offset,
                // keeping the modifier, hide bits and light bits.
                var offset = (Bounce.Unmanaged.BurstRandom.SfRand( ref _seed ) * 0.1f) + 0.1f;
                ShaderState.UpdateDropInState( ref shaderState, _time + offset, ShaderState.DropInAnimationKind.Animate, ShaderState.DropInDirection.In );
                ShaderState.UpdateAdditiveState( ref shaderState, 0f, AdditiveAnimationKind.None, AdditiveDirection.Out );
            }
        }

        /// <summary>
        /// Stored in bits 3–4 of _packedState1, so only values 0–3 fit.
        /// </summary>
        public enum AdditiveAnimationKind : byte
        {
            None = 0,
            Highlight = 1,

            UNUSED_0 = 2,
            UNUSED_1 = 3
        }

        /// <summary>
        /// Stored in bit 2 of _packedState1.
        /// </summary>
        public enum AdditiveDirection : byte
        {
            Out = 0,
            In = 1,
        }

        /// <summary>
        /// Stored in bits 0–1 of _packedState1.
        /// </summary>
        public enum AdditiveModifier : byte
        {
            Option0 = 0,
            Option1 = 1,
            Option2 = 2,
            Option3 = 3
        }

        /// <summary>
        /// Stored in bits 6–7 of _packedState1.
        /// </summary>
        public enum DropInAnimationKind : byte
        {
            Animate = 0,
            Force = 1,
            Place = 2,
            UNUSED_1 = 3
        }

        /// <summary>
        /// Stored in bit 5 of _packedState1.
        /// </summary>
        public enum DropInDirection : byte
        {
            In = 0,
            Out = 1,
        }

        private const int CURVE_TEXTURE_DROP_IN_SHADER_OFFSET = 0;
        private const int CURVE_TEXTURE_ADDITIVE_SHADER_OFFSET = 4;

        /// <summary>
        /// The first mask keeps bits 8–31 (light index and count) and clears the low byte of
        /// animation or hide state. The second mask does the reverse.
        /// </summary>
        private const uint CLEAR_PACKED_EXCLUDE_LIGHT_STATE_MASK = 0xFFFFFF00u;
        private const uint CLEAR_PACKED_LIGHT_STATE_ONLY_MASK    = 0x000000FFu;
        /// <summary>
        /// The light index has 20 bits (0 to 1,048,575) in bits 12–31, and the count has 4 bits (0
        /// to 15) in bits 8–11. Larger values are masked, so a count of 17 is stored as 1.
        /// </summary>
        private const uint LIGHT_INDEX_MASK = 0x000FFFFFu;
        private const byte LIGHT_LENGTH_MASK = 0x000F;

        /// <summary>
        /// Bits 0–4 hold the hide-volume state, and bits 5, 6 and 7 are single flags in the same
        /// low byte of _packedState0.
        /// </summary>
        private const uint HIDE_VOLUME_STATE_MASK = 0b0001_1111u;
        private const uint EXPLICIT_HIDE_MASK = 0b0010_0000u;
        private const uint EXPLICIT_AND_VOLUME_HIDE_MASK = 0b0011_1111u;
        private const uint IN_TILE_OCCLUDER_HIDE_MASK = 0b0100_0000u;
        private const uint IN_ACTIVE_LINE_OF_SIGHT_MASK = 0b1000_0000u;

        private float _dropInTimeOffset;
        private float _additiveAnimTimeOffset;

        private uint _packedState0;

        private uint _packedState1;

        /// <summary>
        /// Zero offsets with a Force/Out drop-in. All hide bits are clear, so IsHidden is false for
        /// this state.
        /// </summary>
        public static ShaderState ForceHidden => new ShaderState( 
            0, 0f, 0f, 
            DropInAnimationKind.Force, DropInDirection.Out,
            AdditiveAnimationKind.None, AdditiveDirection.Out, AdditiveModifier.Option0 );

        public DropInAnimationKind CurveDropInAnimationKind => (DropInAnimationKind)((_packedState1 >> 6) & 0b0_0000_0011u);
        public DropInDirection DropInCurveDirection => (DropInDirection)((_packedState1 >> 5) & 0b1u);
        public float DropInTimeOffset => _dropInTimeOffset;
        
        public AdditiveAnimationKind CurveAdditiveAnimationKind => (AdditiveAnimationKind)((_packedState1 >> 3) & 0b0_0000_0011u);
        public AdditiveDirection AdditiveCurveDirection => (AdditiveDirection)((_packedState1 >> 2) & 0b1u);
        public AdditiveModifier AdditiveCurveModifier => (AdditiveModifier)((_packedState1 >> 0) & 0b0_0000_0011u);
        public float AdditiveAnimTimeOffset => _additiveAnimTimeOffset;
        public byte HideVolumeState
        {
            get => (byte)(_packedState0 & HIDE_VOLUME_STATE_MASK);
            // Only the low five bits of value are kept. Setting 0x25 stores 0x05 and leaves the
            // explicit-hide flag unchanged.
            set { _packedState0 = (_packedState0 & ~HIDE_VOLUME_STATE_MASK) | ((value & HIDE_VOLUME_STATE_MASK) << 0); }
        }
        public bool ExplicitlyHidden { get => (_packedState0 & EXPLICIT_HIDE_MASK) != 0; set { _packedState0 = (_packedState0 & ~EXPLICIT_HIDE_MASK) | ((uint)(value ? 0b1 : 0b0) << 5); } }
        public bool InsideTileOccluder { get => (_packedState0 & IN_TILE_OCCLUDER_HIDE_MASK) != 0; set { _packedState0 = (_packedState0 & ~IN_TILE_OCCLUDER_HIDE_MASK) | ((uint)(value ? 0b1 : 0b0) << 6); } }
        public bool InActiveLineOfSight { get => (_packedState0 & IN_ACTIVE_LINE_OF_SIGHT_MASK) != 0; set { _packedState0 = (_packedState0 & ~IN_ACTIVE_LINE_OF_SIGHT_MASK) | ((uint)(value ? 0b1 : 0b0) << 7); } }

        public bool IsHighlighted => CurveAdditiveAnimationKind == AdditiveAnimationKind.Highlight && AdditiveCurveDirection == AdditiveDirection.In;
        public bool DropInDirectionIsIn => DropInCurveDirection == DropInDirection.In;
        /// <summary>
        /// True when the state is explicitly hidden or any hide-volume bit is set. The
        /// tile-occluder and line-of-sight flags do not count.
        /// </summary>
        public bool IsHidden => (_packedState0 & EXPLICIT_AND_VOLUME_HIDE_MASK) != 0u;

        public ShaderState( byte hideVolumeState, float dropInTimeOffset, float additiveAnimTimeOffset,
            DropInAnimationKind dropInAnimKind, DropInDirection dropInAnimDropInDirection,
            AdditiveAnimationKind additiveAnimationKind, AdditiveDirection additiveAnimDirection, AdditiveModifier additiveModifier )
        {
            _dropInTimeOffset               = dropInTimeOffset;
            _additiveAnimTimeOffset         = additiveAnimTimeOffset;
            // Both words start with a zero light index and count. Pack0 ORs hideVolumeState in
            // without masking, so bits 5–7 of that byte set the explicit-hide, tile-occluder and
            // line-of-sight flags directly.
            _packedState0 = Pack0( 0u, 0, hideVolumeState );
            _packedState1 = Pack1( 0u, 0, dropInAnimKind, dropInAnimDropInDirection, additiveAnimationKind, additiveAnimDirection, additiveModifier );
        }


        /// <summary>
        /// Changes only the start time; the kind and direction bits keep their values.
        /// </summary>
        public static void ResetDropInTime( ref ShaderState shaderState, float timeOffset0 ) => shaderState._dropInTimeOffset = timeOffset0;

        public static void UpdateDropInState( ref ShaderState shaderState, float timeOffset0, DropInAnimationKind dropInAnimKind, DropInDirection dropInAnimDropInDirection )
        {
            shaderState._dropInTimeOffset = timeOffset0;  
            // Keeps the dynamic light bits and rebuilds the low byte from the new drop-in values
            // plus the current additive fields. The additive fields are read through the
            // properties before the assignment, which is what preserves them.
            shaderState._packedState1 = (shaderState._packedState1 & CLEAR_PACKED_EXCLUDE_LIGHT_STATE_MASK) 
            | Pack1( 0u, 0, dropInAnimKind, dropInAnimDropInDirection, shaderState.CurveAdditiveAnimationKind, shaderState.AdditiveCurveDirection, shaderState.AdditiveCurveModifier );
        }

        public static void UpdateAdditiveState( ref ShaderState shaderState, float timeOffset1, AdditiveAnimationKind additiveAnimKind, AdditiveDirection additiveAnimDirection )
        {
            UpdateAdditiveState( ref shaderState, timeOffset1, additiveAnimKind, additiveAnimDirection, shaderState.AdditiveCurveModifier );
        }

        public static void UpdateAdditiveState( ref ShaderState shaderState, float timeOffset1, AdditiveAnimationKind additiveAnimKind, AdditiveDirection additiveAnimDirection, AdditiveModifier additiveModifier )
        {
            shaderState._additiveAnimTimeOffset = timeOffset1;
            // The same pattern as UpdateDropInState, with the drop-in fields read back so that
            // only the additive bits change.
            shaderState._packedState1 = (shaderState._packedState1 & CLEAR_PACKED_EXCLUDE_LIGHT_STATE_MASK) 
            | Pack1( 0u, 0, shaderState.CurveDropInAnimationKind, shaderState.DropInCurveDirection, additiveAnimKind, additiveAnimDirection, additiveModifier );
        }

        public void GetLightLayouts( out uint staticLightIndex, out byte staticLightLen, out uint dynamicLightIndex, out byte dynamicLightLen )
        {
            // Reverses PackLightInfo. A word holding index 5 and count 3 has 0x53 in bits 8–15, so
            // shifting right by 12 gives 5, and shifting right by 8 then masking with 0xF gives 3.
            staticLightIndex = _packedState0 >> 12;
            staticLightLen = (byte)((_packedState0 >> 8) & 0x0Fu);
            
            dynamicLightIndex = _packedState1 >> 12;
            dynamicLightLen = (byte)((_packedState1 >> 8) & 0x0Fu);
        }

        public static void SetStaticLightState( ref ShaderState shaderState, uint lightIndex, byte lightLen )
        {
            // Replaces only the static light bits, so the hide flags in the low byte are kept.
            shaderState._packedState0 = (shaderState._packedState0 & CLEAR_PACKED_LIGHT_STATE_ONLY_MASK) | PackLightInfo( lightIndex, lightLen );
        }

        public static void SetDynamicLightState( ref ShaderState shaderState, uint lightIndex, byte lightLen )
        {
            // Replaces only the dynamic light bits, so the animation selectors in the low byte are
            // kept.
            shaderState._packedState1 = (shaderState._packedState1 & CLEAR_PACKED_LIGHT_STATE_ONLY_MASK) | PackLightInfo( lightIndex, lightLen );
        }

        static uint Pack0( uint staticLightIndex, byte staticLightLen, byte hideVolumeState )
        {
            var lightInfo = PackLightInfo( staticLightIndex, staticLightLen );
            return lightInfo | hideVolumeState;
        }
        
        static uint Pack1( uint dynamicLightIndex, byte dynamicLightLen, 
            DropInAnimationKind dropInAnimKind, DropInDirection dropInAnimDir,
            AdditiveAnimationKind additiveAnimKind, AdditiveDirection additiveAnimDir, AdditiveModifier additiveModifier )
        {
            var lightInfo = PackLightInfo( dynamicLightIndex, dynamicLightLen );
            // The low byte is laid out as drop-in kind in bits 7–6, drop-in direction in bit 5,
            // additive kind in bits 4–3, additive direction in bit 2 and modifier in bits 1–0. For
            // example, Animate, In, Highlight, In, Option0 gives 0b0000_1100, which is 0x0C.
            return lightInfo | (((byte)dropInAnimKind & 0x03u) << 6) | (((byte)dropInAnimDir & 0b01u) << 5 ) | 
                (((byte)additiveAnimKind & 0x03u) << 3) | (((byte)additiveAnimDir & 0x01u) << 2) | ((byte)additiveModifier & 0x03u);
        }

        /// <summary>
        /// Used for both the static and the dynamic word. For example, index 5 and count 3 give (5
        /// &lt;&lt; 12) | (3 &lt;&lt; 8) = 0x5300.
        /// </summary>
        static uint PackLightInfo( uint staticLightIndex, byte staticLightLen ) => (((staticLightIndex & LIGHT_INDEX_MASK) << 12) | (((uint)(staticLightLen) & LIGHT_LENGTH_MASK) << 8));
    }
}
