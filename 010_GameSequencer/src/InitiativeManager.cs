/*
 * Keeps a shared turn order of creature ids and the creature whose turn it is, synced over the
 * network for the current board. The singleton registers with the sync manager when the board is
 * set up. Full state goes through OnBoardSyncSerialize and OnBoardSyncDeserialize, while lineup
 * and current-turn changes travel as ops and are applied in the OnOp handlers, which rewrite the
 * static state and raise the static events. A separate edit list holds a local working lineup that
 * is changed only by the edit methods and is never written or sent here. When the board session
 * becomes active, the current state is replayed to listeners.
 */
using Bounce.Unmanaged;
using Bounce.Singletons;
using DataModel;
using static BrSerializeHelpers;
using System.Collections.Generic;
using System;

public class InitiativeManager : SimpleSingletonBehaviour<InitiativeManager>, IExternalSyncDataProvider, IExternalOpReceiver<SetLineupOp>, IExternalOpReceiver<SetCurrentTurnCreatureOp>
{
    public static event Action<List<CreatureGuid>> OnTurnQueueEditUpdate;
    public static event Action<List<CreatureGuid>> OnTurnQueueUpdate;
    public static event Action<CreatureGuid> OnTurnSwitch;  // Current creature changed
    /// <summary>
    /// These getters return the live static lists, so a caller that modifies them changes the
    /// shared state directly and raises no event.
    /// </summary>
    public static List<CreatureGuid> TurnQueueList { get { return _turnQueueList; } }
    public static List<CreatureGuid> TurnQueueEditList { get { return _turnQueueEditList; } }
    public static CreatureGuid CurrentTurnCreatureId { get { return _currentTurnCreatureId; } }

    /// <summary>
    /// The static state outlives any instance and is reset only when the current board becomes
    /// null.
    /// </summary>
    static List<CreatureGuid> _turnQueueList = new List<CreatureGuid>();
    static List<CreatureGuid> _turnQueueEditList = new List<CreatureGuid>();
    static CreatureGuid _currentTurnCreatureId;
    /// <summary>
    /// Null until OnBoardSetup runs, and the Send calls use ?., so anything sent before
    /// registration is dropped without notice.
    /// </summary>
    static ExternalOpHub<SetLineupOp, SetCurrentTurnCreatureOp> _sender;

    protected override void OnSetupInternals()
    {
        // Removing before adding keeps repeated setup from attaching a second handler.
        BoardSyncManager.OnSetupExternalSyncProviders -= OnBoardSetup;
        BoardSyncManager.OnSetupExternalSyncProviders += OnBoardSetup;
        
        BoardSessionManager.OnCurrentBoardChanged -= OnCurrentBoardChanged;
        BoardSessionManager.OnCurrentBoardChanged += OnCurrentBoardChanged;

        BoardSessionManager.OnStateChange += OnBoardSessionManagerStateChange;
    }

    protected override void OnInstanceDestroy()
    {
        // Static events would otherwise keep every subscriber referenced after the instance is
        // gone.
        OnTurnQueueEditUpdate = null;
        OnTurnQueueUpdate = null;
        OnTurnSwitch = null;
    }
    
    private void OnCurrentBoardChanged()
    {
        // Only the no-board case resets; switching to another non-null board leaves the lists and
        // current id as they were.
        if (BoardSessionManager.Board == null)
        {
            _turnQueueList.Clear();
            _turnQueueEditList.Clear();
            _currentTurnCreatureId = default;
        }
    }

    void OnBoardSetup(ExternalSyncManager mgr)
    {
        // The lineup op is read back with SetLineupOp.DeserializeAndAdvance, while the
        // current-turn op is created without a reader delegate.
        _sender = mgr.RegisterAsSyncDataProvider<InitiativeManager, SetLineupOp, SetCurrentTurnCreatureOp>(this,
            ExternalOp.Create<InitiativeManager, SetLineupOp>(this, SetLineupOp.DeserializeAndAdvance),
            ExternalOp.Create<InitiativeManager, SetCurrentTurnCreatureOp>(this));
    }

    public void OnBoardSyncSerialize(BrSerialize.Writer writer)
    {
        // The list is written before the id, and OnBoardSyncDeserialize must read them in the same
        // order; the edit list is not written.
        writer.WriteCollection(_turnQueueList);
        writer.Write(_currentTurnCreatureId);
    }

    public void OnBoardSyncDeserialize(Board board, BrSerialize.Reader reader)
    {
        // Both values are assigned through out parameters, so a list reference taken earlier from
        // TurnQueueList may no longer be the one in use.
        reader.ReadCollection(out _turnQueueList);
        reader.Read(out _currentTurnCreatureId);
    }

    public void OnBoardSessionManagerStateChange(BoardSessionManager.State state)
    {
        // Deserialization raises no events, so this is where listeners first see the loaded state.
        if (state.Is<BoardSessionManager.Active>())
        {
            OnTurnSwitch?.Invoke(_currentTurnCreatureId);
            OnTurnQueueUpdate?.Invoke(_turnQueueList);
            OnTurnQueueEditUpdate?.Invoke(_turnQueueList);
        }
    }

    public static void ReleaseCreature(CreatureGuid creature)
    {
        // When not connected it returns before touching either list, including the edit list.
        if (!PhotonNetwork.connected) return;

        List<CreatureGuid> queue = _turnQueueList;
        int index = queue.IndexOf(creature);

        if (index >= 0)
        {
            queue.RemoveAt(index);

            if (queue.Count == 0)
                _currentTurnCreatureId = default;
            else if (_currentTurnCreatureId == creature)
            {
                // After removal, the old index points at the creature that followed, wrapping to
                // the start. For example, with [A,B,C] and C current at index 2, removing C gives
                // [A,B] and 2 % 2 = 0, so A takes the turn.
                index %= queue.Count;
                CreatureGuid turn = queue[index];
                _currentTurnCreatureId = turn;
                OnTurnSwitch?.Invoke(turn);
                // Every client changes its turn locally, but only the principal GM sends the op.
                if (BoardSessionManager.OurClientIsPrincipleGm)
                    Instance.SetCurrentCreature(turn);
            }
        }
        
        // The edit list loses the creature even when it was not in the turn queue.
        _turnQueueEditList.Remove(creature);
        OnTurnQueueUpdate?.Invoke(queue);
        OnTurnQueueEditUpdate?.Invoke(queue);
    }

    public void SetCurrentCreature(CreatureGuid creatureId) => _sender?.Send(new SetCurrentTurnCreatureOp(creatureId));

    public void SyncQueueList(CreatureGuid[] arr) => _sender?.Send(new SetLineupOp(arr));

    public void OnOp(SetLineupOp op, MessageInfo _)
    {
        // The old position is read before the list is overwritten and is used when the current
        // creature is missing from the new lineup.
        int turnCurrentInd = _turnQueueList.IndexOf(_currentTurnCreatureId);

        CreatureGuid[] sentLineup = op.CreatureIds;

        _turnQueueList.Clear();
        for(int i = 0; i < sentLineup.Length; i++)
        {
            _turnQueueList.Add(sentLineup[i]);
        }

        if (_turnQueueList.Count == 0)
        {
            _currentTurnCreatureId = default;
            turnCurrentInd = -1;
        }
        else
        {
            int turnNewInd = _turnQueueList.IndexOf(_currentTurnCreatureId);
            if (turnNewInd == -1)
            {
                if (turnCurrentInd == -1)
                {
                    turnCurrentInd = 0;
                }
                else
                {
                    // For example, with the old lineup [A,B,C,D] and D current at index 3, the new
                    // lineup [A,B] lacks D, so 3 % 2 = 1 and B becomes current. If the old current
                    // was not in the old list either, the first creature is chosen.
                    turnCurrentInd %= _turnQueueList.Count;
                }
            }
            else
            {
                turnCurrentInd = turnNewInd;
            }
            _currentTurnCreatureId = _turnQueueList[turnCurrentInd];
        }
        OnTurnQueueUpdate?.Invoke(_turnQueueList);
        OnTurnQueueEditUpdate?.Invoke(_turnQueueList);
        // The turn-switch event fires even when the current creature is unchanged.
        OnTurnSwitch?.Invoke(_currentTurnCreatureId);
    }
    
    public void OnOp(SetCurrentTurnCreatureOp op, MessageInfo _)
    {
        // A default id is ignored, so this op cannot clear the turn; that happens only through an
        // empty lineup or ReleaseCreature.
        if (op.CreatureId != default)
        {
            _currentTurnCreatureId = op.CreatureId;
            OnTurnSwitch?.Invoke(op.CreatureId);
        }
    }

    public static void SetEditQueue(CreatureGuid[] newLineup)
    {
        // The edit list is replaced and listeners are notified only when the length or the order
        // differs.
        if (HasEditLineupChanged(newLineup))
        {
            // Since we are just updating it when editing, therfore no need to sync
            TurnQueueEditList.Clear();
            TurnQueueEditList.AddRange(newLineup);
            OnTurnQueueEditUpdate?.Invoke(_turnQueueEditList);
        }
    }

    /// <summary>
    /// Keeps the edit list free of duplicates.
    /// </summary>
    public static void AddCreatureToEditQueue(CreatureGuid creatureGuid)
    {
        if(!TurnQueueEditList.Contains(creatureGuid))
        {
            TurnQueueEditList.Add(creatureGuid);
            OnTurnQueueEditUpdate?.Invoke(TurnQueueEditList);
        }
    }

    public static void RemoveCreatureFromEditQueue(CreatureGuid creatureGuid)
    {
        if(TurnQueueEditList.Remove(creatureGuid))
            OnTurnQueueEditUpdate?.Invoke(TurnQueueEditList);
    }

    /// <summary>
    /// Compares the lists position by position, so the same creatures in a different order count as
    /// changed. A null array throws on Length.
    /// </summary>
    static bool HasEditLineupChanged(CreatureGuid[] potentiallyChangedLineup)
    {
        int potentiallyChangedCount = potentiallyChangedLineup.Length;
        if (TurnQueueEditList.Count == potentiallyChangedCount)
        {
            for (int i = 0; i < potentiallyChangedCount; i++)
            {
                if (TurnQueueEditList[i] != potentiallyChangedLineup[i])
                    return true;
            }
            // they are the same
            return false;
        }
        // different length
        return true;
    }
}

// Any network operation (op) has to be serializable in some manner
[DataModel.Serialized]
public readonly struct SetCurrentTurnCreatureOp
{
    public readonly CreatureGuid CreatureId;

    public SetCurrentTurnCreatureOp(CreatureGuid creatureId)
    {
        CreatureId = creatureId;
    }
}

public class SetLineupOp : IBrSerializable
{
    public CreatureGuid[] CreatureIds;

    /// <summary>
    /// DeserializeAndAdvance needs this constructor to create the op before reading the array into
    /// it.
    /// </summary>
    public SetLineupOp() { }

    /// <summary>
    /// Stores the caller's array itself, without copying it.
    /// </summary>
    public SetLineupOp(CreatureGuid[] ids)
    {
        CreatureIds = ids;
    }

    public void Serialize(BrSerialize.Writer writer)
    {
        writer.WriteCollection(CreatureIds);
    }

    /// <summary>
    /// Reads the single collection that Serialize writes.
    /// </summary>
    public static void DeserializeAndAdvance(BrSerialize.Reader reader, out SetLineupOp val)
    {
        val = new SetLineupOp();
        reader.ReadCollection(out val.CreatureIds);
    }
}
