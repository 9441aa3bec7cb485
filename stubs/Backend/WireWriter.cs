// Stand-in for the game's server (stubs/Backend): writes a websocket frame body as the client's GarteTro.Wrangle reads it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace BackendStandIn
{
    /// <summary>
    /// Little-endian raw values as Wrangle's unmanaged reads take them; strings and arrays behind a
    /// ushort count (0xFFFF for null); records behind a presence byte.
    /// </summary>
    public sealed class WireWriter
    {
        public const byte HEADER = 209;

        readonly MemoryStream _stream = new MemoryStream();
        readonly BinaryWriter _writer;

        public WireWriter()
        {
            _writer = new BinaryWriter(_stream, Encoding.UTF8, true);
        }

        public byte[] ToArray() => _stream.ToArray();

        public WireWriter Byte(byte value) { _writer.Write(value); return this; }
        public WireWriter Bytes(byte[] value) { _writer.Write(value); return this; }
        public WireWriter Bool(bool value) { _writer.Write((byte)(value ? 1 : 0)); return this; }
        public WireWriter UShort(ushort value) { _writer.Write(value); return this; }
        public WireWriter Int(int value) { _writer.Write(value); return this; }
        public WireWriter UInt(uint value) { _writer.Write(value); return this; }
        public WireWriter Long(long value) { _writer.Write(value); return this; }
        public WireWriter ULong(ulong value) { _writer.Write(value); return this; }
        public WireWriter Float(float value) { _writer.Write(value); return this; }

        /// <summary>
        /// An NGuid is its 16 bytes in memory order, which is System.Guid's byte order.
        /// </summary>
        public WireWriter Guid(Guid value) { _writer.Write(value.ToByteArray()); return this; }

        public WireWriter String(string value)
        {
            if (value == null)
            {
                _writer.Write((ushort)0xFFFF);
                return this;
            }
            var bytes = Encoding.UTF8.GetBytes(value);
            _writer.Write((ushort)bytes.Length);
            _writer.Write(bytes);
            return this;
        }

        public WireWriter Strings(IReadOnlyList<string> values)
        {
            if (values == null)
            {
                _writer.Write((ushort)0xFFFF);
                return this;
            }
            _writer.Write((ushort)values.Count);
            foreach (var s in values)
                String(s);
            return this;
        }

        /// <summary>
        /// An array of plain values: the ushort count (0xFFFF for null), then the raw elements.
        /// </summary>
        public WireWriter Array<T>(T[] values) where T : unmanaged
        {
            if (values == null)
            {
                _writer.Write((ushort)0xFFFF);
                return this;
            }
            _writer.Write((ushort)values.Length);
            _writer.Write(MemoryMarshal.AsBytes(values.AsSpan()));
            return this;
        }

        /// <summary>
        /// One record behind its presence byte: 0 for null, else 1 and its fields.
        /// </summary>
        public WireWriter Record<T>(T value, Action<WireWriter, T> write) where T : class
        {
            _writer.Write((byte)(value == null ? 0 : 1));
            if (value != null)
                write(this, value);
            return this;
        }

        /// <summary>
        /// A list of records: the count, then each record behind its presence byte.
        /// </summary>
        public WireWriter Records<T>(IReadOnlyList<T> values, Action<WireWriter, T> write)
        {
            if (values == null)
            {
                _writer.Write((ushort)0xFFFF);
                return this;
            }
            _writer.Write((ushort)values.Count);
            foreach (var v in values)
            {
                _writer.Write((byte)1);
                write(this, v);
            }
            return this;
        }
    }
}
