/*
 * Base for ops whose payload length varies: each is written as a ushort byte count followed by the
 * subclass's body, so readers can skip it by size or rebuild it with Deserialize.
 */
using System;
using Bounce;
using static BrSerialize;

namespace DataModel
{
    public abstract class VariableSizedOp
    {
        protected abstract void SerializeOp(Writer writer);
        protected abstract void DeserializeOp(Reader reader);

        public void Serialize(Writer writer)
        {
            var start = writer.BytesWritten;
            var sizeReserved = writer.ReserveSpaceForUnmanaged<ushort>();

            SerializeOp(writer);

            // The size counts the two-byte prefix as well as the body, so a 10-byte body stores
            // 12; anything over 65535 makes Convert.ToUInt16 throw OverflowException.
            var operationSize = Convert.ToUInt16(writer.BytesWritten - start);
            sizeReserved.SetValue(operationSize);
        }

        public static T Deserialize<T>(Reader reader, out int size) where T : VariableSizedOp, new()
        {
            var start = reader.BytesRead;
            
            var instance = new T();
            size = ReadSize(reader);
            instance.DeserializeOp(reader);
            
            // Measured from before the prefix, as Serialize counted, so the assert catches a
            // DeserializeOp that reads more or less than SerializeOp wrote.
            var operationSize = reader.BytesRead - start;
            BDebug.AssertHard(size == operationSize, "VariableSizedOp size -v- deserialize advance mismatch read={0} actual={1}",
                size, operationSize);
            
            return instance;
        }

        public static ushort ReadSize(Reader reader)
        {
            // This advances the reader it is given, which is why PayloadKindToSize passes it a
            // clone.
            reader.Read<ushort>(out var size);
            return size;
        }
    }
}
