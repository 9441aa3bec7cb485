// Stand-in for ExitGames.Client.Photon.Protocol (Photon client library): the values of RPCs, instantiations, view
// streams and player properties written to bytes and read back as the same types, as they go between programs
// through the room service. Other types can't be sent, as with Photon.
using System;
using System.IO;
using System.Text;
using UnityEngine;

namespace ExitGames.Client.Photon
{
    public static class Protocol
    {
        public static byte[] Serialize(object value)
        {
            var stream = new MemoryStream();
            using (var writer = new BinaryWriter(stream, Encoding.UTF8, true)) Write(writer, value);
            return stream.ToArray();
        }

        public static object Deserialize(byte[] data)
        {
            using var reader = new BinaryReader(new MemoryStream(data), Encoding.UTF8);
            return Read(reader);
        }

        static void Write(BinaryWriter w, object value)
        {
            switch (value)
            {
                case null: w.Write((byte)0); break;
                case bool v: w.Write((byte)1); w.Write(v); break;
                case byte v: w.Write((byte)2); w.Write(v); break;
                case short v: w.Write((byte)3); w.Write(v); break;
                case int v: w.Write((byte)4); w.Write(v); break;
                case long v: w.Write((byte)5); w.Write(v); break;
                case float v: w.Write((byte)6); w.Write(v); break;
                case double v: w.Write((byte)7); w.Write(v); break;
                case string v: w.Write((byte)8); w.Write(v); break;
                case byte[] v: w.Write((byte)9); w.Write(v.Length); w.Write(v); break;
                case int[] v: w.Write((byte)10); w.Write(v.Length); foreach (int i in v) w.Write(i); break;
                case float[] v: w.Write((byte)11); w.Write(v.Length); foreach (float f in v) w.Write(f); break;
                case string[] v: w.Write((byte)12); w.Write(v.Length); foreach (string s in v) Write(w, s); break;
                case object[] v: w.Write((byte)13); w.Write(v.Length); foreach (object o in v) Write(w, o); break;
                case Vector2 v: w.Write((byte)14); w.Write(v.x); w.Write(v.y); break;
                case Vector3 v: w.Write((byte)15); w.Write(v.x); w.Write(v.y); w.Write(v.z); break;
                case Quaternion v: w.Write((byte)16); w.Write(v.x); w.Write(v.y); w.Write(v.z); w.Write(v.w); break;
                case Hashtable v:
                    w.Write((byte)17);
                    w.Write(v.Count);
                    foreach (var pair in v)
                    {
                        Write(w, pair.Key);
                        Write(w, pair.Value);
                    }
                    break;
                default: throw new NotSupportedException("Photon can't serialize a value of type " + value.GetType());
            }
        }

        static object Read(BinaryReader r)
        {
            byte type = r.ReadByte();
            switch (type)
            {
                case 0: return null;
                case 1: return r.ReadBoolean();
                case 2: return r.ReadByte();
                case 3: return r.ReadInt16();
                case 4: return r.ReadInt32();
                case 5: return r.ReadInt64();
                case 6: return r.ReadSingle();
                case 7: return r.ReadDouble();
                case 8: return r.ReadString();
                case 9: return r.ReadBytes(r.ReadInt32());
                case 10: return Array(r, r.ReadInt32);
                case 11: return Array(r, r.ReadSingle);
                case 12: return Array(r, () => (string)Read(r));
                case 13: return Array(r, () => Read(r));
                case 14: return new Vector2(r.ReadSingle(), r.ReadSingle());
                case 15: return new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                case 16: return new Quaternion(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                case 17:
                    var table = new Hashtable();
                    for (int i = r.ReadInt32(); i > 0; i--)
                    {
                        object key = Read(r);
                        table[key] = Read(r);
                    }
                    return table;
                default: throw new InvalidDataException("Unknown Photon value type " + type);
            }
        }

        static T[] Array<T>(BinaryReader r, Func<T> read)
        {
            var values = new T[r.ReadInt32()];
            for (int i = 0; i < values.Length; i++) values[i] = read();
            return values;
        }
    }
}
