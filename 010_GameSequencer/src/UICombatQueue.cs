/*
 * Keeps one pooled UI item per creature in a combat queue. Items are hired from a spawn factory
 * that Awake builds, and they are returned to it on removal. A list records which creatures are
 * queued and a dictionary maps each creature to its item; AddCreature and RemoveCreature keep the
 * two in step, and AddCreature ignores a creature that is already queued.
 */
using System.Collections.Generic;
using UnityEngine;

public class UICombatQueue : MonoBehaviour
{
    [SerializeField] private UICombatQueueItem _itemPrefab = default;

    private readonly List<Creature> _creaturesInQueue = new();
    private readonly Dictionary<Creature,UICombatQueueItem> _queueItemLookup = new();
    private SpawnFactory<UICombatQueueItem> _factory;

    void Awake()
    {
        _factory = new SpawnFactory<UICombatQueueItem>(_itemPrefab, transform);
    }

    public void MoveToEndOfQueue(Creature chartacer)
    {
        // The dictionary indexer throws KeyNotFoundException if the creature was never added.
        _queueItemLookup[chartacer].MoveLast();
    }

    public void AddCreature(Creature creature)
    {
        if (!_creaturesInQueue.Contains(creature))
        {
            _creaturesInQueue.Add(creature);
            _queueItemLookup.Add(creature, _factory.HireItem());
            _queueItemLookup[creature].Setup(creature);
        }
    }

    public void RemoveCreature(Creature creature)
    {
        if (_creaturesInQueue.Contains(creature))
        {
            _queueItemLookup[creature].ForceReturnToFactory();
            _queueItemLookup.Remove(creature);
            _creaturesInQueue.Remove(creature);
        }
    }

    public void ClearQueue()
    {
        var initPosition = 0;
        // Always removes index 0; RemoveCreature shrinks the list, so the loop ends once the list
        // is empty.
        while (_creaturesInQueue.Count > initPosition)
        {
            RemoveCreature(_creaturesInQueue[initPosition]);
        }
    }
}
