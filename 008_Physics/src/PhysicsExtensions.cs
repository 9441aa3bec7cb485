/*
 * Gives typed views of Unity Physics colliders, taken either from a blob reference or from a child
 * of a compound collider. Each public helper fixes one ColliderType and forwards to a shared
 * private routine. The Try forms report a mismatch with false and a default view, while the Get
 * forms throw InvalidCastException. Blob references are first reduced to a raw Collider pointer,
 * so both entry paths meet in the same pointer-level type check.
 */
using System;
using Bounce.UnsafeViews;
using Unity.Physics;

public static unsafe class PhysicsExtensions
{
   /// <summary>
   /// Each helper pairs a target struct with its matching ColliderType tag, so the check and the
   /// view type agree; for example, TryGetAsBox on a sphere collider returns false with a default
   /// view.
   /// </summary>
   public static bool TryGetAsSphere(this PhysicsBlobReference<Unity.Physics.Collider> collider, out UnsafeView<SphereCollider> view) => TryGetAs(ColliderType.Sphere, collider, out view);
   public static bool TryGetAsCapsule(this PhysicsBlobReference<Unity.Physics.Collider> collider, out UnsafeView<CapsuleCollider> view) => TryGetAs(ColliderType.Capsule, collider, out view);
   public static bool TryGetAsBox(this PhysicsBlobReference<Unity.Physics.Collider> collider, out UnsafeView<BoxCollider> view) => TryGetAs(ColliderType.Box, collider, out view);
   public static bool TryGetAsCylinder(this PhysicsBlobReference<Unity.Physics.Collider> collider, out UnsafeView<CylinderCollider> view) => TryGetAs(ColliderType.Cylinder, collider, out view);
   public static bool TryGetAsMesh(this PhysicsBlobReference<Unity.Physics.Collider> collider, out UnsafeView<MeshCollider> view) => TryGetAs(ColliderType.Mesh, collider, out view);
   public static bool TryGetAsCompound(this PhysicsBlobReference<Unity.Physics.Collider> collider, out UnsafeView<CompoundCollider> view) => TryGetAs(ColliderType.Compound, collider, out view);
   
   /// <summary>
   /// Child variants index Children directly, so index must lie within the compound's child count.
   /// Each child's Collider is already a raw pointer, so it goes straight to the pointer overload.
   /// </summary>
   public static bool TryGetChildAsSphere(this ref CompoundCollider collider, int index, out UnsafeView<SphereCollider> view) => TryGetAs(ColliderType.Sphere, collider.Children[index].Collider, out view);
   public static bool TryGetChildAsCapsule(this ref CompoundCollider collider, int index, out UnsafeView<CapsuleCollider> view) => TryGetAs(ColliderType.Capsule, collider.Children[index].Collider, out view);
   public static bool TryGetChildAsBox(this ref CompoundCollider collider, int index, out UnsafeView<BoxCollider> view) => TryGetAs(ColliderType.Box, collider.Children[index].Collider, out view);
   public static bool TryGetChildAsCylinder(this ref CompoundCollider collider, int index, out UnsafeView<CylinderCollider> view) => TryGetAs(ColliderType.Cylinder, collider.Children[index].Collider, out view);
   public static bool TryGetChildAsMesh(this ref CompoundCollider collider, int index, out UnsafeView<MeshCollider> view) => TryGetAs(ColliderType.Mesh, collider.Children[index].Collider, out view);
   public static bool TryGetChildAsCompound(this ref CompoundCollider collider, int index, out UnsafeView<CompoundCollider> view) => TryGetAs(ColliderType.Compound, collider.Children[index].Collider, out view);

   /// <summary>
   /// Get forms cast the blob's unsafe pointer to Collider* themselves and call GetAs, which throws
   /// rather than returning false when the type tag differs.
   /// </summary>
   public static UnsafeView<SphereCollider> GetAsSphere(this PhysicsBlobReference<Unity.Physics.Collider> collider) => GetAs<SphereCollider>(ColliderType.Sphere, (Unity.Physics.Collider*)collider.GetUnsafePtr());
   public static UnsafeView<CapsuleCollider> GetAsCapsule(this PhysicsBlobReference<Unity.Physics.Collider> collider) => GetAs<CapsuleCollider>(ColliderType.Capsule, (Unity.Physics.Collider*)collider.GetUnsafePtr());
   public static UnsafeView<BoxCollider> GetAsBox(this PhysicsBlobReference<Unity.Physics.Collider> collider) => GetAs<BoxCollider>(ColliderType.Box, (Unity.Physics.Collider*)collider.GetUnsafePtr());
   public static UnsafeView<CylinderCollider> GetAsCylinder(this PhysicsBlobReference<Unity.Physics.Collider> collider) => GetAs<CylinderCollider>(ColliderType.Cylinder, (Unity.Physics.Collider*)collider.GetUnsafePtr());
   public static UnsafeView<MeshCollider> GetAsMesh(this PhysicsBlobReference<Unity.Physics.Collider> collider) => GetAs<MeshCollider>(ColliderType.Mesh, (Unity.Physics.Collider*)collider.GetUnsafePtr());
   public static UnsafeView<CompoundCollider> GetAsCompound(this PhysicsBlobReference<Unity.Physics.Collider> collider) => GetAs<CompoundCollider>(ColliderType.Compound, (Unity.Physics.Collider*)collider.GetUnsafePtr());
   
   /// <summary>
   /// Child Get forms throw on a mismatched child, with a message naming both the expected and the
   /// actual type.
   /// </summary>
   public static UnsafeView<SphereCollider> GetChildAsSphere(this ref CompoundCollider collider, int index) => GetAs<SphereCollider>(ColliderType.Sphere, collider.Children[index].Collider);
   public static UnsafeView<CapsuleCollider> GetChildAsCapsule(this ref CompoundCollider collider, int index) => GetAs<CapsuleCollider>(ColliderType.Capsule, collider.Children[index].Collider);
   public static UnsafeView<BoxCollider> GetChildAsBox(this ref CompoundCollider collider, int index) => GetAs<BoxCollider>(ColliderType.Box, collider.Children[index].Collider);
   public static UnsafeView<CylinderCollider> GetChildAsCylinder(this ref CompoundCollider collider, int index) => GetAs<CylinderCollider>(ColliderType.Cylinder, collider.Children[index].Collider);
   public static UnsafeView<MeshCollider> GetChildAsMesh(this ref CompoundCollider collider, int index) => GetAs<MeshCollider>(ColliderType.Mesh, collider.Children[index].Collider);
   public static UnsafeView<CompoundCollider> GetChildAsCompound(this ref CompoundCollider collider, int index) => GetAs<CompoundCollider>(ColliderType.Compound, collider.Children[index].Collider);
   
   /// <summary>
   /// Only unwraps the blob reference into a raw pointer, so both entry paths share one check.
   /// </summary>
   private static bool TryGetAs<T>(ColliderType type, PhysicsBlobReference<Unity.Physics.Collider> collider, out UnsafeView<T> view) where T : unmanaged => TryGetAs(type, (Unity.Physics.Collider*)collider.GetUnsafePtr(), out view);
   /// <summary>
   /// The whole decision rests on the Type tag in the collider header. The pointer is dereferenced
   /// without a null check, so it must point at a valid collider.
   /// </summary>
   private static bool TryGetAs<T>(ColliderType type, Unity.Physics.Collider* collider, out UnsafeView<T> view) where T : unmanaged
   {
      if (collider->Type == type)
      {
         // The view is built over the same address, so it reads the collider in place as T.
         view = UnsafeView<T>.UnsafeCreateFromPtr(collider);
         return true;
      }
      else
      {
         // On a mismatch the out parameter is still assigned, as C# requires, here with a default
         // view.
         view = default;
         return false;
      }
   }
   
   /// <summary>
   /// Throwing counterpart of TryGetAs. On failure it reads collider-&gt;Type again to report the
   /// actual type in the exception message.
   /// </summary>
   private static UnsafeView<T> GetAs<T>(ColliderType type, Unity.Physics.Collider* collider) where T : unmanaged
   {
      if (TryGetAs(type, collider, out UnsafeView<T> view)) return view;
      throw new InvalidCastException($"Collider was not a {type} but instead was a {collider->Type}");
   }
}
