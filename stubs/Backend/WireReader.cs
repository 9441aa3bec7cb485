// Stand-in for the game's server (stubs/Backend): reads a websocket frame as the client's GarteTro.Wrangle writes it.
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;

namespace BackendStandIn
{
    public sealed class WireReader
    {
        readonly byte[] _data;
        int _at;

        public WireReader(byte[] data, int at = 0)
        {
            _data = data;
            _at = at;
        }

        public int Remaining => _data.Length - _at;

        public byte Byte() => _data[_at++];

        /// <summary>
        /// Raw bytes, as a fixed-size record's fields (kept whole where the server only stores them).
        /// </summary>
        public byte[] Bytes(int count)
        {
            var v = _data.AsSpan(_at, count).ToArray();
            _at += count;
            return v;
        }
        public bool Bool() => Byte() == 1;

        public ushort UShort()
        {
            var v = BitConverter.ToUInt16(_data, _at);
            _at += 2;
            return v;
        }

        public int Int()
        {
            var v = BitConverter.ToInt32(_data, _at);
            _at += 4;
            return v;
        }

        public uint UInt()
        {
            var v = BitConverter.ToUInt32(_data, _at);
            _at += 4;
            return v;
        }

        public ulong ULong()
        {
            var v = BitConverter.ToUInt64(_data, _at);
            _at += 8;
            return v;
        }

        public long Long()
        {
            var v = BitConverter.ToInt64(_data, _at);
            _at += 8;
            return v;
        }

        public float Float()
        {
            var v = BitConverter.ToSingle(_data, _at);
            _at += 4;
            return v;
        }

        /// <summary>
        /// A record (IWsData) comes behind a presence byte; true when one follows.
        /// </summary>
        public bool Present() => Byte() == 1;

        public Guid Guid()
        {
            var v = new Guid(new ReadOnlySpan<byte>(_data, _at, 16));
            _at += 16;
            return v;
        }

        public string String()
        {
            var length = BitConverter.ToUInt16(_data, _at);
            _at += 2;
            if (length == 0xFFFF)
                return null;
            var s = Encoding.UTF8.GetString(_data, _at, length);
            _at += length;
            return s;
        }

        public string[] Strings()
        {
            var count = BitConverter.ToUInt16(_data, _at);
            _at += 2;
            if (count == 0xFFFF)
                return null;
            var values = new string[count];
            for (int i = 0; i < count; i++)
                values[i] = String();
            return values;
        }

        /// <summary>
        /// An array of plain values: the ushort count (0xFFFF for null), then the raw elements.
        /// </summary>
        public T[] Array<T>() where T : unmanaged
        {
            var count = BitConverter.ToUInt16(_data, _at);
            _at += 2;
            if (count == 0xFFFF)
                return null;
            var values = MemoryMarshal.Cast<byte, T>(new ReadOnlySpan<byte>(_data, _at, count * Unsafe.SizeOf<T>())).ToArray();
            _at += count * Unsafe.SizeOf<T>();
            return values;
        }
    }
}
