/*
 * Checks that a content address built from its parts formats to a URI and parses back to the same
 * parts, and that malformed URIs are refused with a specific ParseResult. The shared pack id,
 * content id and Address helper give every test the same starting URI.
 */
using System;
using Bounce.Unmanaged;
using TaleSpire.ContentManagement;
using Unity.Mathematics;
using Xunit;

namespace Tests.Spaghet
{
    public class ContentAddressTests
    {
        internal static readonly SourceLocalPackId PackId = new SourceLocalPackId(new uint4(0x11223344, 0x55667788, 0x99aabbcc, 0xddeeff00));
        internal static readonly ContentGuid ContentId = new ContentGuid("6f9619ff-8b86-d011-b42d-00cf4fc964ff");

        /// <summary>
        /// The second part is left at default and no version is given, so parsing yields
        /// default(MD5) for the version.
        /// </summary>
        internal static ContentAddress Address(PackSourceKind kind = PackSourceKind.BrModIo) =>
            ContentAddress.CreateFromParts(kind, default, PackId, ContentId);

        [Fact]
        public void AnAddressFormatsAndParsesBackToTheSameParts()
        {
            var uri = Address().Uri;

            // A BrModIo address begins with "br:", then the pack id in hex, then '#' before the
            // fragment that holds the content id.
            Assert.StartsWith("br:" + PackId.ToHexString() + "#", uri);
            Assert.Equal(ContentAddress.ParseResult.Success, ContentAddress.Utils.TryParseContentUri(uri, out var parsed));
            Assert.Equal(uri, parsed.Uri);
            Assert.Equal(ContentAddress.ParseResult.Success,
                ContentAddress.Utils.TryParseContentUriToParts(uri, out var kind, out _, out var packId, out var version, out var contentRef));
            Assert.Equal(PackSourceKind.BrModIo, kind);
            Assert.True(packId.Equals(PackId));
            Assert.Equal(default(MD5), version);
            Assert.True(contentRef.TryGetAsContentId(out var id));
            Assert.Equal(ContentId, id);
        }

        [Fact]
        public void APackVersionIsWrittenAfterThePackIdAndReadBack()
        {
            Assert.True(MD5.TryParse("0123456789abcdef0123456789ABCDEF", out var version));
            var uri = ContentAddress.CreateFromParts(PackSourceKind.Internal, default, PackId, version, ContentId).Uri;

            // An Internal address begins with ':' here. The version follows the pack id after '-'
            // and is printed in lowercase, even though it was parsed from mixed-case text.
            Assert.StartsWith(":" + PackId.ToHexString() + "-0123456789abcdef0123456789abcdef#", uri);
            Assert.Equal(ContentAddress.ParseResult.Success,
                ContentAddress.Utils.TryParseContentUriToParts(uri, out var kind, out _, out _, out var parsedVersion, out _));
            Assert.Equal(PackSourceKind.Internal, kind);
            Assert.Equal(version, parsedVersion);
        }

        [Fact]
        public void AddressesWithoutOrWithTwoFragmentsOrABadIdAreRefused()
        {
            var uri = Address().Uri;
            var withoutFragment = uri.Substring(0, uri.IndexOf('#'));

            Assert.Equal(ContentAddress.ParseResult.FragmentMissing, ContentAddress.Utils.TryParseContentUri(withoutFragment, out _));
            Assert.Equal(ContentAddress.ParseResult.InvalidMultipleFragments, ContentAddress.Utils.TryParseContentUri(uri + "#x", out _));
            // The fragment is present but holds "abc", so the content id is what fails.
            Assert.Equal(ContentAddress.ParseResult.InvalidContentId, ContentAddress.Utils.TryParseContentUri(withoutFragment + "#abc", out _));
        }

        [Fact]
        public void AMalformedVersionIsNotAPackId()
        {
            // 'g' is not a hex digit, so parsing fails and the out value is left at default.
            Assert.False(MD5.TryParse("0123456789abcdef0123456789abcdeg", out var version));
            Assert.Equal(default(MD5), version);
            // Putting a non-hex version between the pack id and '#' must make the whole parse
            // fail.
            var uri = Address().Uri.Replace("#", "-nothex#");

            Assert.NotEqual(ContentAddress.ParseResult.Success, ContentAddress.Utils.TryParseContentUri(uri, out _));
        }
    }
}
