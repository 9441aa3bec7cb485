/*
 * Inspector-serializable query mask that converts implicitly into a Unity Physics CollisionFilter.
 * The conversion fixes BelongsTo to the query layer and GroupIndex to zero, so only CollidesWith
 * is configurable. Bitwise operators combine masks.
 */
using System;
using Unity.Physics;
using UnityEngine;

[Serializable]
public struct SerializableCollisionQueryFilter
{
   public static implicit operator CollisionFilter(SerializableCollisionQueryFilter val) => new CollisionFilter
   {
      BelongsTo = BouncePhysicsLayers.QUERY_LAYER_ID,
      CollidesWith = val.CollidesWith,
      GroupIndex = 0
   };
   
   [SerializeField] public uint CollidesWith;
   
   /// <summary>
   /// Union of masks: 0b0011 | 0b0100 gives 0b0111, so the query hits layers from either mask.
   /// </summary>
   public static SerializableCollisionQueryFilter operator |(SerializableCollisionQueryFilter a, SerializableCollisionQueryFilter b)
   {
      return new SerializableCollisionQueryFilter { CollidesWith = a.CollidesWith | b.CollidesWith };
   }
   
   /// <summary>
   /// Intersection of masks: 0b0110 &amp; 0b0011 gives 0b0010, keeping only the layers both masks
   /// share.
   /// </summary>
   public static SerializableCollisionQueryFilter operator &(SerializableCollisionQueryFilter a, SerializableCollisionQueryFilter b)
   {
      return new SerializableCollisionQueryFilter { CollidesWith = a.CollidesWith & b.CollidesWith };
   }
}
