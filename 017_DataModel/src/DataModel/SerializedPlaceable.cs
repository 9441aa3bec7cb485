/*
 * Converts placeables to and from a 16-byte serialized record: a zone-local position encoded as
 * three shorts, a script index and a rotation byte. The encoding methods differ in which point of
 * the placeable becomes the stored position: FromProp uses its world origin, FromMisc the
 * bottom-centre of its bounds, and FromTileMin the minimum corner of its bounds. The decoding
 * methods rebuild selection bounds from that position: a unit box for unknown assets, the rotated
 * tile size for tiles, and rotated collider bounds for props. Only the five rotation bits survive,
 * and decoded placeables get shader state id 0.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Bounce.Mathematics;
using Bounce.Singletons;
using Spaghet.Runtime;
using Unity.Burst;
using Unity.Mathematics;
using Unity.Physics;
using UnityEngine;

namespace DataModel
{
    [StructLayout(LayoutKind.Explicit, Size = 16)]
    [BurstCompile]
    public partial struct SerializedPlaceable
    {
        /// <summary>
        /// ScriptIndex sits at byte 8 and the rotation byte at byte 12 of the fixed 16-byte record.
        /// </summary>
        public const int ScriptIndexByteOffset = 8;
        [FieldOffset(0)] public readonly short3 EncodedZoneLocalPosition;
        [FieldOffset(ScriptIndexByteOffset)] public int ScriptIndex;
        [FieldOffset(12)] public readonly byte EncodedRotation;

        private SerializedPlaceable(short3 encodedZoneLocalPosition, int scriptIndex, byte encodedRotation)
        {
            EncodedZoneLocalPosition = encodedZoneLocalPosition;
            ScriptIndex = scriptIndex;
            EncodedRotation = encodedRotation;
        }

        /// <summary>
        /// Keeps only the five rotation bits, so the spare bits never reach the record.
        /// </summary>
        private SerializedPlaceable(short3 encodedZoneLocalPosition, int scriptIndex, Placeable.PackedRotAndSpareBits packedRotAndSpareBits)
        {
            EncodedZoneLocalPosition = encodedZoneLocalPosition;
            ScriptIndex = scriptIndex;
            EncodedRotation = packedRotAndSpareBits.GetRotation();
        }

        /// <summary>
        /// Builds a new record with the same position and rotation; the original value is left
        /// unchanged.
        /// </summary>
        public SerializedPlaceable ReplaceScriptIndex(int newScriptIndex)
        {
            return new SerializedPlaceable(EncodedZoneLocalPosition, newScriptIndex, EncodedRotation);
        }

       
        #region FROM UNKNOWN

        [BurstCompile]
        public static void FromUnknown(in float3 zoneOrigin, in Placeable asset, int scriptIndex, out SerializedPlaceable placeable)
        {
            // Calls through a Burst-compiled function pointer, which the holder's static
            // constructor fetches on first access.
            FromUnknownFunctionPointerHolder.Invoke(in zoneOrigin, in asset, scriptIndex, out placeable);
        }

        public delegate void FromUnknownFn(in float3 zoneOrigin, in Placeable asset, int scriptIndex, out SerializedPlaceable placeable);

        private static partial class FromUnknownFunctionPointerHolder
        {
            private static IntPtr Pointer;
            /// <summary>
            /// BurstDiscard removes this body from Burst code, where the pointer therefore stays
            /// zero; in managed code it compiles once and then reuses the cached pointer.
            /// </summary>
            [Unity.Burst.BurstDiscard]
            private static unsafe void GetFunctionPointerDiscard(ref IntPtr pointer)
            {
                if (Pointer == IntPtr.Zero)
                {
                    // The reflection lookup must match FromUnknown's signature exactly, with in
                    // and out parameters given as by-ref types.
                    Pointer = (IntPtr)Unity.Burst.BurstCompiler.CompileUnsafeStaticMethod(typeof(SerializedPlaceable).GetMethod("FromUnknown", new Type[] { typeof(float3).MakeByRefType(), typeof(Placeable).MakeByRefType(), typeof(int), typeof(SerializedPlaceable).MakeByRefType() }).MethodHandle);
                }
                pointer = Pointer;
            }
            private static IntPtr GetFunctionPointer()
            {
                IntPtr pointer = IntPtr.Zero;
                GetFunctionPointerDiscard(ref pointer);
                return pointer;
            }
            public static void Constructor() { Pointer = GetFunctionPointer(); }
            /// <summary>
            /// Clears the cached pointer after assemblies load, so the next lookup compiles again
            /// instead of reusing an old value.
            /// </summary>
            [UnityEngine.RuntimeInitializeOnLoadMethod(UnityEngine.RuntimeInitializeLoadType.AfterAssembliesLoaded)]
            private static void Initialize() { Pointer = IntPtr.Zero; }
            static FromUnknownFunctionPointerHolder() { Constructor(); }
        }


        #endregion

        
        #region FROM TILE

        [BurstCompile]
        public static void FromTile(ref float3 zoneOrigin, in Placeable asset, int scriptIndex, out SerializedPlaceable placeable)
        {
            FromTileFunctionPointerHolder.Invoke(ref zoneOrigin, in asset, scriptIndex, out placeable);
        }
        
        public delegate void FromTileFn(ref float3 zoneOrigin, in Placeable asset, int scriptIndex, out SerializedPlaceable placeable);

        private static partial class FromTileFunctionPointerHolder
        {
            /// <summary>
            /// Uses the same caching scheme as the FromUnknown holder, with the lookup keyed to
            /// FromTile's signature.
            /// </summary>
            private static IntPtr Pointer;
            [Unity.Burst.BurstDiscard]
            private static unsafe void GetFunctionPointerDiscard(ref IntPtr pointer)
            {
                if (Pointer == IntPtr.Zero)
                {
                    Pointer = (IntPtr)Unity.Burst.BurstCompiler.CompileUnsafeStaticMethod(typeof(SerializedPlaceable).GetMethod("FromTile", new Type[] { typeof(float3).MakeByRefType(), typeof(Placeable).MakeByRefType(), typeof(int), typeof(SerializedPlaceable).MakeByRefType() }).MethodHandle);
                }
                pointer = Pointer;
            }
            private static IntPtr GetFunctionPointer()
            {
                IntPtr pointer = IntPtr.Zero;
                GetFunctionPointerDiscard(ref pointer);
                return pointer;
            }
            public static void Constructor() { Pointer = GetFunctionPointer(); }
            [UnityEngine.RuntimeInitializeOnLoadMethod(UnityEngine.RuntimeInitializeLoadType.AfterAssembliesLoaded)]
            private static void Initialize() { Pointer = IntPtr.Zero; }
            static FromTileFunctionPointerHolder() { Constructor(); }
        }


        #endregion


        public static void FromProp(ref float3 zoneOrigin, in Placeable asset, int scriptIndex, out SerializedPlaceable placeable)
        {
            // Encodes the placeable's own world origin relative to the zone origin.
            AssetMath.EncodeZoneLocalPosForSerialization(zoneOrigin, asset.WorldOrigin, out short3 encodedZoneLocalPosition);
            placeable = new SerializedPlaceable(encodedZoneLocalPosition, scriptIndex, asset.PackedRotationAndSpareBits);
        }

        
        #region TO/FROM UNKNOWN

        [BurstCompile]
        public unsafe void ToUnknown(float3 zoneOrigin, ref Placeable dst)
        {
            float3 worldOriginFooted = AssetMath.DecodeWorldPosFromSerializedZoneLocalPos(zoneOrigin, EncodedZoneLocalPosition);
            // Masks to five bits, the same width Placeable uses for rotation.
            byte rotation = (byte) (EncodedRotation & 0b11111);
            // A unit box centred half a unit above the decoded point, so its bottom face lies on
            // that point.
            var bounds = new Bounds(worldOriginFooted + new float3(0f, 0.5f, 0f), Vector3.one);
            // The shader state id starts at 0 in the rebuilt placeable.
            dst = new Placeable(worldOriginFooted, bounds, rotation, ScriptIndex, 0);
        }
        
        #endregion
        
        
        #region TO/FROM TILE
        [BurstCompile]
        public unsafe void ToTile(float3 zoneOrigin, float3 tileSize, ref Placeable dst)
        {
            float3 worldOriginSnapped = AssetMath.DecodeWorldPosFromSerializedZoneLocalPos(zoneOrigin, EncodedZoneLocalPosition);
            byte rotation = (byte) (EncodedRotation & 0b11111);
            var bounds = default(Bounds);
            // The box runs from the decoded corner to that corner plus the tile size rotated by
            // the stored rotation.
            bounds.SetMinMax(worldOriginSnapped, worldOriginSnapped + AssetMath.RotateTileSize(tileSize, rotation));
            
            // Only the origin is snapped to the tile grid; the bounds keep the unsnapped decoded
            // corner.
            dst = new Placeable(AssetMath.SnapToTileGrid(worldOriginSnapped), bounds, rotation, ScriptIndex, 0);
        }

        #endregion
    

        #region TO/FROM PROP
        [BurstCompile]
        public unsafe void ToProp(float3 zoneOrigin, ref Bounds colliderBoundsBound, ref Placeable dst)
        {
            float3 worldOrigin = AssetMath.DecodeWorldPosFromSerializedZoneLocalPos(zoneOrigin, EncodedZoneLocalPosition);
            byte rotation = (byte) (EncodedRotation & 0b11111);
            // Rotates the collider bounds about the decoded origin without grid snapping.
            Bounds bounds = AssetMath.RotatePropBoundsNoSnap(colliderBoundsBound, worldOrigin, rotation);
            dst = new Placeable(worldOrigin, bounds, rotation, ScriptIndex, 0);
        }

        #endregion
    
        #region CZA CALLING

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void FromMisc(in float3 zoneOrigin, in Placeable asset, int scriptIndex, out SerializedPlaceable placeable)
        {
            // Uses the bottom-centre of the selection bounds: centre x and z with minimum y.
            // Bounds from (0,0,0) to (2,1,2) give (1,0,1).
            float3 worldOrigin =  new float3(
                asset.SelectionBounds.center.x,
                asset.SelectionBounds.min.y,
                asset.SelectionBounds.center.z);
            AssetMath.EncodeZoneLocalPosForSerialization(zoneOrigin, worldOrigin, out short3 encodedZoneLocalPosition);
            placeable = new SerializedPlaceable(encodedZoneLocalPosition, scriptIndex, asset.PackedRotationAndSpareBits);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void FromTileMin(ref float3 zoneOrigin, in Placeable asset, int scriptIndex, out SerializedPlaceable placeable)
        {
            // Stores the minimum corner of the bounds, which ToTile later passes as the first
            // argument of SetMinMax.
            float3 worldOrigin = (float3)(asset.SelectionBounds.min);
            AssetMath.EncodeZoneLocalPosForSerialization(zoneOrigin, worldOrigin, out short3 encodedZoneLocalPosition);
            placeable = new SerializedPlaceable(encodedZoneLocalPosition, scriptIndex, asset.PackedRotationAndSpareBits);
        }
        #endregion
    
    }
}
