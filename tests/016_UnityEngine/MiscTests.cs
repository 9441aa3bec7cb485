/*
 * Tests small Unity helpers, using PlayerLoop.RunFrame to advance one frame where a step needs it.
 * The helpers cover singleton components that decide which instance wins, a coroutine dispatcher,
 * string joining, file touching and a scene lookup. The component types at the top give each fact
 * its own singleton type. Where the hooks matter, those types carry counters for the setup and
 * teardown hooks, so the facts can check how often each one ran and on which object.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.LowLevel;
using Xunit;

namespace Tests016
{
    public class Beacon : SingletonBehaviour<Beacon> { }

    public class Host : MonoBehaviour { }

    public class Relay : PhotonSimpleSingletonBehaviour<Relay>
    {
        /// <summary>
        /// Counts each overridable hook so the facts can check each one ran once and on the right
        /// object.
        /// </summary>
        public int SetupInternals, InstanceSetups, InstanceDestroys;
        protected override void OnSetupInternals() { SetupInternals++; }
        protected override void OnInstanceSetup() { InstanceSetups++; }
        protected override void OnInstanceDestroy() { InstanceDestroys++; }
    }

    public class Lobby : PhotonSingletonBehaviour<Lobby>
    {
        public int InstanceSetups;
        protected override void OnInstanceSetup() { InstanceSetups++; }
    }

    [Collection("016_UnityEngine")]
    public class MiscTests
    {
        [Fact]
        public void SceneDuplicatesAreDestroyedAndTheFirstIsKept()
        {
            var holder = new GameObject("beacons");
            holder.SetActive(false);
            var firstObject = new GameObject("first");
            var secondObject = new GameObject("second");
            firstObject.transform.SetParent(holder.transform);
            secondObject.transform.SetParent(holder.transform);
            // Under an inactive parent neither wakes yet, so neither claims the instance.
            Beacon first = firstObject.AddComponent<Beacon>();
            Beacon second = secondObject.AddComponent<Beacon>();
            Assert.False(Beacon.HasInstance);

            holder.SetActive(true);
            // One frame lets the newly activated pair finish waking, and the second is expected to
            // be destroyed as a duplicate.
            PlayerLoop.RunFrame(0f);

            // Unity's overloaded == treats a destroyed object as null, so this checks destruction
            // rather than a null reference.
            Assert.True(second == null);
            // The destroyed duplicate leaves the kept instance in place.
            Assert.True(Beacon.HasInstance);
            Assert.Same(first, Beacon.Instance);
        }

        [Fact]
        public void PhotonSimpleSingletonIsSetUpOnceAndCleared()
        {
            Assert.False(Relay.TryGetInstance(out _));
            Assert.Throws<Exception>(() => Relay.Instance);

            Relay a = new GameObject("relay a").AddComponent<Relay>();
            Relay b = new GameObject("relay b").AddComponent<Relay>();
            // Init before Setup is expected to throw.
            Assert.Throws<Exception>(() => a.Init());

            a.Setup();
            // b is set up after a already holds the instance, so b never runs the internal setup
            // and its counter stays 0.
            b.Setup();
            a.Init();
            // DeInit runs the destroy hook but leaves a registered as the instance.
            a.DeInit();

            Assert.Same(a, Relay.Instance);
            Assert.True(Relay.TryGetInstance(out Relay found));
            Assert.Same(a, found);
            Assert.Equal(1, a.SetupInternals);
            Assert.Equal(0, b.SetupInternals);
            Assert.Equal(1, a.InstanceSetups);
            Assert.Equal(1, a.InstanceDestroys);

            // ClearInstance called on b still empties the shared static slot, after which a's
            // DeInit throws.
            b.ClearInstance();
            Assert.Null(Relay.InstanceOrNull);
            Assert.Throws<Exception>(() => a.DeInit());
        }

        [Fact]
        public void PhotonSingletonNeedsSetupBeforeInit()
        {
            Lobby lobby = new GameObject("lobby").AddComponent<Lobby>();
            // As with the simple variant, Init without a prior Setup throws.
            Assert.Throws<Exception>(() => lobby.Init());

            lobby.Setup();
            lobby.Init();

            Assert.True(Lobby.HasInstance);
            Assert.Equal(1, lobby.InstanceSetups);
            lobby.ClearInstance();
            Assert.False(Lobby.HasInstance);
        }

        /// <summary>
        /// Increments once before its first yield and once after it, so the count shows whether the
        /// coroutine resumed.
        /// </summary>
        private static IEnumerator Count(int[] counter)
        {
            counter[0]++;
            yield return null;
            counter[0]++;
        }

        [Fact]
        public void DispatcherRunsTheCoroutineOnItsBehaviour()
        {
            Host host = new GameObject("host").AddComponent<Host>();
            CoroutineDispatcher dispatcher = host;
            var counter = new int[1];

            // The first step runs during Dispatch itself; the second needs a frame.
            dispatcher.Dispatch(Count(counter));
            Assert.Equal(1, counter[0]);
            PlayerLoop.RunFrame(0f);
            Assert.Equal(2, counter[0]);
        }

        [Fact]
        public void JoinPutsTheDelimiterBetweenItems()
        {
            Assert.Equal("1, 2, 3", BounceMisc.Join(", ", new[] { 1, 2, 3 }));
            Assert.Equal("a-b", BounceMisc.Join("-", new[] { "A", "B" }, s => s.ToLower()));
            // The explicit type arguments pick the overload that maps each item before joining, so
            // 1 and 2 become "2|4".
            Assert.Equal("2|4", BounceMisc.Join<int, int>("|", new[] { 1, 2 }, i => i * 2));
            // An empty sequence joins to an empty string with no delimiter.
            Assert.Equal("", BounceMisc.Join(", ", new int[0]));
        }

        [Fact]
        public void TouchCreatesTheFileAndUpdatesItsTime()
        {
            string path = Path.Combine(Path.GetTempPath(), "touch-" + Guid.NewGuid() + ".txt");
            try
            {
                BounceMisc.TouchFile(path);
                Assert.True(File.Exists(path));

                // Backdating the write time lets the second touch prove that it updates an
                // existing file, not only creates one.
                File.SetLastWriteTimeUtc(path, new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc));
                BounceMisc.TouchFile(path);
                Assert.True(File.GetLastWriteTimeUtc(path) > new DateTime(2020, 1, 1));
            }
            finally
            {
                // Runs even when an assertion fails, so no temp file is left behind.
                File.Delete(path);
            }
        }

        [Fact]
        public void UnknownSceneIsNotLoaded()
        {
            // A name matching no loaded scene gives false instead of throwing.
            Assert.False(BounceMisc.IsSceneLoaded("no such scene"));
        }
    }
}
