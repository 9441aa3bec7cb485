/*
 * Round-trip tests for the BinaryIO extension methods on BinaryWriter and BinaryReader. The format
 * holds only values, with no field tags, so every reader must consume the same types in the same
 * order the writer produced them. ToByteArray runs a write delegate over a stream and returns its
 * bytes, and FromByteArray runs a read delegate over those bytes. The tests cover nullable
 * markers, lists, dictionaries, a dictionary rebuilt from values, the ushort count limit and a
 * failing date parse.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

namespace Tests016
{
    [Collection("016_UnityEngine")]
    public class BinaryIOTests
    {
        private class Record
        {
            public Guid Id;
            public string Name;
            public Vector3 Position;
            public Quaternion Rotation;
            public Bounds Box;
            public DateTime When;
            public List<int> Numbers;
            public Dictionary<string, float> Weights;
            public int? Maybe;
            public int? Nothing;
            public string NullName;

            /// <summary>
            /// Write and Read are a matched pair; reordering a line in one without the other shifts
            /// every later field.
            /// </summary>
            public static void Write(BinaryWriter w, Record r)
            {
                w.Write(r.Id);
                w.WriteNullable(r.Name);
                w.Write(r.Position);
                w.Write(r.Rotation);
                w.Write(r.Box);
                w.Write(r.When);
                // Lists and dictionaries take delegates that write each element, or each key and
                // value.
                w.Write(r.Numbers, (bw, n) => bw.Write(n));
                w.Write(r.Weights, (bw, k) => bw.Write(k), (bw, v) => bw.Write(v));
                w.WriteNullable(r.Maybe);
                w.WriteNullable(r.Nothing);
                w.WriteNullable(r.NullName);
            }

            public static Record Read(BinaryReader r)
            {
                return new Record
                {
                    Id = r.ReadGuid(),
                    Name = r.ReadNullableString(),
                    Position = r.ReadVector3(),
                    Rotation = r.ReadQuaternion(),
                    Box = r.ReadBounds(),
                    When = r.ReadDateTime(),
                    Numbers = r.ReadList(br => br.ReadInt32()),
                    Weights = r.ReadDictionary(br => br.ReadString(), br => br.ReadSingle()),
                    Maybe = r.ReadNullableInt32(),
                    Nothing = r.ReadNullableInt32(),
                    NullName = r.ReadNullableString(),
                };
            }
        }

        [Fact]
        public void RecordRoundTripsThroughBytes()
        {
            // Nothing and NullName are left null so that the null markers are exercised.
            var record = new Record
            {
                Id = Guid.NewGuid(),
                Name = "dragon",
                Position = new Vector3(1, 2, 3),
                Rotation = new Quaternion(0.1f, 0.2f, 0.3f, 0.9f),
                Box = new Bounds(new Vector3(1, 1, 1), new Vector3(2, 4, 6)),
                When = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc),
                Numbers = new List<int> { 5, 6, 7 },
                Weights = new Dictionary<string, float> { { "a", 0.5f }, { "b", 1.5f } },
                Maybe = 42,
            };

            byte[] bytes = BinaryIO.ToByteArray(record, Record.Write);
            Record back = BinaryIO.FromByteArray(bytes, Record.Read);

            Assert.Equal(record.Id, back.Id);
            Assert.Equal("dragon", back.Name);
            Assert.Equal(record.Position, back.Position);
            // Only w and x of the rotation are compared.
            Assert.Equal(record.Rotation.w, back.Rotation.w);
            Assert.Equal(record.Rotation.x, back.Rotation.x);
            Assert.Equal(record.Box.center, back.Box.center);
            Assert.Equal(record.Box.size, back.Box.size);
            Assert.Equal(record.When, back.When);
            // DateTime equality compares ticks only, so Kind is checked separately to show UTC
            // survives the trip.
            Assert.Equal(DateTimeKind.Utc, back.When.Kind);
            Assert.Equal(record.Numbers, back.Numbers);
            Assert.Equal(record.Weights, back.Weights);
            Assert.Equal(42, back.Maybe);
            Assert.Null(back.Nothing);
            Assert.Null(back.NullName);
        }

        [Fact]
        public void GenericNullableRoundTripsBothWays()
        {
            // The value passed in is null and the delegate ignores it. The writes exercise the
            // generic nullable overloads for a reference type and for a value type.
            byte[] bytes = BinaryIO.ToByteArray<object>(null, (w, _) =>
            {
                w.WriteNullable((bw, s) => bw.Write(s), "x");
                w.WriteNullable((bw, s) => bw.Write(s), (string)null);
                w.WriteNullable((bw, v) => bw.Write(v), (int?)7);
                w.WriteNullable((bw, v) => bw.Write(v), (int?)null);
            });

            BinaryIO.FromByteArray(bytes, r =>
            {
                Assert.Equal("x", r.ReadNullable(br => br.ReadString()));
                Assert.Null(r.ReadNullable(br => br.ReadString()));
                Assert.Equal(7, r.ReadNullableValue(br => br.ReadInt32()));
                Assert.Null(r.ReadNullableValue(br => br.ReadInt32()));
                // The reader ends exactly at the end of the stream, so no bytes are written that
                // the reads do not consume.
                Assert.Equal(r.BaseStream.Length, r.BaseStream.Position);
                return 0;
            });
        }

        [Fact]
        public void NullDictionaryIsWrittenEmptyWhenAsked()
        {
            // With writeEmptyOnNull set, a null dictionary is written as an empty one, so reading
            // it yields an empty dictionary.
            byte[] bytes = BinaryIO.ToByteArray<Dictionary<int, int>>(null,
                (w, d) => w.Write(d, (bw, k) => bw.Write(k), (bw, v) => bw.Write(v), writeEmptyOnNull: true));
            var back = BinaryIO.FromByteArray(bytes, r => r.ReadDictionary(br => br.ReadInt32(), br => br.ReadInt32()));

            Assert.Empty(back);
        }

        [Fact]
        public void DictionaryRebuiltFromValuesOnly()
        {
            var source = new Dictionary<int, string> { { 3, "3" }, { 4, "4" } };
            // Only the values are written. The reader rebuilds each key from its value, so "3"
            // becomes key 3.
            byte[] bytes = BinaryIO.ToByteArray(source, (w, d) => w.Write(d.Values, (bw, v) => bw.Write(v)));
            var back = BinaryIO.FromByteArray(bytes, r => r.ReadDictionary(br => br.ReadString(), v => int.Parse(v)));

            Assert.Equal(source, back);
        }

        [Fact]
        public void ListOverUShortCountThrowsBeforeWriting()
        {
            // 65536 elements, one more than a ushort count can hold.
            var big = new int[ushort.MaxValue + 1];
            using var ms = new MemoryStream();
            using var w = new BinaryWriter(ms);

            Assert.Throws<OverflowException>(() => w.Write(big, (bw, n) => bw.Write(n)));
            w.Flush();
            // The count is checked before anything is written, so the stream stays empty even
            // after Flush.
            Assert.Equal(0, ms.Length);
        }

        [Fact]
        public void BadDateTimeStringThrows()
        {
            // A plain string is stored, and ReadDateTime reads it back but cannot parse the text,
            // so it throws.
            byte[] bytes = BinaryIO.ToByteArray("not a date", (w, s) => w.Write(s));
            Assert.ThrowsAny<Exception>(() => BinaryIO.FromByteArray(bytes, r => r.ReadDateTime()));
        }
    }
}
