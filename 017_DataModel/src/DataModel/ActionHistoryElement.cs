/*
 * Declares the undo and redo operations, and their commit variants, that each action-type history
 * element must supply; each returns a JobHandle the caller can wait on or combine.
 */
using Unity.Jobs;

namespace DataModel
{
    public abstract class ActionHistoryElement : HistoryElement
    {
        protected ActionHistoryElement(MessageInfo info, ClientGuid forHost) : base(info, forHost)
        {
        }

        public abstract JobHandle Undo(Board board, HistoryIds ids, Client client);

        public abstract JobHandle Redo(Board board, HistoryIds ids, Client client);

        public abstract JobHandle CommitUndo(Board board, Client client, HistoryIds ids);

        public abstract JobHandle CommitRedo(Board board, Client client, HistoryIds ids);
    }
}
