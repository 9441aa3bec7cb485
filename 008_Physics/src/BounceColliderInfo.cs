/*
 * Pairs a collider blob reference with its shape type, which is read once from the blob when the
 * struct is built.
 */
using System;

using Bounce;
using Bounce.UnsafeViews;
using static BouncePhysics;

using Unity.Physics;
using Unity.Mathematics;

internal readonly struct BounceColliderInfo
{
    public readonly PhysicsBlobReference<Collider> Collider;
    public readonly Unity.Physics.ColliderType Type;

    public BounceColliderInfo(PhysicsBlobReference<Collider> collider)
    {
        Collider = collider;
        Type = collider.Value.Type;
    }
}
