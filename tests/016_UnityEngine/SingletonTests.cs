/*
 * Tests three ways a component singleton comes into being: copied from a resource named by an
 * attribute, built on a new GameObject when there is no attribute, or claimed by a scene object as
 * it wakes. ScriptableObject singletons are covered too; they load from a resource path, or give
 * null without one.
 */
using System;
using UnityEngine;
using Xunit;

namespace Tests016
{
    [SingletonResource("Tests016/Bell")]
    public class Bell : SingletonBehaviour<Bell>
    {
        public int Setups;
        protected override void OnInstanceSetup() { Setups++; }
    }

    public class Gong : SingletonBehaviour<Gong> { }

    public class Chime : SingletonBehaviour<Chime>
    {
        public int Destroyed;
        protected override void OnInstanceDestroy() { Destroyed++; }
    }

    [ScriptableObjectResource("Tests016/Palette")]
    public class Palette : ScriptableObjectSingleton<Palette> { }

    public class NoResourcePalette : ScriptableObjectSingleton<NoResourcePalette> { }

    [Collection("016_UnityEngine")]
    public class SingletonTests
    {
        [Fact]
        public void SingletonIsMadeFromItsResourceAndReused()
        {
            // The instance does not exist until Instance is first read.
            Assert.False(Bell.HasInstance);

            Bell first = Bell.Instance;
            Bell second = Bell.Instance;

            Assert.NotNull(first);
            Assert.Same(first, second);
            Assert.True(Bell.HasInstance);
            // The setup hook must have run by the time Instance returns.
            Assert.True(first.Setups > 0);
            // The instance is a copy of the blank prefab loaded from "Tests016/Bell".
            Assert.Equal("Bell(Clone)", first.gameObject.name);
        }

        [Fact]
        public void SingletonWithoutResourceGetsANewGameObject()
        {
            Gong.Init();
            Gong gong = Gong.Instance;

            // Without a resource attribute, the new GameObject is named with an underscore before
            // the type name.
            Assert.Equal("_Gong", gong.gameObject.name);
            // A second Init must not replace the existing instance.
            Gong.Init();
            Assert.Same(gong, Gong.Instance);
        }

        [Fact]
        public void SceneObjectClaimsTheInstanceOnAwakeAndDestroyClearsIt()
        {
            var go = new GameObject("chime");
            Chime chime = go.AddComponent<Chime>();

            Assert.True(Chime.HasInstance);
            Assert.Same(chime, Chime.Instance);

            // Destroying the object must clear the static slot and also run the destroy hook
            // exactly once.
            UnityEngine.Object.DestroyImmediate(go);

            Assert.False(Chime.HasInstance);
            Assert.Equal(1, chime.Destroyed);
        }

        [Fact]
        public void ScriptableObjectSingletonLoadsFromItsResourceOnce()
        {
            Palette first = Palette.Instance;

            Assert.NotNull(first);
            Assert.True(Palette.HasInstance);
            Assert.Same(first, Palette.Instance);
        }

        [Fact]
        public void ScriptableObjectSingletonWithoutAttributeGivesNull()
        {
            // With no resource attribute, Instance returns null instead of throwing.
            Assert.Null(NoResourcePalette.Instance);
            Assert.False(NoResourcePalette.HasInstance);
        }
    }
}
