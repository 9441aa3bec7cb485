/*
 * Exercises the static BouncePhysics world against layered bodies. It covers raycasts, linecasts,
 * shape casts and overlap queries, collider rebuilds and body removal, gravity and collision
 * events. It also covers fixed-update callbacks, simulation ownership, material conversion, ExtId
 * packing and layer filters. Bodies come from helpers inherited from PhysicsWorldFixture, and
 * Frames advances the simulation one 0.02 s step per frame, as the gravity and drift tests show.
 * Queries run only after at least one frame has passed since the bodies were made. CollisionLog,
 * Floater and Pusher are components handed to Spawn to receive events or register fixed-update
 * work.
 */
using System;
using System.Collections.Generic;
using Bounce;
using Unity.Collections;
using Unity.Mathematics;
using Unity.Physics;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests.Physics
{
    /// <summary>
    /// Records collision callbacks in arrival order, plus the other body of the latest one. Tests
    /// compare Events against expected sequences.
    /// </summary>
    public class CollisionLog : MonoBehaviour, IBounceCollisionEventReceiver
    {
        public readonly List<string> Events = new List<string>();
        public BouncePhysicsBody LastOther;

        public void OnBounceCollisionStart(BouncePhysicsBody thisBody, BouncePhysicsBody otherBody)
        {
            Events.Add("start");
            LastOther = otherBody;
        }

        public void OnBounceCollisionEnd(BouncePhysicsBody thisBody, BouncePhysicsBody otherBody)
        {
            Events.Add("end");
            LastOther = otherBody;
        }
    }

    /// <summary>
    /// Tests in one xUnit collection never run in parallel. This matters because every test here
    /// and in the ownership tests shares the single static BouncePhysics world.
    /// </summary>
    [Collection("008_Physics")]
    public class BouncePhysicsTests : PhysicsWorldFixture
    {
        [Fact]
        public void RayHitsTheNearerBoxAndSkipsAFilteredLayer()
        {
            var near = Box(new Vector3(3, 0, 0), Vector3.one, layer: 2);
            var far = Box(new Vector3(6, 0, 0), Vector3.one, layer: 1);
            Frames(1);

            // Layers 1 and 2 are both queried, so the nearer layer-2 box wins. Its face is at 3 −
            // 0.5 = 2.5, with a normal pointing back along the ray.
            Assert.True(BouncePhysics.Raycast(float3.zero, new float3(1, 0, 0), out var hit, 10f, BouncePhysicsLayers.GetQueryFilterByLayerIndices(1, 2)));
            Assert.Same(near, hit.GetPhysicsBody());
            Assert.Equal(2.5f, hit.distance, 3);
            Assert.Equal(new float3(-1, 0, 0), hit.normal);

            // The name "Tile" selects layer 1 only, as LayerFilters shows. The ray passes the near
            // box and stops at the far one, at 6 − 0.5 = 5.5.
            Assert.True(BouncePhysics.Raycast(float3.zero, new float3(1, 0, 0), out hit, 10f, BouncePhysicsLayers.GetQueryFilterByLayerNames("Tile")));
            Assert.Same(far, hit.GetPhysicsBody());
            Assert.Equal(5.5f, hit.distance, 3);

            // A ray capped at 2 ends before the face at 2.5.
            Assert.False(BouncePhysics.Raycast(float3.zero, new float3(1, 0, 0), out _, 2f, BouncePhysicsLayers.GetQueryFilterByLayerIndices(1, 2)));

            // A serialized query filter reaches the same bodies.
            var serialized = new SerializableCollisionQueryFilter { CollidesWith = 1u << 1 } | new SerializableCollisionQueryFilter { CollidesWith = 1u << 2 };
            // OR-ing two serialized filters combines their CollidesWith bits, giving the same
            // layers 1 and 2 as the first query.
            Assert.True(BouncePhysics.Raycast(float3.zero, new float3(1, 0, 0), out hit, 10f, serialized));
            Assert.Same(near, hit.GetPhysicsBody());
        }

        [Fact]
        public void ChangedColliderIsRebuiltInPlace()
        {
            var go = new GameObject("Ball");
            go.transform.position = new Vector3(3, 0, 0);
            var sphere = go.AddComponent<BounceSphereCollider>();
            Spawn(go, 1, true);
            Frames(1);
            var filter = BouncePhysicsLayers.GetQueryFilterByLayerIndices(1);
            Assert.True(BouncePhysics.Raycast(float3.zero, new float3(1, 0, 0), out var hit, 10f, filter));
            // A hit at 2.5 means the sphere first reaches 0.5 from its centre at x = 3.
            Assert.Equal(2.5f, hit.distance, 3);

            // Changing the radius alone is enough: after the next frame the surface sits at 3 − 1
            // = 2.
            sphere.Radius = 1f;
            Frames(1);

            Assert.True(BouncePhysics.Raycast(float3.zero, new float3(1, 0, 0), out hit, 10f, filter));
            Assert.Equal(2f, hit.distance, 3);
        }

        [Fact]
        public void SphereOverlapFindsTheTwoBodiesInside()
        {
            var a = Box(new Vector3(1, 0, 0), Vector3.one, layer: 1);
            var b = Box(new Vector3(-1, 0, 0), Vector3.one, layer: 2);
            Box(new Vector3(10, 0, 0), Vector3.one, layer: 1);
            Frames(1);

            var hits = new NativeList<BouncePhysics.HitInfo>(4, Allocator.Temp);
            var bodies = new NativeList<RigidBody>(4, Allocator.Temp);
            // A sphere of radius 1 at the origin reaches the near faces (±0.5) of the boxes at ±1
            // but not the box at 10, so there are two hits.
            int count = BouncePhysics.OverlapSphereNonAlloc(float3.zero, 1f, hits, bodies, BouncePhysicsLayers.GetQueryFilterByLayerIndices(1, 2));

            Assert.Equal(2, count);
            var found = new HashSet<BouncePhysicsBody> { hits[0].GetPhysicsBody(), hits[1].GetPhysicsBody() };
            Assert.Contains(a, found);
            Assert.Contains(b, found);
            // Hits and bodies are filled in step, so the first hit's entity matches the first
            // rigid body's ExtId.
            Assert.Equal(hits[0].Entity, bodies[0].ExtId);
            hits.Dispose();
            bodies.Dispose();
        }

        [Fact]
        public void DynamicBodyFallsUnderGravityStepByStep()
        {
            var body = FallingSphere(new Vector3(0, 10, 0), 0.5f, layer: 2);
            Frames(10);

            // Ten steps of 0.02 s: v = -g * 0.2, y = 10 - g * dt^2 * (1 + 2 + ... + 10).
            Assert.Equal(-9.81f * 0.2f, body.LinearVelocity.y, 3);
            // With dt² = 0.0004 and 1 + … + 10 = 55, y = 10 − 0.21582 ≈ 9.784, and the velocity is
            // −1.962.
            Assert.Equal(10f - 9.81f * 0.0004f * 55f, body.transform.position.y, 3);
            // Gravity acts only along y, so x stays at 0.
            Assert.Equal(0f, body.transform.position.x, 5);
        }

        [Fact]
        public void CollisionStartAndEndReachTheReceiver()
        {
            var ground = Box(Vector3.zero, Vector3.one, layer: 1);
            var go = new GameObject("Die");
            go.transform.position = new Vector3(0, 1.2f, 0);
            go.AddComponent<BounceSphereCollider>().Radius = 0.5f;
            go.AddComponent<Rigidbody>();
            var log = go.AddComponent<CollisionLog>();
            // The log is handed to Spawn so this body's collision callbacks reach it.
            var body = Spawn(go, 2, false, log);

            // Frames advance one at a time, at most 60, until the first event arrives, so the test
            // does not depend on the exact frame of contact.
            for (int i = 0; i < 60 && log.Events.Count == 0; i++) Frames(1);
            Assert.Equal(new[] { "start" }, log.Events);
            Assert.Same(ground, log.LastOther);

            // The ground stops the fall: the sphere rests on it (the ground's top at 0.5) while the contact lasts, and
            // the contact ends when the sphere is lifted off.
            Frames(30);
            Assert.Equal(new[] { "start" }, log.Events);
            // A sphere of radius 0.5 resting on a top at 0.5 has its centre at 1.0; the range
            // leaves a small tolerance around that.
            Assert.InRange(body.transform.position.y, 0.95f, 1.01f);
            body.transform.position = new Vector3(0, 3, 0);
            // Setting the transform directly lifts the sphere clear. Frames then run until the end
            // event arrives, again at most 60.
            for (int i = 0; i < 60 && log.Events.Count == 1; i++) Frames(1);
            Assert.Equal(new[] { "start", "end" }, log.Events);
        }

        [Fact]
        public void LayersThatDoNotInteractRaiseNoEvents()
        {
            // Layers 3 and 2 do not interact, so forty frames with the sphere starting just above
            // this box raise nothing.
            Box(Vector3.zero, Vector3.one, layer: 3);
            var go = new GameObject("Die");
            go.transform.position = new Vector3(0, 1.2f, 0);
            go.AddComponent<BounceSphereCollider>().Radius = 0.5f;
            go.AddComponent<Rigidbody>();
            var log = go.AddComponent<CollisionLog>();
            Spawn(go, 2, false, log);

            Frames(40);
            Assert.Empty(log.Events);
        }

        [Fact]
        public void BodyDestroyedIsNoLongerHit()
        {
            var box = Box(new Vector3(0, 0, 3), Vector3.one, layer: 1);
            Frames(1);
            Assert.True(BouncePhysics.Raycast(float3.zero, new float3(0, 0, 1), out _, 10f, BouncePhysicsLayers.GetQueryFilterByLayerIndices(1)));
            Assert.Equal(1, BouncePhysics.StaticBodyCount);

            Object.Destroy(box.gameObject);
            // Object.Destroy takes effect only at the end of the frame, so two frames pass before
            // the world is checked for the removed body.
            Frames(2);

            Assert.Equal(0, BouncePhysics.StaticBodyCount);
            Assert.False(BouncePhysics.Raycast(float3.zero, new float3(0, 0, 1), out _, 10f, BouncePhysicsLayers.GetQueryFilterByLayerIndices(1)));
        }

        [Fact]
        public void RemovingABodyRenumbersTheLastOneWhichStaysHittable()
        {
            var first = Box(new Vector3(0, 0, 3), Vector3.one, layer: 1);
            var last = Box(new Vector3(3, 0, 0), Vector3.one, layer: 1);
            Frames(1);
            // The id is read before the first box is removed. The last body then takes the freed
            // slot, so its id changes.
            var oldId = last.Id;

            Object.Destroy(first.gameObject);
            Frames(2);

            Assert.NotEqual(oldId, last.Id);
            Assert.True(BouncePhysics.Raycast(float3.zero, new float3(1, 0, 0), out var hit, 10f, BouncePhysicsLayers.GetQueryFilterByLayerIndices(1)));
            Assert.Same(last, hit.GetPhysicsBody());
        }

        [Fact]
        public void ShapeCastsHitTheBoxInTheirPath()
        {
            var box = Box(new Vector3(5, 0, 0), Vector3.one, layer: 1);
            Frames(1);
            var filter = BouncePhysicsLayers.GetQueryFilterByLayerIndices(1);
            var x = new float3(1, 0, 0);

            // The box spans x 4.5 to 5.5, so a sphere of radius 0.5 touches it after 4.
            Assert.True(BouncePhysics.SphereCast(float3.zero, 0.5f, x, out var hit, 10f, filter));
            Assert.Equal(4f, hit.distance, 2);
            Assert.Same(box, hit.GetPhysicsBody());

            // The box cast's size is a half-extent: 0.25 leaves 4.5 − 0.25 = 4.25.
            Assert.True(BouncePhysics.BoxCast(float3.zero, new float3(0.25f), x, out hit, quaternion.identity, 10f, filter));
            Assert.Equal(4.25f, hit.distance, 2);

            // A distance of 4 means the cylinder reaches 0.5 along x, as the sphere did.
            Assert.True(BouncePhysics.CylinderCast(float3.zero, 2f, 0.5f, x, out hit, 10f, filter));
            Assert.Equal(4f, hit.distance, 2);

            var results = new NativeList<BouncePhysics.HitInfo>(4, Allocator.Temp);
            // A capsule from y −1 to 1 with radius 0.25 meets the face at 4.25, like the small
            // box.
            Assert.Equal(1, BouncePhysics.CapsuleCastNonAlloc(new float3(0, -1, 0), new float3(0, 1, 0), 0.25f, x, results, 10f, filter));
            Assert.Equal(4.25f, results[0].distance, 2);
            results.Dispose();

            // A cylinder whose middle is off the origin is cast from that middle.
            var hits = new NativeArray<BouncePhysics.HitInfo>(4, Allocator.Temp);
            Assert.Equal(1, BouncePhysics.CylinderCastNonAlloc(new float3(1, -1, 0), new float3(1, 1, 0), 0.5f, x, hits, 10f, filter));
            // Cast from x = 1 with radius 0.5, it meets the face at 4.5 after 4.5 − 1 − 0.5 = 3.
            Assert.Equal(3f, hits[0].distance, 2);
            hits.Dispose();

            // Casting away from the box along −x finds nothing, and a box with zero x extent is
            // reported as no hit.
            Assert.False(BouncePhysics.SphereCast(float3.zero, 0.5f, -x, out _, 10f, filter));
            Assert.False(BouncePhysics.BoxCast(float3.zero, new float3(0, 1, 1), x, out _, quaternion.identity, 10f, filter));
        }

        [Fact]
        public void OverlapChecksAndLinecast()
        {
            // A 2-unit box at the origin has its faces at ±1.
            Box(new Vector3(0, 0, 0), new Vector3(2, 2, 2), layer: 1);
            Frames(1);
            var filter = BouncePhysicsLayers.GetQueryFilterByLayerIndices(1);

            // A sphere of radius 0.3 at x = 1.2 reaches in to 0.9 and overlaps. At 1.4 it stops at
            // 1.1, outside.
            Assert.True(BouncePhysics.CheckSphere(new float3(1.2f, 0, 0), 0.3f, filter));
            Assert.False(BouncePhysics.CheckSphere(new float3(1.4f, 0, 0), 0.3f, filter));
            // Half-extent 0.5 at y = 1.2 reaches down to 0.7, inside the box; at y = 3 it stays
            // above 2.5.
            Assert.True(BouncePhysics.CheckBox(new float3(0, 1.2f, 0), new float3(0.5f), quaternion.identity, filter));
            Assert.False(BouncePhysics.CheckBox(new float3(0, 3f, 0), new float3(0.5f), quaternion.identity, filter));

            // From y = 5 downward, the line meets the top face at y = 1, a distance of 4.
            Assert.True(BouncePhysics.Linecast(new float3(0, 5, 0), new float3(0, -5, 0), out var hit, filter));
            Assert.Equal(4f, hit.distance, 3);
            Assert.Equal(new float3(0, 1, 0), hit.point);
            // This segment ends at y = 2, above the face, so nothing is hit.
            Assert.False(BouncePhysics.Linecast(new float3(0, 5, 0), new float3(0, 2, 0), filter));

            var overlaps = new NativeArray<BouncePhysics.BoxOverlapInfo>(4, Allocator.Temp);
            // The box at x = 1.5 with extent 1 overlaps the big box.
            Assert.Equal(1, BouncePhysics.OverlapBoxNonAlloc(new float3(1.5f, 0, 0), new float3(1f), overlaps, filter));
            Assert.True(overlaps[0].IsCreated);
            Assert.NotNull(overlaps[0].GetPhysicsBody());
            overlaps.Dispose();
        }

        [Fact]
        public void MeshColliderIsHitOnItsTriangles()
        {
            // A single triangle lying flat, spanning x −1 to 1 and z −1 to 1.
            var mesh = new Mesh
            {
                vertices = new[] { new Vector3(-1, 0, -1), new Vector3(1, 0, -1), new Vector3(0, 0, 1) },
                triangles = new[] { 0, 2, 1 }
            };
            var go = new GameObject("Ground");
            go.transform.position = new Vector3(0, -1, 0);
            BounceMeshCollider.SpawnComponent(go, false, mesh);
            var body = Spawn(go, 1, true);
            Frames(1);
            var filter = BouncePhysicsLayers.GetQueryFilterByLayerIndices(1);

            // The ground sits at y = −1, so a ray from y = 5 travels 6. At x = 2 the ray is
            // outside the triangle and misses.
            Assert.True(BouncePhysics.Raycast(new float3(0, 5, 0), new float3(0, -1, 0), out var hit, 10f, filter));
            Assert.Same(body, hit.GetPhysicsBody());
            Assert.Equal(6f, hit.distance, 3);
            Assert.False(BouncePhysics.Raycast(new float3(2, 5, 0), new float3(0, -1, 0), out _, 10f, filter));
        }

        [Fact]
        public void BodyWithTwoCollidersIsHitOnBoth()
        {
            var go = new GameObject("Table");
            go.AddComponent<BounceBoxCollider>().Center = new float3(0, 0, 0);
            var child = new GameObject("Leg");
            child.transform.SetParent(go.transform);
            child.transform.localPosition = new Vector3(3, 0, 0);
            child.AddComponent<BounceSphereCollider>().Radius = 0.5f;
            // Both colliders are given to one body; the sphere sits on a child 3 units along x.
            var body = BouncePhysicsBody.Spawn(go.transform, null, Layer(1), go.GetComponent<BounceBoxCollider>(), child.GetComponent<BounceSphereCollider>());
            body.IsStatic = true;
            Frames(1);

            var results = new NativeList<BouncePhysics.HitInfo>(4, Allocator.Temp);
            // A ray from x = −5 with length 10 crosses both colliders. The NonAlloc form returns
            // every hit, and each maps back to the same body.
            Assert.Equal(2, BouncePhysics.RaycastNonAlloc(new float3(-5, 0, 0), new float3(1, 0, 0), results, 10f, BouncePhysicsLayers.GetQueryFilterByLayerIndices(1)));
            Assert.Same(body, results[0].GetPhysicsBody());
            Assert.Same(body, results[1].GetPhysicsBody());
            results.Dispose();
            Object.DestroyImmediate(go);
        }

        [Fact]
        public void MovePositionCarriesAKinematicBodyToItsTarget()
        {
            var go = new GameObject("Mover");
            go.AddComponent<BounceBoxCollider>();
            var body = Spawn(go, 1, false);
            Frames(1);

            // The body has no Rigidbody component, and one frame is enough for MovePosition to
            // land it exactly at (1, 2, 3).
            body.MovePosition(new float3(1, 2, 3));
            Frames(1);

            Assert.Equal(1f, body.transform.position.x, 3);
            Assert.Equal(2f, body.transform.position.y, 3);
            Assert.Equal(3f, body.transform.position.z, 3);
            // The velocity used for the move is not kept.
            Assert.Equal(float3.zero, body.LinearVelocity);
        }

        [Fact]
        public void PenetrationOfTwoOverlappingBodies()
        {
            var a = Box(Vector3.zero, Vector3.one, layer: 1);
            var b = Box(new Vector3(0.8f, 0, 0), Vector3.one, layer: 1);
            var c = Box(new Vector3(3f, 0, 0), Vector3.one, layer: 1);
            Frames(1);

            // Unit boxes 0.8 apart overlap by 1 − 0.8 = 0.2, and a is pushed out along −x, away
            // from b. Box c at 3 does not touch a.
            Assert.True(BouncePhysics.ComputePenetration(a, b, out var direction, out var distance));
            Assert.Equal(0.2f, distance, 3);
            Assert.Equal(-1f, direction.x, 3);
            Assert.False(BouncePhysics.ComputePenetration(a, c, out _, out _));

            // A turned a quarter about y: the push-out is still along world x.
            a.transform.rotation = Quaternion.Euler(0, 90, 0);
            Assert.True(BouncePhysics.ComputePenetration(a, b, out direction, out distance));
            Assert.Equal(0.2f, distance, 3);
            Assert.Equal(-1f, direction.x, 3);
        }

        [Fact]
        public void ReplacedLayerTakesEffect()
        {
            var box = Box(new Vector3(3, 0, 0), Vector3.one, layer: 1);
            Frames(1);
            // The box moves from layer 1 to layer 2; after the next frame, only layer-2 queries
            // find it.
            box.ReplacePhysicsLayer(Layer(2));
            Frames(1);

            Assert.False(BouncePhysics.Raycast(float3.zero, new float3(1, 0, 0), out _, 10f, BouncePhysicsLayers.GetQueryFilterByLayerIndices(1)));
            Assert.True(BouncePhysics.Raycast(float3.zero, new float3(1, 0, 0), out _, 10f, BouncePhysicsLayers.GetQueryFilterByLayerIndices(2)));
        }
    }

    /// <summary>
    /// Handed to Spawn as the fixed-update target. Register stores Float, which then runs every
    /// simulation step for this body.
    /// </summary>
    public class Floater : MonoBehaviour, IBounceFixedUpdate
    {
        public void OnRegisterFixedUpdate(ref BouncePhysics.FixedUpdateCreator fixedUpdateCreator)
            => fixedUpdateCreator.Register(Float);

        /// <summary>Turns gravity off and drifts along x.</summary>
        static void Float(ref BouncePhysics.FixedUpdateState state)
        {
            state.GravityFactor = 0;
            state.LinearVelocity = new float3(1, 0, 0);
        }
    }

    /// <summary>
    /// Registers a fixed-update function together with a float3 data slot. The handle it gets back
    /// lets main-thread code write that slot.
    /// </summary>
    public class Pusher : MonoBehaviour, IBounceFixedUpdate<Pusher, float3>
    {
        public BouncePhysics.MainThreadDataHandle<float3> Handle;

        public void OnRegisterFixedUpdate(ref BouncePhysics.FixedUpdateCreator fixedUpdateCreator)
            => fixedUpdateCreator.Register(default(BouncePhysics.FixedUpdateDataAccessor<Pusher, float3>), Push, out Handle);

        /// <summary>
        /// Push does nothing; the tests only exercise the data handle.
        /// </summary>
        static void Push(ref BouncePhysics.FixedUpdateState state) { }
    }

    [Collection("008_Physics")]
    public class BouncePhysicsOwnershipTests : PhysicsWorldFixture
    {
        [Fact]
        public void DataHandlesOfARemovedBodyNoLongerWrite()
        {
            Pusher MakePusher()
            {
                var go = new GameObject("Pusher");
                go.AddComponent<BounceSphereCollider>();
                go.AddComponent<Rigidbody>();
                var pusher = go.AddComponent<Pusher>();
                Spawn(go, 1, false, pusher);
                return pusher;
            }
            var first = MakePusher();
            var last = MakePusher();
            Frames(1);
            // While the body lives, its handle writes.
            Assert.True(first.Handle.TrySetData(new float3(1, 0, 0)));

            Object.Destroy(first.gameObject);
            Frames(1);

            // The last body took the freed slot; neither old handle reaches its data.
            Assert.False(first.Handle.TrySetData(new float3(1, 0, 0)));
            Assert.False(last.Handle.TrySetData(new float3(1, 0, 0)));
        }

        [Fact]
        public void FixedUpdateFunctionOfTheTargetRunsEachStep()
        {
            var go = new GameObject("Floater");
            go.transform.position = new Vector3(0, 5, 0);
            go.AddComponent<BounceSphereCollider>();
            go.AddComponent<Rigidbody>();
            var floater = go.AddComponent<Floater>();
            var body = Spawn(go, 1, false, floater);
            Frames(10);

            // Ten steps at velocity 1 and 0.02 s move x to 0.2, and with gravity off y stays at 5.
            Assert.Equal(5f, body.transform.position.y, 3);
            Assert.Equal(0.2f, body.transform.position.x, 3);
        }

        [Fact]
        public void OnlyTheOwnerCanSimulate()
        {
            var stranger = new object();
            // An object that never registered is refused and gets no handle. Simulate with that
            // empty handle returns a default result.
            Assert.False(BouncePhysics.TryPrepForSimulate(stranger, 0, 0, out _, out _, out _, out _, out _, out var handle));
            Assert.False(handle.IsCreated);
            Assert.Equal(default, BouncePhysics.Simulate(false, default, ref handle));

            // The current owner registering again is refused.
            var owner = Bounce.Physics.StandalonePhysicsDriver.Instance;
            Assert.Throws<BDebug.HardAssertFailure>(() => BouncePhysics.RegisterAsOwner(owner));
        }

        [Fact]
        public void NewOwnerTakesAnEmptyWorld()
        {
            Box(Vector3.zero, Vector3.one, layer: 1);
            Frames(1);
            Assert.Equal(1, BouncePhysics.PhysicsWorld.NumBodies);

            var owner = new object();
            // Registering a new owner leaves the physics world with no bodies. The box is still
            // listed by TryPrepForSimulate below.
            BouncePhysics.RegisterAsOwner(owner);
            Assert.Equal(0, BouncePhysics.PhysicsWorld.NumBodies);
            // The owner reserves 2 static slots, and the returned array holds those plus the one
            // registered box.
            Assert.True(BouncePhysics.TryPrepForSimulate(owner, 2, 0, out var statics, out _, out _, out _, out _, out var handle));
            // The owner's own bodies come first; the registered box follows them.
            Assert.Equal(3, statics.Length);
            BouncePhysics.Simulate(false, default, ref handle).Complete();
            Assert.True(statics[2].Collider.IsCreated);
            // Ownership is released again at the end of the test.
            BouncePhysics.UnregisterOwner(owner);
        }

        [Fact]
        public void MaterialConversion()
        {
            var legacy = new PhysicMaterial { dynamicFriction = 0.3f, bounciness = 0.7f, frictionCombine = PhysicMaterialCombine.Maximum, bounceCombine = PhysicMaterialCombine.Multiply };
            // The third argument true asks for collision events; false gives plain Collide, as the
            // null case below shows.
            var m = BouncePhysics.ConvertMaterial(legacy, null, true);
            Assert.Equal(0.3f, m.Friction);
            Assert.Equal(0.7f, m.Restitution);
            Assert.Equal(Unity.Physics.Material.CombinePolicy.Maximum, m.FrictionCombinePolicy);
            // A Multiply bounce combine becomes GeometricMean, and Average friction becomes
            // ArithmeticMean below.
            Assert.Equal(Unity.Physics.Material.CombinePolicy.GeometricMean, m.RestitutionCombinePolicy);
            Assert.Equal(CollisionResponsePolicy.CollideRaiseCollisionEvents, m.CollisionResponse);
            legacy.frictionCombine = PhysicMaterialCombine.Average;
            Assert.Equal(Unity.Physics.Material.CombinePolicy.ArithmeticMean, BouncePhysics.ConvertMaterial(legacy, null, true).FrictionCombinePolicy);

            // A null material falls back to BouncePhysics.DefaultMaterial.
            var d = BouncePhysics.ConvertMaterial(null, null, false);
            Assert.Equal(BouncePhysics.DefaultMaterial.dynamicFriction, d.Friction);
            Assert.Equal(CollisionResponsePolicy.Collide, d.CollisionResponse);

            legacy.frictionCombine = (PhysicMaterialCombine)42;
            // An enum value outside the known combine modes throws.
            Assert.Throws<ArgumentOutOfRangeException>(() => BouncePhysics.ConvertMaterial(legacy, null, false));
        }

        [Fact]
        public unsafe void EntityPackingRoundTrips()
        {
            // Two ids pack into one ExtId, and Unpack reports the Ids kind with both values
            // intact.
            var id = BouncePhysics.EntityPacking.EntityFromIds(0x0301, 7);
            Assert.Equal(BouncePhysics.EntityPacking.Kind.Ids, BouncePhysics.EntityPacking.Unpack(id, out var ptr, out var id0, out var id1));
            Assert.Equal(0x0301, id0);
            Assert.Equal(7u, id1);

            // Pointers keep 48 bits: user-space addresses, bit 47 set too (as on 64-bit ARM).
            var p = BouncePhysics.EntityPacking.EntityFromPointer((void*)0x0000_1234_5678_9ABC);
            Assert.Equal(BouncePhysics.EntityPacking.Kind.Pointer, BouncePhysics.EntityPacking.Unpack(p, out ptr, out _, out _));
            Assert.Equal(0x0000_1234_5678_9ABCUL, (ulong)ptr);
            p = BouncePhysics.EntityPacking.EntityFromPointer((void*)0x0000_FFF3_3456_2CB0);
            BouncePhysics.EntityPacking.Unpack(p, out ptr, out _, out _);
            Assert.Equal(0x0000_FFF3_3456_2CB0UL, (ulong)ptr);

            // The default ExtId unpacks as None, and a value Unpack does not recognise throws.
            Assert.Equal(BouncePhysics.EntityPacking.Kind.None, BouncePhysics.EntityPacking.Unpack(default, out _, out _, out _));
            Assert.Throws<ArgumentOutOfRangeException>(() => BouncePhysics.EntityPacking.Unpack(new ExtId { Value = 0xD142000000000000 }, out _, out _, out _));
        }

        [Fact]
        public void LayerFilters()
        {
            var tile = BouncePhysicsLayers.GetCollisionFilterByLayerName("Tile");
            // Tile is layer 1: it belongs to bit 1 and collides with layer 2 and with queries.
            Assert.Equal(1u << 1, tile.BelongsTo);
            Assert.Equal(BouncePhysicsLayers.QUERY_LAYER_ID | (1u << 2), tile.CollidesWith);
            // An unknown layer name gives a filter that collides with nothing.
            Assert.Equal(0u, BouncePhysicsLayers.GetQueryFilterByLayerNames("NoSuchLayer").CollidesWith);
            // Index 30 is refused with a hard assert.
            Assert.Throws<BDebug.HardAssertFailure>(() => BouncePhysicsLayers.GetCollisionFilterByLayerIndex(30));
        }
    }
}
