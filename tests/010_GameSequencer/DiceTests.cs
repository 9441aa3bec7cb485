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
            public readonly List<Die> Dice = new List<Die>();
            public void Visit(Die die) => Dice.Add(die);
        }

        [Fact]
        public void ADieTakenOffTheBoardLeavesItsRoll()
        {
            using var s = new BoardSession();
            var hub = new GameObject("Dice");
            hub.SetActive(false);
            hub.AddComponent<SingletonHub>();
            var manager = new GameObject(nameof(DiceManager)).AddComponent<DiceManager>();
            manager.transform.SetParent(hub.transform, false);
            PlayerLoop.FillSerializedReferences(manager);
            hub.SetActive(true);
            // The die's prefab as the resources hold it: a die with its physics body.
            var prefab = Resources.Load<GameObject>("TestD6");
            if (prefab.GetComponent<Die>() == null)
            {
                prefab.AddComponent<BouncePhysicsBody>();
                PlayerLoop.FillSerializedReferences(prefab.AddComponent<Die>());
            }
            try
            {
                // A roll of two dice spawned as the dice tray spawns them.
                var rollId = DiceManager.CreateLocalRoll(new DiceRollDescriptor(new[] { new DiceGroupDescriptor("", new[] { new DiceDescriptor("TestD6", 2, 0, DiceManager.DiceOperator.Add) }) }), false);
                var first = Die.Spawn("TestD6", new Vector3(1, 1, 1), Quaternion.identity, rollId, 0, false);
                var second = Die.Spawn("TestD6", new Vector3(2, 1, 1), Quaternion.identity, rollId, 0, false);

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
    }
}
