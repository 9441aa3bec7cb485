/*
 * Records a copy action in history: it stores the copy op and an id, writes both on serialization,
 * and on commit passes them to the board with the committing client. It touches no zones and holds
 * nothing to release, so zone visiting and disposal do nothing.
 */
using System;
using Bounce.Mathematics;
using static BrSerialize;
using Bounce.Singletons;
using Bounce.Unmanaged;
using Unity.Jobs;
using Unity.Mathematics;

namespace DataModel
{
    public class Copy : HistoryElement
    {
        public CopyOp Op;  
        public int CopyId; 
        
        public Copy(in CopyOp op, in MessageInfo info, ClientGuid forHost, int copyId) : base(info, forHost)
        {
            Op = op;
            CopyId = copyId;
        }

        protected override void OnSerialize(Writer writer)
        {
            writer.Write(Op);
            writer.Write(CopyId);
        }

        /// <summary>
        /// Reads the op and then the id, in the order OnSerialize wrote them; the host id is left
        /// default.
        /// </summary>
        public static Copy DeserializeAndAdvance(MessageInfo info, Board board, SplittableLinkedList<HistoryElement> history, Reader reader)
        {
            reader.Read(out CopyOp op);
            reader.Read(out int copyId); 
            return new Copy(op, info, default, copyId);    
        }

        public override void VisitAffectedZones(Action<Zone> register)
        {
        }

        public override JobHandle CommitAction(Board board, Client client, HistoryIds ids)
        {
            board.CommitCopy(client, Op, CopyId);
            return default;
        }

        protected override void Dispose(Client client)
        {
        }
    }
}
