/*
 * Builds Unity Physics colliders for four basic shapes, draws collider wireframes for debugging,
 * and packs either a raw pointer or a pair of ids into a single 64-bit ExtId. For drawing, bodies
 * pass through DrawColliders, which filters them, and then DispatchDraw, which switches on the
 * collider type and recurses into compound children. The concrete Draw methods reinterpret the
 * collider pointer and hand the geometry to a DrawGeometry overload. That overload sets the shared
 * Handle's matrix and colour, and Handle turns local points into world-space Debug.DrawLine calls.
 * EntityPacking and its Unpack method share one bit layout: a marker byte, a kind byte, and a
 * 48-bit payload.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Bounce.Singletons;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;
using Unity.Mathematics;
using Unity.Physics;
using UnityEngine;
using Collider = Unity.Physics.Collider;
using BoxCollider = Unity.Physics.BoxCollider;
using SphereCollider = Unity.Physics.SphereCollider;
using CapsuleCollider = Unity.Physics.CapsuleCollider;
using MeshCollider = Unity.Physics.MeshCollider;

public partial class BouncePhysics : SimpleSingletonBehaviour<BouncePhysics>
{
    /// <summary>
    /// Job whose only work is freeing a GCHandle, so the free can be scheduled with dependencies
    /// and runs only after the jobs that still read the handle's target have completed.
    /// </summary>
    struct DisposeGcHandleJob : IJob
    {
        GCHandle _gcHandle;
        public static DisposeGcHandleJob Create(
            GCHandle gcHandle) =>
            new DisposeGcHandleJob()
            {
                _gcHandle = gcHandle
            };
        public void Execute() => _gcHandle.Free();
    }
    /// <summary>
    /// Owns a sphere collider blob centred on the local origin; default(Sphere) holds no blob, and
    /// IsCreated reports false for it.
    /// </summary>
    public readonly unsafe struct Sphere :
        IBounceCollider
    {
        public readonly PhysicsBlobReference<Collider>
            Collider;
        public bool IsCreated => Collider.IsCreated;
        internal Sphere(
            float radius)
        {
            Collider =
                SphereCollider.Create(
                    new SphereGeometry()
                    {
                        Center = float3.zero,
                        Radius = radius,
                    });
        }
        /// <summary>
        /// Reinterprets the blob memory as the concrete SphereCollider, which is valid because the
        /// constructor built it with SphereCollider.Create; call it only when IsCreated is true.
        /// </summary>
        internal ref SphereCollider GetInternal() =>
            ref UnsafeUtility.AsRef<SphereCollider>(
                Collider.GetUnsafePtr());
        public void* GetUnsafePtr() =>
            Collider.GetUnsafePtr();
    }
    /// <summary>
    /// Owns a box collider blob centred on the local origin and aligned with its axes.
    /// </summary>
    public readonly unsafe struct Box :
        IBounceCollider
    {
        public readonly PhysicsBlobReference<Collider>
            Collider;
        public bool IsCreated => Collider.IsCreated;
        internal Box(
            float3 size)
        {
            // The bevel radius is 1% of the smallest side, so size (2, 1, 4) gives a bevel of 0.01
            // and scales with the box instead of being a fixed amount.
            Collider =
                BoxCollider.Create(
                    new BoxGeometry()
                    {
                        Center = float3.zero,
                        Size = size,
                        Orientation = quaternion.identity,
                        BevelRadius = math.cmin(size) * 0.01f
                    });
        }
        internal ref BoxCollider GetInternal() =>
            ref UnsafeUtility.AsRef<BoxCollider>(
                Collider.GetUnsafePtr());
        public void* GetUnsafePtr() =>
            Collider.GetUnsafePtr();
    }
    /// <summary>
    /// Owns a capsule collider blob whose segment runs along local y and is centred on the origin.
    /// </summary>
    public readonly unsafe struct Capsule :
        IBounceCollider
    {
        public readonly PhysicsBlobReference<Collider>
            Collider;
        public bool IsCreated => Collider.IsCreated;
        internal Capsule(
            float height,
            float radius)
        {
            // The height spans only the segment between the two cap centres, so the caps add one
            // radius at each end: height 2 and radius 0.5 put the vertices at y = -1 and y = 1,
            // and the full shape spans y = -1.5 to 1.5.
            var halfHeight = height * 0.5f;
            Collider =
                CapsuleCollider.Create(
                    new CapsuleGeometry()
                    {
                        Vertex0 = new float3(0, -halfHeight, 0),
                        Vertex1 = new float3(0, halfHeight, 0),
                        Radius = radius,
                    });
        }
        internal ref CapsuleCollider GetInternal() =>
            ref UnsafeUtility.AsRef<CapsuleCollider>(
                Collider.GetUnsafePtr());
        public void* GetUnsafePtr() =>
            Collider.GetUnsafePtr();
    }
    /// <summary>
    /// Owns a cylinder collider blob with 32 sides and no bevel, centred on the origin.
    /// </summary>
    public readonly unsafe struct Cylinder :
        IBounceCollider
    {
        public readonly PhysicsBlobReference<Collider>
            Collider;
        public bool IsCreated => Collider.IsCreated;
        internal Cylinder(
            float height,
            float radius)
        {
            // The cylinder's height axis is local z; rotating 90 degrees about x maps (0, 0, 1) to
            // (0, -1, 0), so the cylinder stands along y like the capsule.
            Collider =
                CylinderCollider.Create(
                    new CylinderGeometry()
                    {
                        Center = float3.zero,
                        BevelRadius = 0,
                        Height = height,
                        Orientation =
                            quaternion.Euler(
                                math.radians(90f),
                                0,
                                0),
                        Radius = radius,
                        SideCount = 32,
                    });
        }
        internal ref CylinderCollider GetInternal() =>
            ref UnsafeUtility.AsRef<CylinderCollider>(
                Collider.GetUnsafePtr());
        public void* GetUnsafePtr() =>
            Collider.GetUnsafePtr();
    }
    public static class DebugDrawHelpers
    {
        /// <summary>
        /// Draws every body in the slice that passes both filters. A default entityFilter keeps all
        /// entities, and a CollidesWith value of zero turns off collider filtering. Otherwise a
        /// body is drawn only when its BelongsTo shares a bit with CollidesWith; for example,
        /// CollidesWith 0b0100 with BelongsTo 0b0110 is drawn, and BelongsTo 0b0010 is skipped.
        /// </summary>
        public static unsafe void DrawColliders(
            ref Handle handle,
            NativeSlice<RigidBody> bodies,
            bool drawBox,
            bool drawMesh,
            bool drawCapsule,
            bool drawSphere,
            bool drawCylinder,
            ExtId entityFilter,
            CollisionFilter filter,
            Color color)
        {
            int numBodies = bodies.Length;
            for (int i = 0; i < numBodies; ++i)
            {
                RigidBody body = bodies[i];
                RigidTransform t = body.WorldFromBody;
                // Scale is fixed at one because a rigid transform carries only position and
                // rotation.
                Matrix4x4 transform =
                    Matrix4x4.TRS(
                        t.pos,
                        t.rot,
                        Vector3.one);
                // Skip filtered bodies.
                if (entityFilter != default &&
                    body.ExtId != entityFilter)
                {
                    continue;
                }
                var blobRef = body.Collider;
                // Skip bodies with no collider.
                if (!blobRef.IsCreated)
                {
                    continue;
                }
                // Skip filtered colliders
                if (filter.CollidesWith != 0x0 &&
                    (blobRef.Value.Filter.BelongsTo &
                        filter.CollidesWith) == 0)
                {
                    continue;
                }
                Collider* colPtr =
                    (Collider*)blobRef.GetUnsafePtr();
                // The draw routines overwrite handle.matrix, so the caller's matrix is saved here
                // and restored after each body; without this the caller would be left holding the
                // last body's matrix.
                var cached = handle.matrix;
                DispatchDraw(
                    ref handle,
                    colPtr,
                    transform,
                    drawBox,
                    drawMesh,
                    drawCapsule,
                    drawSphere,
                    drawCylinder,
                    color);
                handle.matrix = cached;
            }
        }
        /// <summary>
        /// Routes one collider by its Type. Compounds always recurse, whatever the flags. Convex
        /// and mesh colliders share the drawMesh flag. Any type without a case, such as terrain,
        /// draws nothing.
        /// </summary>
        static unsafe void DispatchDraw(
            ref Handle handle,
            Collider* colPtr,
            Matrix4x4 transform,
            bool drawBox,
            bool drawMesh,
            bool drawCapsule,
            bool drawSphere,
            bool drawCylinder,
            Color color)
        {
            switch (colPtr->Type)
            {
                case ColliderType.Compound:
                    DrawCompound(
                        ref handle,
                        colPtr,
                        transform,
                        drawBox,
                        drawMesh,
                        drawCapsule,
                        drawSphere,
                        drawCylinder,
                        color);
                    break;
                case ColliderType.Box:
                    if (drawBox)
                    {
                        DrawBox(
                            ref handle,
                            colPtr,
                            transform,
                            color);
                    }
                    break;
                case ColliderType.Capsule:
                    if (drawCapsule)
                    {
                        DrawCapsule(
                            ref handle,
                            colPtr,
                            transform,
                            color);
                    }
                    break;
                case ColliderType.Cylinder:
                    if (drawCylinder)
                    {
                        DrawCylinder(
                            ref handle,
                            colPtr,
                            transform,
                            color);
                    }
                    break;
                case ColliderType.Sphere:
                    if (drawSphere)
                    {
                        DrawSphere(
                            ref handle,
                            colPtr,
                            transform,
                            color);
                    }
                    break;
                case ColliderType.Convex:
                    if (drawMesh)
                    {
                        DrawConvex(
                            ref handle,
                            colPtr,
                            transform,
                            color);
                    }
                    break;
                case ColliderType.Mesh:
                    if (drawMesh)
                    {
                        DrawMesh(
                            ref handle,
                            colPtr,
                            transform,
                            color);
                    }
                    break;
            }
        }
        /// <summary>
        /// Draws each child with the body transform multiplied by the child's offset within the
        /// compound. Because children go back through DispatchDraw, nested compounds multiply their
        /// offsets again at every level.
        /// </summary>
        static unsafe void DrawCompound(
            ref Handle handle,
            void* colPtr,
            Matrix4x4 transform,
            bool drawBox,
            bool drawMesh,
            bool drawCapsule,
            bool drawSphere,
            bool drawCylinder,
            Color color)
        {
            ref CompoundCollider compound =
                ref UnsafeUtility.AsRef<CompoundCollider>(colPtr);
            int numChildren = compound.NumChildren;
            for (int i = 0; i < numChildren; ++i)
            {
                // The child entry is taken by reference so its transform and collider pointer are
                // read in place, without copying the struct.
                ref var cc = ref compound.Children[i];
                Collider* childCollider = cc.Collider;
                RigidTransform t = cc.CompoundFromChild;
                Matrix4x4 childTransform =
                    Matrix4x4.TRS(
                        t.pos,
                        t.rot,
                        Vector3.one);
                Matrix4x4 combinedTransform =
                    transform * childTransform;
                DispatchDraw(
                    ref handle,
                    childCollider,
                    combinedTransform,
                    drawBox,
                    drawMesh,
                    drawCapsule,
                    drawSphere,
                    drawCylinder,
                    color);
            }
        }
        /// <summary>
        /// Each of these per-type helpers reinterprets the untyped pointer as one concrete
        /// collider. That is only valid when the caller has already matched the collider's Type, as
        /// both switch statements do.
        /// </summary>
        static unsafe void DrawBox(
            ref Handle handle,
            void* colPtr,
            Matrix4x4 transform,
            Color color)
        {
            ref BoxCollider boxCollider =
                ref UnsafeUtility.AsRef<BoxCollider>(colPtr);

            DrawGeometry(
                ref handle,
                boxCollider.Geometry,
                transform,
                color);
        }
        static unsafe void DrawSphere(
            ref Handle handle,
            void* colPtr,
            Matrix4x4 transform,
            Color color)
        {
            ref SphereCollider sphereCollider =
                ref UnsafeUtility.AsRef<SphereCollider>(colPtr);
            DrawGeometry(
                ref handle,
                sphereCollider.Geometry,
                transform,
                color);
        }
        static unsafe void DrawCapsule(
            ref Handle handle,
            void* colPtr,
            Matrix4x4 transform,
            Color color)
        {
            ref CapsuleCollider capsuleCollider =
                ref UnsafeUtility.AsRef<CapsuleCollider>(colPtr);
            DrawGeometry(
                ref handle,
                capsuleCollider.Geometry,
                transform,
                color);
        }
        static unsafe void DrawCylinder(
            ref Handle handle,
            void* colPtr,
            Matrix4x4 transform,
            Color color)
        {
            ref CylinderCollider cylinderCollider =
                ref UnsafeUtility.AsRef<CylinderCollider>(colPtr);
            DrawGeometry(
                ref handle,
                cylinderCollider.Geometry,
                transform,
                color);
        }
        /// <summary>
        /// Convex and mesh colliders are drawn only as their bounding box, not as their triangles.
        /// </summary>
        static unsafe void DrawConvex(
            ref Handle handle,
            void* colPtr,
            Matrix4x4 transform,
            Color color)
        {
            ref ConvexCollider convexCollider =
                ref UnsafeUtility.AsRef<ConvexCollider>(colPtr);
            DrawMeshBounds(
                ref handle,
                ref convexCollider,
                transform,
                color);
        }
        static unsafe void DrawMesh(
            ref Handle handle,
            void* colPtr,
            Matrix4x4 transform,
            Color color)
        {
            ref MeshCollider meshCollider =
                ref UnsafeUtility.AsRef<MeshCollider>(colPtr);
            DrawMeshBounds(
                ref handle,
                ref meshCollider,
                transform,
                color);
        }
        /// <summary>
        /// Draws one collider by reference with every shape enabled, using the same per-type
        /// helpers as DispatchDraw. Compound children are still filtered through DispatchDraw with
        /// all five flags set to true, and terrain draws nothing.
        /// </summary>
        public static unsafe void DrawCollider(
            ref Handle handle,
            ref Collider collider,
            Matrix4x4 transform,
            Color color)
        {
            switch (collider.Type)
            {
                case ColliderType.Compound:
                    DrawCompound(
                        ref handle,
                        UnsafeUtility.AddressOf(ref collider),
                        transform,
                        true,
                        true,
                        true,
                        true,
                        true,
                        color);
                    break;
                case ColliderType.Box:
                    DrawBox(
                        ref handle,
                        UnsafeUtility.AddressOf(ref collider),
                        transform,
                        color);
                    break;
                case ColliderType.Capsule:
                    DrawCapsule(
                        ref handle,
                        UnsafeUtility.AddressOf(ref collider),
                        transform,
                        color);
                    break;
                case ColliderType.Sphere:
                    DrawSphere(
                        ref handle,
                        UnsafeUtility.AddressOf(ref collider),
                        transform,
                        color);
                    break;
                case ColliderType.Convex:
                    DrawConvex(
                        ref handle,
                        UnsafeUtility.AddressOf(ref collider),
                        transform,
                        color);
                    break;
                case ColliderType.Mesh:
                    DrawMesh(
                        ref handle,
                        UnsafeUtility.AddressOf(ref collider),
                        transform,
                        color);
                    break;
                case ColliderType.Cylinder:
                    DrawCylinder(
                        ref handle,
                        UnsafeUtility.AddressOf(ref collider),
                        transform,
                        color);
                    break;
                case ColliderType.Terrain:
                    break;
            }
        }
        /// <summary>
        /// The overloads without a handle draw with a fresh default handle. Its identity matrix and
        /// black colour are overwritten straight away, and its white line tint leaves the colour
        /// unchanged.
        /// </summary>
        public static void DrawGeometry(
            BoxGeometry box,
            Matrix4x4 transform,
            Color color)
        {
            Handle handle = Handle.Create();
            DrawGeometry(
                ref handle,
                box,
                transform,
                color);
        }
        public static void DrawGeometry(
            ref Handle handle,
            BoxGeometry box,
            Matrix4x4 transform,
            Color color)
        {
            // Moves the handle into the box's own frame, with its centre offset and orientation,
            // so the cube can be drawn at the origin; Size is the full edge length, which
            // DrawWireCube halves.
            handle.matrix =
                transform *
                Matrix4x4.TRS(
                    box.Center,
                    box.Orientation,
                    Vector3.one);
            handle.color = color;
            handle.DrawWireCube(
                Vector3.zero,
                box.Size);
        }
        public static void DrawGeometry(
            SphereGeometry sphere,
            Matrix4x4 transform,
            Color color)
        {
            Handle handle = Handle.Create();
            DrawGeometry(
                ref handle,
                sphere,
                transform,
                color);
        }
        public static void DrawGeometry(
            ref Handle handle,
            SphereGeometry sphere,
            Matrix4x4 transform,
            Color color)
        {
            // Only translation is applied, since a sphere looks the same at any rotation; three
            // perpendicular great circles outline it.
            handle.matrix =
                transform *
                Matrix4x4.Translate(sphere.Center);
            handle.color = color;
            handle.DrawWireDisc(
                Vector3.zero,
                Vector3.up,
                sphere.Radius);
            handle.DrawWireDisc(
                Vector3.zero,
                Vector3.left,
                sphere.Radius);
            handle.DrawWireDisc(
                Vector3.zero,
                Vector3.forward,
                sphere.Radius);
        }
        public static void DrawGeometry(
            CapsuleGeometry capsule,
            Matrix4x4 transform,
            Color color)
        {
            Handle handle = Handle.Create();
            DrawGeometry(
                ref handle,
                capsule,
                transform,
                color);
        }
        public static void DrawGeometry(
            ref Handle handle,
            CapsuleGeometry capsule,
            Matrix4x4 transform,
            Color color)
        {
            // Works in collider space with handle.matrix set to the transform, so the capsule's
            // own vertices place and orient it. A segment of zero length returns before anything
            // is drawn.
            float3 pointA = capsule.Vertex0;
            float3 pointB = capsule.Vertex1;
            float3 mAB = pointB - pointA;
            float radius = capsule.Radius;
            if (math.length(mAB) == 0)
            {
                return;
            }
            float3 normAB = math.normalize(mAB);
            // normA1 and normA2 are two unit vectors perpendicular to the axis and to each other,
            // later scaled to the radius. They give the directions of the side lines and the
            // planes of the cap arcs.
            float3 crossA = math.cross(normAB, math.normalize(new float3(1)));
            float3 normA1 = math.normalize(crossA);
            float3 normA2 = math.normalize(
                math.cross(normAB, normA1));
            normA1 *= radius;
            normA2 *= radius;
            handle.matrix = transform;
            handle.color = color;
            handle.DrawWireDisc(
                pointA,
                mAB,
                capsule.Radius);
            handle.DrawWireDisc(
                pointB,
                mAB,
                capsule.Radius);
            // Each arc turns about a radius direction, starting from the other one. Positive 180
            // degrees sweeps through the +AB side, so the two arcs at B bulge past B. The negative
            // sweeps at A bulge past A, and together the four arcs outline both hemispherical
            // caps.
            handle.DrawWireArc(
                pointB,
                normA1,
                normA2,
                180f,
                radius);
            handle.DrawWireArc(
                pointB,
                -normA2,
                normA1,
                180f,
                radius);
            handle.DrawWireArc(
                pointA,
                normA1,
                normA2,
                -180f,
                radius);
            handle.DrawWireArc(
                pointA,
                -normA2,
                normA1,
                -180f,
                radius);
            // Four lines join the two end circles at opposite quarter points on the side of the
            // capsule.
            handle.DrawLine(
                pointA + normA1,
                pointB + normA1);
            handle.DrawLine(
                pointA - normA1,
                pointB - normA1);
            handle.DrawLine(
                pointA + normA2,
                pointB + normA2);
            handle.DrawLine(
                pointA - normA2,
                pointB - normA2);
        }
        public static void DrawGeometry(
            CylinderGeometry cylinder,
            Matrix4x4 transform,
            Color color)
        {
            Handle handle = Handle.Create();
            DrawGeometry(
                ref handle,
                cylinder,
                transform,
                color);
        }
        public static void DrawGeometry(
            ref Handle handle,
            CylinderGeometry cylinder,
            Matrix4x4 transform,
            Color color)
        {
            // Unity Physics keeps a cylinder's height along its local z, so rotating half the
            // height by the orientation gives the vector from the centre to one end cap. With
            // height 2 and the orientation from the Cylinder constructor, dirUp is (0, -1, 0),
            // capsuleP0 is the centre + (0, 1, 0) and capsuleP1 is the centre - (0, 1, 0).
            quaternion orientation = cylinder.Orientation;
            float3 dirUp = math.mul(
                orientation,
                new float3(0, 0, cylinder.Height * 0.5f));
            float3 capsuleP0 =
                cylinder.Center - dirUp;
            float3 capsuleP1 =
                cylinder.Center + dirUp;
            float radius = cylinder.Radius;
            // A cylinder with zero height returns here without drawing anything.
            if (math.length(dirUp) == 0)
            {
                return;
            }
            handle.matrix = transform;
            handle.color = color;
            handle.DrawWireDisc(
                capsuleP0,
                dirUp,
                radius);
            handle.DrawWireDisc(
                capsuleP1,
                dirUp,
                radius);
            // The step is in radians because Mathf.Sin and Mathf.Cos take radians; 32 sides give
            // steps of 11.25 degrees and 32 side lines.
            float angleStep =
                Mathf.Deg2Rad *
                (360f / cylinder.SideCount);
            for (int i = 0; i < cylinder.SideCount; i++)
            {
                float angle = i * angleStep;
                // The offset lies in the rotated local xy plane, which is perpendicular to the
                // height axis, so each line runs along the side of the cylinder from one cap to
                // the other.
                float3 mP = math.mul(
                    orientation,
                    new float3(
                        Mathf.Sin(angle) *
                            radius,
                        Mathf.Cos(angle) *
                            radius,
                        0));
                handle.DrawLine(
                    capsuleP0 + mP,
                    capsuleP1 + mP);
            }
        }
        static void DrawMeshBounds(
            ref Handle handle,
            ref ConvexCollider mesh,
            Matrix4x4 transform,
            Color color)
        {
            // The box is computed in the collider's own space, so it is axis-aligned there but
            // turns with the body through the transform. Aabb.Extents is the full size, Max minus
            // Min, which DrawWireCube then halves.
            Aabb aabb = mesh.CalculateAabb();
            handle.matrix =
                transform *
                Matrix4x4.TRS(
                    aabb.Center,
                    quaternion.identity,
                    Vector3.one);
            handle.color = color;
            handle.DrawWireCube(
                Vector3.zero,
                aabb.Extents);
        }
        static void DrawMeshBounds(
            ref Handle handle,
            ref MeshCollider mesh,
            Matrix4x4 transform,
            Color color)
        {
            Aabb aabb = mesh.CalculateAabb();
            handle.matrix =
                transform *
                Matrix4x4.TRS(
                    aabb.Center,
                    quaternion.identity,
                    Vector3.one);
            handle.color = color;
            handle.DrawWireCube(
                Vector3.zero,
                aabb.Extents);
        }
        /// <summary>
        /// Drawing state that maps local points to world space through matrix and tints each line
        /// with color times lineTransparency. As a ref struct it stays on the stack, so callers
        /// pass it by ref so that matrix changes reach them.
        /// </summary>
        public ref struct Handle
        {
            public Matrix4x4 matrix;
            public Color color;
            public Color lineTransparency;
            Handle(
                Matrix4x4 mat,
                Color col,
                Color lineTransparencyCol)
            {
                matrix = mat;
                color = col;
                lineTransparency = lineTransparencyCol;
            }
            public static Handle Create() =>
                new Handle(
                    Matrix4x4.identity,
                    Color.black,
                    Color.white);
            public static Handle Create(
                Matrix4x4 mat,
                Color col,
                Color lineTransparencyCol) =>
                new Handle(
                    mat,
                    col,
                    lineTransparencyCol);
            public void DrawWireCube(
                Vector3 center,
                Vector3 size)
            {
                // The ten points form one polyline around the -z face, with point 4 repeating
                // point 0. It then steps to the +z face and goes around it, with point 9 repeating
                // point 5. That gives nine segments; the three extra lines add the remaining
                // vertical edges, for twelve edges in total. Every element is written, so
                // uninitialized memory is fine.
                var s = size * 0.5f;
                var p =
                    new NativeArray<Vector3>(
                        10,
                        Allocator.Temp,
                        NativeArrayOptions.UninitializedMemory)
                    {
                        [0] =
                            center + new Vector3(
                                -s.x,
                                -s.y,
                                -s.z),
                        [1] =
                            center + new Vector3(
                                -s.x,
                                s.y,
                                -s.z),
                        [2] =
                            center + new Vector3(
                                s.x,
                                s.y,
                                -s.z),
                        [3] =
                            center + new Vector3(
                                s.x,
                                -s.y,
                                -s.z),
                        [4] =
                            center + new Vector3(
                                -s.x,
                                -s.y,
                                -s.z),
                        [5] =
                            center + new Vector3(
                                -s.x,
                                -s.y,
                                s.z),
                        [6] =
                            center + new Vector3(
                                -s.x,
                                s.y,
                                s.z),
                        [7] =
                            center + new Vector3(
                                s.x,
                                s.y,
                                s.z),
                        [8] =
                            center + new Vector3(
                                s.x,
                                -s.y,
                                s.z),
                        [9] =
                            center + new Vector3(
                                -s.x,
                                -s.y,
                                s.z),
                    };
                DrawPolyLine(p);
                DrawLine(p[1], p[6]);
                DrawLine(p[2], p[7]);
                DrawLine(p[3], p[8]);
            }
            public void DrawWireDisc(
                Vector3 center,
                Vector3 normal,
                float radius)
            {
                DrawWireDisc(
                    center,
                    normal,
                    radius,
                    0);
            }
            /// <summary>
            /// The arc needs a start direction perpendicular to the normal, found by crossing the
            /// normal with up. When the normal is nearly vertical that cross product is almost
            /// zero, so right is used instead: a normal of (0, 1, 0) gives (0, 0, -1).
            /// </summary>
            public void DrawWireDisc(
                Vector3 center,
                Vector3 normal,
                float radius,
                float thickness)
            {
                Vector3 from = Vector3.Cross(normal, Vector3.up);
                if (from.sqrMagnitude < 0.001f)
                {
                    from = Vector3.Cross(normal, Vector3.right);
                }
                DrawWireArc(
                    center,
                    normal,
                    from,
                    360f,
                    radius);
                DrawWireArc(
                    center,
                    normal,
                    from,
                    360f,
                    radius);
            }
            /// <summary>
            /// Samples the arc at 60 points, which gives 59 segments; a 360 degree sweep ends where
            /// it began and so closes the circle.
            /// </summary>
            public void DrawWireArc(
                Vector3 center,
                Vector3 normal,
                Vector3 from,
                float angle,
                float radius)
            {
                NativeArray<Vector3> points =
                    new NativeArray<Vector3>(
                        60,
                        Allocator.Temp,
                        NativeArrayOptions.UninitializedMemory);
                SetDiscSectionPoints(
                    points,
                    center,
                    normal,
                    from,
                    angle,
                    radius);
                DrawPolyLine(points);
            }
            void SetDiscSectionPoints(
                NativeArray<Vector3> dest,
                Vector3 center,
                Vector3 normal,
                Vector3 from,
                float angle,
                float radius)
            {
                // The step divides by one less than the point count so the first point sits at 0
                // degrees and the last at exactly the requested angle. For 360 degrees and 60
                // points, each step is about 6.1 degrees. Angles are in degrees, which
                // Quaternion.AngleAxis expects, and from must be non-zero to normalise.
                Vector3 vector = from.normalized * radius;
                int pointCount = dest.Length;
                float angleStep =
                    angle /
                    (pointCount - 1);
                float pointAngle = 0f;
                for (int i = 0; i < pointCount; i++, pointAngle += angleStep)
                {
                    dest[i] =
                        center +
                        Quaternion.AngleAxis(
                            pointAngle,
                            normal) *
                        vector;
                }
            }
            /// <summary>
            /// Joins consecutive points without closing the loop, so n points give n - 1 lines;
            /// fewer than two points draw nothing.
            /// </summary>
            public void DrawPolyLine(
                NativeArray<Vector3> points)
            {
                if (points.Length < 2)
                {
                    return;
                }
                for (int i = 0; i < points.Length - 1; i++)
                {
                    DrawLine(points[i], points[i + 1]);
                }
            }
            public void DrawLine(
                Vector3 p1,
                Vector3 p2)
            {
                // w is 1 so the matrix's translation applies. Debug.DrawLine is given no duration,
                // so each line lasts one frame and the drawing has to be repeated every frame to
                // stay visible.
                Debug.DrawLine(
                    matrix * new Vector4(p1.x, p1.y, p1.z, 1),
                    matrix * new Vector4(p2.x, p2.y, p2.z, 1),
                    color * lineTransparency);
            }
        }
    }
    /// <summary>
    /// Packs values into a 64-bit ExtId: the top byte holds the fixed marker ENTITY_ID_BITS, the
    /// next byte holds the Kind, and the low 48 bits hold the payload. Unpack reads this same
    /// layout back.
    /// </summary>
    public static class EntityPacking
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [BurstCompile]
        public static unsafe ExtId EntityFromStructRef<T>(
            ref T data)
            where T : struct =>
            EntityFromPointer(
                UnsafeUtility.AddressOf(ref data));
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [BurstCompile]
        public static unsafe ExtId EntityFromPointer(
            void* assetPtr)
        {
            // Keeps only the low 48 bits of the address, then sets the marker byte and the kind
            // byte to 0xFF, which is Kind.Pointer. The ulong is then reinterpreted bit for bit as
            // an ExtId.
            ulong tmp = (ulong)assetPtr;
            tmp &= ENTITY_POINTER_MASK;
            tmp |= ENTITY_ID_BITS;
            tmp |= ENTITY_KIND_MASK;
            return *(ExtId*)(&tmp);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [BurstCompile]
        public static unsafe ExtId EntityFromIds(ushort id0, uint id1)
        {
            // id1 fills bits 0 to 31 and id0 fills bits 32 to 47, so the mask removes nothing. For
            // example, id0 = 2 and id1 = 5 packs to 0xD101_0002_0000_0005.
            ulong tmp = id1;
            tmp |= ((ulong)id0) << 32;
            tmp &= ENTITY_POINTER_MASK;
            tmp |= ENTITY_ID_BITS;
            tmp |= (ulong)Kind.Ids;
            return *(ExtId*)(&tmp);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [BurstCompile]
        static unsafe Kind GetKind(ExtId entity)
        {
            ulong tmp = *(ulong*)(&entity);
            // Any value whose top byte is not the marker, including default, reads as None.
            // Otherwise the kind byte is returned as it is, so a value other than the three enum
            // members reaches the default case in Unpack.
            if ((tmp & ENTITY_ID_MASK) != ENTITY_ID_BITS)
            {
                return Kind.None;
            }
            return (Kind)(tmp & ENTITY_KIND_MASK);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [BurstCompile]
        public static unsafe Kind Unpack(
            ExtId entity,
            out void* dataPtr,
            out ushort id0,
            out uint id1)
        {
            // Every out parameter is set on each path that returns; the ones that don't apply to
            // the decoded kind are zero or null.
            Kind kind = GetKind(entity);
            ulong entityVal = *(ulong*)(&entity);
            switch (kind)
            {
                case Kind.None:
                {
                    {
                        dataPtr = null;
                        id0 = 0;
                        id1 = 0;
                        break;
                    }
                }
                case Kind.Ids:
                {
                    dataPtr = null;
                    // Reverses EntityFromIds: bits 32 to 47 give id0 and the low 32 bits give id1.
                    id0 = (ushort)((entityVal >> 32) & 0xFFFF);
                    id1 = (uint)(entityVal & 0xFFFFFFFF);
                    break;
                }
                case Kind.Pointer:
                {
                    // The marker and kind bytes are dropped and the 48 bits left are the pointer, as
                    // EntityFromPointer kept them: a user-space address, whose top bits are zero also
                    // where bit 47 is set (64-bit ARM). For example, 0xD1FF_8000_0000_1000 becomes
                    // 0x0000_8000_0000_1000.
                    dataPtr = (void*)(entityVal & ENTITY_POINTER_MASK);
                    id0 = 0;
                    id1 = 0;
                    break;
                }
                // A marked value whose kind byte is not 0x00, 0x01 or 0xFF throws here.
                default:
                    throw new ArgumentOutOfRangeException();
            }
            return kind;
        }
        const ulong ENTITY_ID_BITS = 0xD100000000000000;
        const ulong ENTITY_ID_MASK = 0xFF00000000000000;
        const ulong ENTITY_KIND_MASK = 0x00FF000000000000;
        const ulong ENTITY_POINTER_MASK = 0x0000FFFFFFFFFFFF;
        /// <summary>
        /// The values are already shifted into the kind byte, so they can be combined with OR and
        /// compared directly against a masked ExtId; Pointer equals the whole kind mask.
        /// </summary>
        public enum Kind :
            ulong
        {
            None = (ulong)0x0000000000000000,
            Ids = (ulong)0x0001000000000000,
            Pointer = (ulong)0x00FF000000000000,
        }
    }
    /// <summary>
    /// Holds only unmanaged fields, two of them untyped pointers, so the struct can be stored in
    /// native containers and used from unsafe code.
    /// </summary>
    struct DynamicBodyState
    {
        public float3 MovePositionTarget;
        public bool MovePositionSet;
        public float3 CachedLinearVelocity;
        public float3 CachedAngularVelocity;
        public float CachedLinearDamping;
        public float CachedAngularDamping;
        public float CachedGravityFactor;
        public float MaxAngularVelocity;
        public unsafe void* UpdateFunc;
        public unsafe void* DataPtr;
        public int Version;
    }
    /// <summary>
    /// Gives uniform access to the raw collider blob of each shape wrapper above.
    /// </summary>
    public interface IBounceCollider
    {
        unsafe void*
            GetUnsafePtr();
    }
    enum RegisteredBodyKind :
        byte
    {
        Static = 0,
        Dynamic = 1,
    }
    /// <summary>
    /// Unknown is zero, so a default TargetKind reads as Unknown.
    /// </summary>
    public enum TargetKind :
        ushort
    {
        Unknown = 0,
        BoardObject = 1,
        GlobalObject = 2,
    }
}
