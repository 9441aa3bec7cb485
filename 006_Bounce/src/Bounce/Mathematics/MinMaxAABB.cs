/*
 * An axis-aligned box kept as corners. Its Empty value has inverted infinities, so the first
 * Encapsulate takes the input exactly, and implicit conversions trade it for the center-extents
 * AABB.
 */
using System;
using System.Runtime.CompilerServices;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Assertions;
using static Unity.Mathematics.math;

namespace Bounce.Mathematics {
    /**
    * <summary>
    * A structure that encapsulates Minimum and Maximum points as a bounding box.
    * </summary>
    */
    [Serializable]
    public struct MinMaxAABB : IEquatable<MinMaxAABB> {
        public float3 Min;
        public float3 Max;

        /// <summary>
        /// Only the exact sentinel counts as empty; after any Encapsulate the box is no longer
        /// empty.
        /// </summary>
        public bool IsEmpty => Equals(Empty);

        public static MinMaxAABB Empty => new MinMaxAABB {
            Min = math.float3(float.PositiveInfinity),
            Max = math.float3(float.NegativeInfinity)
        };

        public void Encapsulate(MinMaxAABB aabb) {
            Min = math.min(Min, aabb.Min);
            Max = math.max(Max, aabb.Max);
        }

        /// <summary>
        /// For example, Empty after absorbing (1,2,3) has Min = Max = (1,2,3).
        /// </summary>
        public void Encapsulate(float3 point) {
            Min = math.min(Min, point);
            Max = math.max(Max, point);
        }

        public static implicit operator MinMaxAABB(AABB aabb) {
            return new MinMaxAABB {
                Min = aabb.Center - aabb.Extents,
                Max = aabb.Center + aabb.Extents
            };
        }

        /// <summary>
        /// Converting Empty gives a NaN center and negative infinite extents, because the
        /// infinities cancel in the sum.
        /// </summary>
        public static implicit operator AABB(MinMaxAABB aabb) {
            return new AABB {
                Center = (aabb.Min + aabb.Max) * 0.5f,
                Extents = (aabb.Max - aabb.Min) * 0.5f
            };
        }

        public bool Equals(MinMaxAABB other) {
            return Min.Equals(other.Min) && Max.Equals(other.Max);
        }
    }
}
