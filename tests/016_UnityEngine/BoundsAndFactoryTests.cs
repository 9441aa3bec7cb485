/*
 * Tests for SpawnFactory pooling and for CollectiveWorldBounds. With warm-up on, the factory fills
 * the pool parent with inactive items. HireItem moves an item under the active parent, optionally
 * activates it and calls OnHire. A return deactivates the item, moves it back and calls
 * OnReturnToFactory. Returned items are reused before new ones are created. CollectiveWorldBounds
 * unions renderer bounds across a hierarchy or a list, and leaves out transforms without
 * renderers.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Tests016
{
    /// <summary>
    /// Counts hook calls so tests can check OnHire and OnReturnToFactory ran exactly once each.
    /// Done returns the item through the protected ReturnToFactory.
    /// </summary>
    public class Token : FactoryItemBehaviour
    {
        public int Hires, Returns;
        protected override void OnHire() { Hires++; }
        protected override void OnReturnToFactory() { Returns++; }
        public void Done() { ReturnToFactory(); }
    }

    [Collection("016_UnityEngine")]
    public class SpawnFactoryTests
    {
        private static Token Prefab() => new GameObject("token").AddComponent<Token>();

        [Fact]
        public void HiredItemsComeFromThePoolAndGoBack()
        {
            var active = new GameObject("active").transform;
            var pool = new GameObject("pool").transform;
            // Arguments: prefab, active parent, two items, warm-up on, and the parent that holds
            // pooled items.
            var factory = new SpawnFactory<Token>(Prefab(), active, 2, true, pool);

            // Warm-up has already created both items under the pool parent.
            Assert.Equal(2, pool.childCount);

            Token a = factory.HireItem(true);
            // Hired but left inactive.
            Token b = factory.HireItem(false);

            Assert.Same(active, a.transform.parent);
            Assert.True(a.gameObject.activeSelf);
            Assert.False(b.gameObject.activeSelf);
            Assert.True(a.IsHired);
            Assert.Equal(1, a.Hires);
            Assert.Equal(0, pool.childCount);
            // Only a counts: b is hired but inactive.
            Assert.Equal(1, factory.GetActiveChildCount());

            Assert.True(a.ForceReturnToFactory());
            // A second forced return fails because a is no longer hired.
            Assert.False(a.ForceReturnToFactory());
            b.Done();

            Assert.False(a.IsHired);
            Assert.False(a.gameObject.activeSelf);
            Assert.Same(pool, a.transform.parent);
            Assert.Equal(1, a.Returns);
            Assert.Equal(2, pool.childCount);
            Assert.Equal(0, factory.GetActiveChildCount());

            // Returned items are handed out again before new ones are made.
            var again = new HashSet<Token> { factory.HireItem(), factory.HireItem() };
            Assert.Equal(new HashSet<Token> { a, b }, again);
        }

        [Fact]
        public void WithoutWarmUpItemsAreMadeOnHire()
        {
            var parent = new GameObject("parent").transform;
            // Warm-up is off, so nothing is created until the first hire.
            var factory = new SpawnFactory<Token>(Prefab(), parent, 5, false);

            Assert.Equal(0, parent.childCount);
            Token t = factory.HireItem(true);
            Assert.Equal(1, parent.childCount);

            // With no pool parent, a returned item waits, inactive, under the same parent.
            t.ForceReturnToFactory();
            Assert.Same(parent, t.transform.parent);
            Assert.Equal(0, factory.GetActiveChildCount());
        }

        [Fact]
        public void ItemWithoutFactoryRefusesToReturn()
        {
            Token loose = Prefab();
            Assert.False(loose.ForceReturnToFactory());
            Assert.Equal(0, loose.Returns);
        }
    }

    [Collection("016_UnityEngine")]
    public class CollectiveWorldBoundsTests
    {
        /// <summary>
        /// A game object with a renderer whose world bounds are set directly. A null parent leaves
        /// it at the scene root.
        /// </summary>
        private static Transform WithRenderer(Transform parent, Vector3 center, Vector3 size)
        {
            var go = new GameObject("r");
            if (parent != null) go.transform.SetParent(parent);
            go.AddComponent<Renderer>().bounds = new Bounds(center, size);
            return go.transform;
        }

        [Fact]
        public void UnionOfRenderersInTheHierarchy()
        {
            var root = new GameObject("root").transform;
            WithRenderer(root, new Vector3(10, 0, 0), Vector3.one * 2);
            WithRenderer(root, new Vector3(-10, 0, 0), Vector3.one * 2);

            Bounds b = CollectiveWorldBounds.Calc(root);

            // The boxes span x from -11 to -9 and from 9 to 11, so their union is 22 wide and
            // centered on 0.
            Assert.Equal(new Vector3(0, 0, 0), b.center);
            Assert.Equal(new Vector3(22, 2, 2), b.size);
            Assert.Equal(b, CollectiveWorldBounds.Calc(root.gameObject));
        }

        [Fact]
        public void EmptyHierarchyGivesZeroBoundsAndEmptyLeadersAreSkipped()
        {
            var empty = new GameObject("empty").transform;
            // With no renderers the result is the default Bounds, with zero center and zero size.
            Assert.Equal(new Bounds(), CollectiveWorldBounds.Calc(empty));

            var far = WithRenderer(null, new Vector3(10, 10, 10), Vector3.one);
            var near = WithRenderer(null, new Vector3(12, 10, 10), Vector3.one);
            Bounds b = CollectiveWorldBounds.Calc(new List<Transform> { empty, far, near });

            // The origin is not pulled in by the empty first entry.
            Assert.Equal(new Vector3(11, 10, 10), b.center);
            // far spans x 9.5 to 10.5 and near spans 11.5 to 12.5, so the union runs from 9.5 to
            // 12.5: size 3, center 11.
            Assert.Equal(new Vector3(3, 1, 1), b.size);
            // A list holding only empty transforms also gives the default Bounds.
            Assert.Equal(new Bounds(), CollectiveWorldBounds.Calc(new List<Transform> { empty }));
        }
    }
}
