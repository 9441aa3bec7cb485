/*
 * Sends and receives externally defined operations through the board's local op queue. ExternalOp
 * builds a handler for either unmanaged or IBrSerializable payloads, and Init gives each handler
 * its message id. Send writes a ushort size prefix, the id byte and the payload, then patches the
 * prefix with the byte count. Deliver gets a T either by reading it from a Reader or by casting an
 * object, then passes it to the receiver's OnOp. ExternalOpHub binds one or two handlers to a
 * board, so its Send pushes an op as coming from the local client.
 */
using static BrSerialize;
using Bounce.Singletons;
using Bounce.TaleSpire.AssetManagement;
using Bounce.Unmanaged;
using Unity.Collections;
using UnityEngine;

namespace DataModel
{
    public static class ExternalOp
    {
        public static UnmanagedOpHandler<R, T> Create<R, T>(R receiver) where R : IExternalOpReceiver<T> where T : unmanaged
        {
            return new UnmanagedOpHandler<R, T>(receiver);
        }
        
        public static BrSerializableOpHandler<R, T> Create<R, T>(R receiver, BrSerializeHelpers.BrDeserializer<T> deserializer) where R : IExternalOpReceiver<T> where T : IBrSerializable
        {
            return new BrSerializableOpHandler<R, T>(receiver, deserializer);
        }
    }
    
    public abstract class OpHandlerBase
    {
        /// <summary>
        /// Stays 0 until Init runs, and OnSend asserts it is not 0.
        /// </summary>
        protected byte _msgId;
        
        public abstract void Deliver(MessageInfo msgInfo, ClientGuid hostId, Reader reader);
        public abstract void Deliver(MessageInfo msgInfo, ClientGuid hostId, System.Object op);

        public abstract void Send(Writer writer, object op);
        
        internal void Init(byte msgId)
        {
            _msgId = msgId;
        }
    }
    
    public abstract class OpHandlerBase<T> : OpHandlerBase
    {
        protected abstract void OnSend(Writer writer, T op);
        
        /// <summary>
        /// Casts the boxed op to T; an op of another type throws InvalidCastException.
        /// </summary>
        public override void Send(Writer writer, object op)
        {
            Send(writer, (T)op);
        }
        
        public void Send(Writer writer, T op)
        {
            // startIdx is taken before the prefix is reserved, so the stored size counts the
            // 2-byte prefix itself. Example: an unmanaged 4-byte payload gives 2 + 1 id byte + 4 =
            // 7.
            var startIdx = writer.BytesWritten;
            var msgSize = writer.ReserveSpaceForUnmanaged<ushort>();
            OnSend(writer, op);
            var actuallyWritten = writer.BytesWritten - startIdx;
            // Convert.ToUInt16 throws OverflowException if a message exceeds 65535 bytes.
            msgSize.SetValue(System.Convert.ToUInt16(actuallyWritten));
        }
    }

    public sealed class BrSerializableOpHandler<R, T> : OpHandlerBase<T> where R : IExternalOpReceiver<T> where T : IBrSerializable
    {
        private R _receiver;
        private readonly BrSerializeHelpers.BrDeserializer<T> _deserializer;

        public BrSerializableOpHandler(R receiver, BrSerializeHelpers.BrDeserializer<T> deserializer) 
        {
            _receiver = receiver;
            _deserializer = deserializer;
        }
        
        protected override void OnSend(Writer writer, T op)
        {
            // A zero id means Init was never called for this handler.
            Bounce.BDebug.AssertHard(_msgId != 0, "_msgId == 0");
            writer.Write(_msgId);
            op.Serialize(writer);
        }

        public override void Deliver(MessageInfo msgInfo, ClientGuid hostId, object op)
        {
            T casted = (T) op;
            _receiver.OnOp(casted, msgInfo);
        }
        
        public override void Deliver(MessageInfo msgInfo, ClientGuid hostId, BrSerialize.Reader reader)
        {
            // The supplied deserializer reads T from the reader's current position, advancing it.
            _deserializer(reader, out T casted);
            _receiver.OnOp(casted, msgInfo);
        }
    }
    
    public sealed class UnmanagedOpHandler<R, T> : OpHandlerBase<T> where R : IExternalOpReceiver<T> where T : unmanaged
    {
        private R _receiver;

        public UnmanagedOpHandler(R receiver) 
        {
            _receiver = receiver;
        }
        
        protected override void OnSend(Writer writer, T op)
        {
            Bounce.BDebug.AssertHard(_msgId != 0, "_msgId == 0");
            writer.Write(_msgId);
            writer.Write(op);
        }

        public override void Deliver(MessageInfo msgInfo, ClientGuid hostId, object op)
        {
            T casted = (T) op;
            _receiver.OnOp(casted, msgInfo);
        }
        
        public override void Deliver(MessageInfo msgInfo, ClientGuid hostId, BrSerialize.Reader reader)
        {
            // Reads T as raw unmanaged data, the counterpart of writer.Write(op) in OnSend.
            reader.Read(out T casted);
            _receiver.OnOp(casted, msgInfo);
        }
    }
    
    
    /// <summary>
    /// Routes ops of a single type A through its handler.
    /// </summary>
    public sealed class ExternalOpHub<A>
    {
        private readonly OpHandlerBase<A> _handlerA;
        private readonly Board _board;

        public ExternalOpHub(Board board, OpHandlerBase<A> opHandlerA) 
        {
            _board = board;
            _handlerA = opHandlerA;
        }

        public void Send(A op)
        {
            // Ops go into the board's local op queue rather than straight to a writer; the handler
            // is passed along with them.
            _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerA, op);
        }
    }
    
    /// <summary>
    /// Picks a handler by overload on the op's static type. If A and B are the same type, the two
    /// Send overloads have identical signatures, so calls to Send are ambiguous.
    /// </summary>
    public sealed class ExternalOpHub<A, B>
    {
        private readonly OpHandlerBase<A> _handlerA;
        private readonly OpHandlerBase<B> _handlerB;
        private readonly Board _board;

        public ExternalOpHub(Board board, OpHandlerBase<A> opHandlerA, OpHandlerBase<B> opHandlerB) 
        {
            _board = board;
            _handlerA = opHandlerA;
            _handlerB = opHandlerB;
        }

        public void Send(A op)
        {
            _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerA, op);
        }
        
        public void Send(B op)
        {
            _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerB, op);
        }
    }
}
