/*
 * Checks how the dice manager tracks dice on a board session. DiceHub builds the manager on an
 * inactive hub, activates it, and makes sure the TestD6 prefab from resources carries a Die and a
 * BouncePhysicsBody. The tests create a local roll of two TestD6 dice, spawn dice into it, and
 * walk the manager's dice with the Collect visitor to see which ones are still tracked.
 */
using System.Collections.Generic;
using Bounce.Singletons;
using UnityEngine;
using UnityEngine.LowLevel;
using Xunit;

namespace Tests010
{
    [Collection("010_GameSequencer")]
    public class DiceTests
    {
        private class Collect : IDieVisitor
        {
            /// <summary>
            /// Holds dice in the order the manager visits them.
            /// </summary>
            public readonly List<Die> Dice = new List<Die>();
            public void Visit(Die die) => Dice.Add(die);
        }

        /// <summary>The dice manager on a hub of its own, and the die's prefab as the resources hold it: a die with its physics body.</summary>
        private static GameObject DiceHub()
        {
            var hub = new GameObject("Dice");
            hub.SetActive(false);
            hub.AddComponent<SingletonHub>();
            var manager = new GameObject(nameof(DiceManager)).AddComponent<DiceManager>();
            manager.transform.SetParent(hub.transform, false);
            PlayerLoop.FillSerializedReferences(manager);
            hub.SetActive(true);
            var prefab = Resources.Load<GameObject>("TestD6");
            // Components added here stay on the loaded prefab, so the check keeps later calls from
            // adding them twice; the body is added before the Die.
            if (prefab.GetComponent<Die>() == null)
            {
                prefab.AddComponent<BouncePhysicsBody>();
                PlayerLoop.FillSerializedReferences(prefab.AddComponent<Die>());
            }
            return hub;
        }

        /// <summary>
        /// Describes two TestD6 dice in a single unnamed group, combined with Add.
        /// </summary>
        private static DiceRollDescriptor TwoD6() => new DiceRollDescriptor(new[] { new DiceGroupDescriptor("", new[] { new DiceDescriptor("TestD6", 2, 0, DiceManager.DiceOperator.Add) }) });

        [Fact]
        public void ADieTakenOffTheBoardLeavesItsRoll()
        {
            using var s = new BoardSession();
            var hub = DiceHub();
            try
            {
                // A roll of two dice spawned as the dice tray spawns them.
                var rollId = DiceManager.CreateLocalRoll(TwoD6(), false);
                var first = Die.Spawn("TestD6", new Vector3(1, 1, 1), Quaternion.identity, rollId, 0, false);
                var second = Die.Spawn("TestD6", new Vector3(2, 1, 1), Quaternion.identity, rollId, 0, false);

                // The removal takes effect over a frame; after it only the second die is visited,
                // so the roll outlives the removed die.
                first.Destroy();
                PlayerLoop.RunFrame();

                var visitor = new Collect();
                DiceManager.VisitAllDice(visitor);
                Assert.Equal(new[] { second }, visitor.Dice);
            }
            finally
            {
                Object.DestroyImmediate(hub);
            }
        }

        [Fact]
        public void ADieSpawnedForARollThatWasClearedStaysWhereItIsSpawnedAndIsTracked()
        {
            using var s = new BoardSession();
            var hub = DiceHub();
            try
            {
                // A while into play, a roll is cleared from the tray and a die of it is spawned after.
                while (Time.time < 0.5f)
                    PlayerLoop.RunFrame();
                var rollId = DiceManager.CreateLocalRoll(TwoD6(), false);
                // Half a second of play time passes first; the roll is then cleared before any of
                // its dice exist, and the frame after lets the clear take effect.
                DiceManager.Instance.ClearAllDice(rollId);
                PlayerLoop.RunFrame();
                var die = Die.Spawn("TestD6", new Vector3(2, 1, 1), Quaternion.identity, rollId, 0, false);
                PlayerLoop.RunFrame();

                // Only x and z are checked, each to two decimal places.
                Assert.Equal(2f, die.transform.position.x, 2);
                Assert.Equal(1f, die.transform.position.z, 2);
                var visitor = new Collect();
                DiceManager.VisitAllDice(visitor);
                Assert.Equal(new[] { die }, visitor.Dice);
            }
            finally
            {
                Object.DestroyImmediate(hub);
            }
        }
    }
}
