using Unity.Collections;
using Bounce.Unmanaged;

namespace GarteTro
{
    /// <summary>
    /// Interface used for data that needs to be transferred over websockets.
    /// </summary>
    public interface IWsData
    {
        /// <summary>
        /// Appends this value's bytes to the end of the list, so calls can be chained to build one
        /// message.
        /// </summary>
        void Write(NativeList<byte> data);
        /// <summary>
        /// Reads from the view starting at byteOffset and advances it past the bytes consumed; the
        /// bool reports whether a value could be read.
        /// </summary>
        bool Read(NativeRefView<byte> data, ref int byteOffset);
    }
    
    /// <summary>
    /// Interface used for unmanaged struct data that needs to be transferred over websockets.
    /// </summary>
    public interface IWsUnmanaged
    {
        /// <summary>
        /// Write data into the buffer
        /// </summary>
        void Write(NativeList<byte> data);
        
        /// <summary>
        /// Read data from the buffer
        /// </summary>
        bool Read(NativeRefView<byte> data, ref int byteOffset);
    }
}
