using Bounce.UnsafeViews;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;

namespace BSR
{
    /// <summary>
    /// A packed blob and the byte position of its root V inside it. The bytes are used in place,
    /// not copied; Dispose disposes them.
    /// </summary>
    public unsafe struct Root<V> : System.IDisposable where V : unmanaged
    {
        private NativeArray<byte> _data;
        private readonly uint _rootValueByte;

        public Root(NativeArray<byte> data, uint rootValueByte)
        {
            _data = data;
            _rootValueByte = rootValueByte;
        }

        public Root(NativeList<byte> data, uint rootValueByte)
            : this(data.AsArray(), rootValueByte)
        {
        }

        public bool IsCreated => _data.IsCreated;

        /// <summary>
        /// A root that was never created (a failed load gives default) has nothing to free.
        /// </summary>
        public void Dispose()
        {
            if (_data.IsCreated)
                _data.Dispose();
        }

        /// <summary>
        /// Reads the rest of the stream as the blob, its root V at rootValueByte from where the
        /// reading starts.
        /// </summary>
        public static Root<V> CreateFromDataFromStream(System.IO.Stream stream, uint rootValueByte)
        {
            var data = new NativeArray<byte>((int)(stream.Length - stream.Position), Allocator.Persistent);
            stream.ReadExactly(new System.Span<byte>(data.GetUnsafePtr(), data.Length));
            return new Root<V>(data, rootValueByte);
        }

        public ref V GetValue() => ref *(V*)((byte*)_data.GetUnsafeReadOnlyPtr() + _rootValueByte);

        public UnsafeView<V> TakeView() =>
            new UnsafeView<V>((V*)((byte*)_data.GetUnsafeReadOnlyPtr() + _rootValueByte));
    }
}
