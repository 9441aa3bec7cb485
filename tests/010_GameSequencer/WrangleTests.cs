/*
 * Writes each message or record into a growable native byte buffer and reads it back with the
 * matching decoder, checking both the field values and that the read offset ends exactly at the
 * buffer's length, so that no bytes are skipped or left unread. Messages start with two bytes, a
 * message id and then the api number, and decoding starts after them at offset 2. Plain records
 * have no such prefix and are read from offset 0. The last test checks the refusals: a null
 * record, a byte that is no bool, and a header that does not match.
 */
using Bounce.Unmanaged;
using GarteTro;
using Unity.Collections;
using Unity.Mathematics;
using Xunit;

namespace Tests.GameSequencer010
{
    public class WrangleTests
    {
        static readonly NGuid BoardId = new NGuid("7f1c2a9e-3b44-4d0e-9a51-0c2b6e8d1f35");
        static readonly NGuid BookmarkId = new NGuid("0d3e5f71-8a92-4bc4-b6d7-e8f9a0b1c2d3");

        [Fact]
        public void ABookmarkBroadcastReadsBackAsItWasWritten()
        {
            using var data = new NativeList<byte>(256, Allocator.Persistent);
            var sent = new Api5BookmarkWasSet();
            sent.Reset(new Api5Bookmark
            {
                Alias = "Harbour", BoardId = BoardId, Description = "Where the ship docks", Height = 2.5f,
                Id = BookmarkId, Link = "talespire://goto/x", Position = new float3(1, -2, 3.5f),
            });
            // The buffer holds the two-byte prefix followed by the bookmark's fields, in the order
            // that DecodeMessage reads them back.
            sent.Write(data);

            // The message id comes before the api number.
            Assert.Equal(6, data[0]);
            Assert.Equal(5, data[1]);
            int at = 2;
            // Reading starts at 2, past the prefix, because DecodeMessage is given the message id
            // separately.
            var got = (Api5BookmarkWasSet)Api5.DecodeMessage(6, data.AsArray(), ref at);

            Assert.Equal(data.Length, at);
            Assert.Equal("Harbour", got.Bookmark.Alias);
            Assert.Equal(BoardId, got.Bookmark.BoardId);
            Assert.Equal("Where the ship docks", got.Bookmark.Description);
            Assert.Equal(2.5f, got.Bookmark.Height);
            Assert.Equal(BookmarkId, got.Bookmark.Id);
            Assert.Equal("talespire://goto/x", got.Bookmark.Link);
            Assert.Equal(new float3(1, -2, 3.5f), got.Bookmark.Position);
        }

        [Fact]
        public void ACampaignInfoReadsBackWithItsWholeDescription()
        {
            using var data = new NativeList<byte>(256, Allocator.Persistent);
            var sent = new Api5CampaignInfo { Alias = "Keep", Description = "A long campaign by the sea", Owners = new[] { "Gm" }, Version = 1 };
            sent.Write(data);

            // Offset 0: the campaign info is written with no two-byte prefix, so its first field
            // is at the first byte.
            int at = 0;
            var got = new Api5CampaignInfo();
            Assert.True(got.Read(data.AsArray(), ref at));
            Assert.Equal(data.Length, at);
            Assert.Equal("A long campaign by the sea", got.Description);
            Assert.Equal(1, got.Version);
        }

        [Fact]
        public void ARequestCarriesItsIdAndCutsItsNameAtTheLimit()
        {
            using var data = new NativeList<byte>(1024, Allocator.Persistent);
            var request = new Api5BookmarkUpdateNameRequest();
            request.Reset(BookmarkId, new string('n', 350));
            // 77 is the request id, which is written ahead of the bookmark id and the name.
            request.Write(data, 77);

            NativeRefView<byte> view = data.AsArray();
            int at = 2;
            Assert.Equal(7, data[0]);
            Assert.True(Wrangle.Read(view, ref at, out int requestId));
            Assert.True(Wrangle.Read(view, ref at, out NGuid id));
            Assert.True(Wrangle.Read(view, ref at, out string name));
            Assert.Equal(77, requestId);
            Assert.Equal(BookmarkId, id);
            // The 350-character name comes back as 300 characters, so the request writer cuts
            // names at that length.
            Assert.Equal(new string('n', 300), name);
            Assert.Equal(data.Length, at);
        }

        [Fact]
        public void AMissingRecordAndABadBoolAndAForeignHeaderAreTold()
        {
            using var data = new NativeList<byte>(64, Allocator.Persistent);
            var sent = new Api5BookmarkWasSet();
            sent.Reset(null);
            sent.Write(data);
            // After the null record come a header, then the byte 7, which is read as a bool, then
            // a 0.
            Wrangle.WriteHeader(data);
            data.Add(7); // neither 0 nor 1
            data.Add(0);

            NativeRefView<byte> view = data.AsArray();
            int at = 2;
            var got = new Api5BookmarkWasSet();
            Assert.True(got.Read(view, ref at));
            Assert.Null(got.Bookmark);
            Assert.True(Wrangle.EnsureHeader(view, ref at));
            Assert.False(Wrangle.Read(view, ref at, out bool _));
            // The failed bool read moved the offset, so it is stepped back one byte, and the
            // header check must refuse what it finds there.
            at -= 1;
            Assert.False(Wrangle.EnsureHeader(view, ref at));
        }
    }
}
