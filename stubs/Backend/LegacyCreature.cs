// Stand-in for the game's server (stubs/Backend): a board's non-unique creature from before early access
// (Api3NonUniqueCreature), as a rollback takes it from the board's creature file and the client's board upgrade lists it.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Numerics;

namespace BackendStandIn
{
    public sealed class LegacyCreature
    {
        public string Alias;
        public Guid BoardAssetId;
        public Guid CreatureId;
        public bool ExplicitlyHidden;
        public bool Flying;
        public float Hp;
        public float HpMax;
        public string[] Owners;
        public float[] Position;
        /// <summary>x, y, z, w of the rotation's quaternion.</summary>
        public float[] Rotation;
        public float Scale;
        public float[] Stats;
        public float[] StatsMax;
        public bool TorchState;

        /// <summary>
        /// Api3NonUniqueCreature's fields in their order.
        /// </summary>
        public static void Write(WireWriter w, LegacyCreature c) => w
            .String(c.Alias).Guid(c.BoardAssetId).Guid(c.CreatureId).Bool(c.ExplicitlyHidden).Bool(c.Flying).Float(c.Hp)
            .Float(c.HpMax).Strings(c.Owners).Array(c.Position).Array(c.Rotation).Float(c.Scale).Array(c.Stats)
            .Array(c.StatsMax).Bool(c.TorchState);

        /// <summary>
        /// The creatures of a board's creature file as the client uploads it (zlib; a ushort version 2, then the
        /// collated tables and creatures CreatureSerializationV2.SerializeCollated writes). Tables have an int count;
        /// each creature's board assets are a count then indices into the board asset ids, its owners the owner count's
        /// run of indices into the owner table. A file of another version gives none.
        /// </summary>
        public static List<LegacyCreature> ReadFile(byte[] file)
        {
            var creatures = new List<LegacyCreature>();
            using var zip = new ZLibStream(new MemoryStream(file), CompressionMode.Decompress);
            var data = new MemoryStream();
            zip.CopyTo(data);
            var r = new WireReader(data.ToArray());
            if (r.UShort() != 2)
                return creatures;
            int count = r.UShort();
            var boardIds = Table(r, () => r.Guid());
            var boardIdIndices = Table(r, () => r.UShort());
            Table(r, () => r.Guid());
            Table(r, () => r.UShort());
            Table(r, () => r.UInt());
            var ownerLookup = Table(r, () => r.Guid());
            var owners = Table(r, () => r.Byte());
            int boardIdAt = 0, ownerAt = 0;
            for (int i = 0; i < count; i++)
            {
                var c = new LegacyCreature { CreatureId = r.Guid(), Position = new[] { r.Float(), r.Float(), r.Float() } };
                // bam3: degrees as shorts, 180 at short.MaxValue; turned in the engine's order (z, x, then y).
                float x = Bam(r), y = Bam(r), z = Bam(r);
                var q = Quaternion.CreateFromYawPitchRoll(y, x, z);
                c.Rotation = new[] { q.X, q.Y, q.Z, q.W };
                var scales = r.ULong();
                int morph = r.Byte();
                c.Alias = r.String();
                r.Bytes(8 * 2 + 3);
                (c.Hp, c.HpMax) = (r.Float(), r.Float());
                var stats = new float[8];
                var statsMax = new float[8];
                for (int s = 0; s < 8; s++)
                    (stats[s], statsMax[s]) = (r.Float(), r.Float());
                (c.Stats, c.StatsMax) = (stats[..4], statsMax[..4]);
                var flags = r.Byte();
                (c.TorchState, c.ExplicitlyHidden, c.Flying) = ((flags & 1) != 0, (flags & 2) != 0, (flags & 4) != 0);
                r.String();
                r.Bytes(16);
                int ownerCount = r.Byte();
                if (c.CreatureId == Guid.Empty)
                    continue;
                int morphs = boardIdIndices[boardIdAt];
                c.BoardAssetId = boardIds[boardIdIndices[boardIdAt + 1 + Math.Min(morph, morphs - 1)]];
                boardIdAt += 1 + morphs;
                c.Scale = (byte)(scales >> (morph * 8)) / 10f;
                c.Owners = new string[ownerCount];
                for (int o = 0; o < ownerCount; o++)
                    c.Owners[o] = ownerLookup[owners[ownerAt++]].ToString();
                creatures.Add(c);
            }
            return creatures;
        }

        static T[] Table<T>(WireReader r, Func<T> read)
        {
            var values = new T[Math.Max(r.Int(), 0)];
            for (int i = 0; i < values.Length; i++)
                values[i] = read();
            return values;
        }

        static float Bam(WireReader r) => (short)r.UShort() * MathF.PI / short.MaxValue;
    }
}
