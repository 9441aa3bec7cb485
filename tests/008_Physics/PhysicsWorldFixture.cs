using System;
using System.Collections.Generic;
using Bounce.Physics;
using Bounce.Singletons;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.LowLevel;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests.Physics
{
    /// <summary>
    /// The physics tests share the engine's player loop and the physics statics, so they run on
    /// their own, one at a time.
    /// </summary>
    [CollectionDefinition("008_Physics", DisableParallelization = true)]
    public class PhysicsCollection
    {
    }

    /// <summary>
    /// Sets the physics singletons up as the Systems scene holds them: a SingletonHub with
    /// BouncePhysics and StandalonePhysicsDriver as children. Layers 1 and 2 collide with each other.
    /// </summary>
    public abstract class PhysicsWorldFixture : IDisposable
    {
        public const float FRAME = 0.02f;
        private readonly GameObject _systems;
        private readonly List<GameObject> _spawned = new List<GameObject>();

        protected PhysicsWorldFixture()
        {
            Time.fixedDeltaTime = FRAME;
            // Time another test's physics left unsimulated would otherwise add steps to this one.
            typeof(BouncePhysics).GetProperty("_physicsAccumulatedTime", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, 0f);
            _systems = new GameObject("Systems");
            var physics = new GameObject("BouncePhysics");
            physics.transform.SetParent(_systems.transform);
            physics.AddComponent<BouncePhysics>();
            var driver = new GameObject("StandalonePhysicsDriver");
            driver.transform.SetParent(_systems.transform);
            driver.AddComponent<StandalonePhysicsDriver>();
            _systems.AddComponent<SingletonHub>();
            Frames(1);

            var layers = BouncePhysicsLayers.LayerSettings;
            layers.LayerNames[1] = "Tile";
            layers.LayerNames[2] = "Creature";
            layers.LayerInteractions[1] = 1 << 2;
            layers.LayerInteractions[2] = 1 << 1;
        }

        public void Dispose()
        {
            Object.DestroyImmediate(_systems);
            foreach (var go in _spawned)
            {
                if (go != null) Object.DestroyImmediate(go);
            }
            PlayerLoop.RunFrame(FRAME);
        }

        protected static void Frames(int count)
        {
            for (int i = 0; i < count; i++) PlayerLoop.RunFrame(FRAME);
        }

        protected static BouncePhysicsLayer Layer(int index) => new BouncePhysicsLayer { layerIndex = index };

        /// <summary>A body spawned at runtime from the given collider components, as the game spawns them.</summary>
        protected BouncePhysicsBody Spawn(GameObject go, int layer, bool isStatic, Component poi = null, Rigidbody rigidbody = null)
        {
            _spawned.Add(go);
            var colliders = go.GetComponents<BounceCollider>();
            var body = BouncePhysicsBody.Spawn(go.transform, poi, Layer(layer), colliders);
            body.IsStatic = isStatic;
            return body;
        }

        protected BouncePhysicsBody Box(Vector3 position, Vector3 size, int layer, bool isStatic = true)
        {
            var go = new GameObject("Box");
            go.transform.position = position;
            go.AddComponent<BounceBoxCollider>().Size = size;
            return Spawn(go, layer, isStatic);
        }

        protected BouncePhysicsBody FallingSphere(Vector3 position, float radius, int layer, Component poi = null)
        {
            var go = new GameObject("Sphere");
            go.transform.position = position;
            go.AddComponent<BounceSphereCollider>().Radius = radius;
            go.AddComponent<Rigidbody>();
            return Spawn(go, layer, false, poi);
        }
    }
}
