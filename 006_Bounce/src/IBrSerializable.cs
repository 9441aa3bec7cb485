/*
 * Implemented by types that write themselves through a BrSerialize.Writer.
 */
using K4os.Compression.LZ4;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Mathematics;

public interface IBrSerializable {
    void Serialize(BrSerialize.Writer writer);
}
