using Bounce.UnsafeViews;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;

namespace BSR
{
    /// <summary>
    /// A packed blob and the byte position of its root V inside it. The bytes are used in place,
    /// not copied; Dispose disposes them.
    /// </summary>
    public unsafe struct Root<V> where V : unmanaged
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

        public void Dispose()
        {
            _data.Dispose();
        }

        public ref V GetValue() => ref *(V*)((byte*)_data.GetUnsafeReadOnlyPtr() + _rootValueByte);

        public UnsafeView<V> TakeView() =>
            new UnsafeView<V>((V*)((byte*)_data.GetUnsafeReadOnlyPtr() + _rootValueByte));
    }
}
