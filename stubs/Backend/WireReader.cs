// Stand-in for the game's server (stubs/Backend): reads a websocket frame as the client's GarteTro.Wrangle writes it.
using System;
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
        public bool Bool() => Byte() == 1;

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
    }
}
