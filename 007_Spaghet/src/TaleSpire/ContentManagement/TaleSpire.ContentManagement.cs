/*
 * Identifiers and serialized forms for content. ContentRef is a 20-byte tagged union holding a
 * ContentGuid or an AtlasRegion after a kind field. Its nested Base32 struct writes and reads a
 * 32-character text form covering all 20 bytes, the kind included. SourceLocalPackId wraps 128
 * bits with a 32-digit hex text form. SerializedContentAddress keeps a ContentAddress as its URI
 * string so Unity can serialize it, and reparses it on conversion. PackDbEntriesV0 lays out a pack
 * database as arrays indexed by entry.
 */
using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using Bounce;
using Bounce.TaleSpire.AssetManagement;
using Bounce.Unmanaged;
using BSR;
using Unity.Jobs.LowLevel.Unsafe;
using Unity.Mathematics;
using UnityEngine;

namespace TaleSpire.ContentManagement
{
    /// <summary>
    /// The kind sits at offset 0 and a reserved ushort at 2. A 16-byte payload at offset 4 is
    /// shared by the raw uint4 view and both typed views, so only the view matching RefKind is
    /// meaningful.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 20)]
    public readonly struct ContentRef : IEquatable<ContentRef>
    {
        [FieldOffset(0)]
        public readonly ContentRefKind RefKind;

        [FieldOffset(2)]
        public readonly ushort RESERVED;

        [FieldOffset(4)]
        readonly uint4 _unformattedData;

        [FieldOffset(4)]
        readonly ContentGuid _asContentId;
        [FieldOffset(4)]
        readonly AtlasRegion _asAtlasRegion;

        /// <summary>
        /// this = default zeroes every byte first. Any payload bytes the stored value does not
        /// cover therefore stay zero, which keeps Equals and GetHashCode consistent, since both
        /// read all 16 payload bytes.
        /// </summary>
        public ContentRef(ContentGuid contentId)
        {
            this = default;
            RefKind = ContentRefKind.ContentId;
            _asContentId = contentId;
        }

        public ContentRef(AtlasRegion atlasRegion)
        {
            this = default;
            RefKind = ContentRefKind.AtlasRegion;
            _asAtlasRegion = atlasRegion;
        }

        /// <summary>
        /// Checks the kind only through BDebug.Assert; where the kind is not known,
        /// TryGetAsContentId avoids reading the other variant's bytes.
        /// </summary>
        public ContentGuid AsContentId
        {
            get { BDebug.Assert(RefKind == ContentRefKind.ContentId); return _asContentId; }
        }

        public AtlasRegion AsAtlasRegion
        {
            get { BDebug.Assert(RefKind == ContentRefKind.AtlasRegion); return _asAtlasRegion; }
        }

        /// <summary>
        /// When the kind differs, returns false with a default value instead of reinterpreting the
        /// payload.
        /// </summary>
        public bool TryGetAsContentId(out ContentGuid contentId)
        {
            if (RefKind == ContentRefKind.ContentId)
            {
                contentId = _asContentId;
                return true;
            }
            contentId = default;
            return false;
        }

        public bool TryGetAsAtlasRegion(out AtlasRegion region)
        {
            if (RefKind == ContentRefKind.AtlasRegion)
            {
                region = _asAtlasRegion;
                return true;
            }
            region = default;
            return false;
        }

        /// <summary>
        /// Compares the kind and the raw payload; RESERVED takes no part.
        /// </summary>
        public bool Equals(ContentRef other) => RefKind == other.RefKind && _unformattedData.Equals(other._unformattedData);

        /// <summary>
        /// TryParseImpl returns this, and the public TryParse overloads reduce it to a bool.
        /// </summary>
        enum ParseResult
        {
            InvalidLength,
            Success,
            Invalid,
        }

        /// <summary>
        /// Any span of exactly 32 characters below code 128 yields Success. Characters are not checked
        /// against the alphabet, so Invalid is returned only for a character code of 128 or more.
        /// </summary>
        static ParseResult TryParseImpl(ReadOnlySpan<char> src, out ContentRef res)
        {
            // The exact length also keeps the fixed indexes used by the Base32 helpers, up to
            // src[31], in range.
            const int c_idLength = 32;
            if (src.Length != c_idLength)
            {
                res = default;
                return ParseResult.InvalidLength;
            }

            foreach (char c in src)
            {
                // Keeps every character inside the 128-entry decode table.
                if (c >= 128)
                {
                    res = default;
                    return ParseResult.Invalid;
                }
            }

            res = Base32.Decode(src);
            return ParseResult.Success;
        }

        /// <summary>
        /// Hashes the same two parts Equals compares, so equal values hash alike.
        /// </summary>
        public override int GetHashCode() => Bounce.Unmanaged.HashCode.Combine(RefKind, _unformattedData);

        /// <summary> Encodes the ID as a path-safe <see cref="string"/>.<br/> </summary>
        public string ToFragmentString() => Base32.Encode(this);
        /// <summary>
        /// Returns false only for a length other than 32 or a character code of 128 or more. The
        /// parameter is called hex, but the text
        /// is base-32.
        /// </summary>
        public static bool TryParse(ReadOnlySpan<char> hex, out ContentRef res) => TryParseImpl(hex, out res) == ParseResult.Success;
        /// <summary>
        /// AsSpan turns a null string into an empty span, so null fails the length check rather
        /// than throwing.
        /// </summary>
        public static bool TryParse(string hex, out ContentRef res) => TryParseImpl(hex.AsSpan(), out res) == ParseResult.Success;

        /// <summary>
        /// This is a base-32 encoding scheme using a custom subset of the Latin alphabet and digits.
        /// Encoding is little endian first at the 32 char string level, where each 5 bit nibble has little endian preference.<br/>
        /// This encoding uses <see cref="_alphabet"/> as characters on a 32 char base alphabet.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 20)]
        public readonly struct Base32
        {
            /// <summary>
            /// A character's position in this 32-character string is its 5-bit value.
            /// </summary>
            const string _alphabet = "0123456789bcdefghjkmnpqrstuvwxyz";
            /// <summary>
            /// Keeps the low five bits, which is one character's worth.
            /// </summary>
            const ulong Base32Mask = 31;
            static readonly byte[] _decode;

            /// <summary>
            /// Builds the reverse table: all 128 entries start at 255, then each alphabet
            /// character's code is set to its position, so 'b' maps to 10.
            /// </summary>
            static Base32()
            {
                _decode = new byte[128];
                int l = _decode.Length;
                for (int i = 0; i < l; ++i)
                    _decode[i] = 255;

                l = _alphabet.Length;
                for (int i = 0; i < l; ++i)
                    _decode[_alphabet[i]] = (byte)i;
            }

            /// <summary>
            /// The three overlapping ulongs cover all 20 bytes. _a holds struct bits 0 to 59 from
            /// characters 0 to 11. _b, at byte 7, holds bits 60 to 99 from characters 12 to 19. _c,
            /// at byte 12, holds bits 100 to 159 from characters 20 to 31. That makes 32 characters
            /// of 5 bits, exactly 160 bits.
            /// </summary>
            [FieldOffset(0x00)]
            readonly ulong _a;

            [FieldOffset(0x07)]
            readonly ulong _b;

            [FieldOffset(0x0C)]
            readonly ulong _c;

            /// <summary>
            /// The fields share bytes, so the writes use |= in this order. Byte 7 holds the top of
            /// _a and the bottom of _b, and byte 12 holds the top of _b and the bottom of _c. The
            /// 4-bit shifts start each part just above the bits already written.
            /// </summary>
            Base32(ReadOnlySpan<char> src)
            {
                this = default;

                _a |= BaseToUShort(src);
                _b |= BaseToUShortL(src.Slice(12));
                _c |= BaseToUShortLS(src.Slice(20));
            }

            /// <summary>
            /// Reinterprets the 20 decoded bytes as a ContentRef. The lowest bits, from the first
            /// characters, become RefKind and RESERVED, and the rest become the payload.
            /// </summary>
            public static unsafe ContentRef Decode(ReadOnlySpan<char> src)
            {
                var b32 = new Base32(src);
                return *(ContentRef*) &b32;
            }

            /// <summary>
            /// Copies the ContentRef's bytes into a Base32 view and writes the three parts into
            /// slices starting at 0, 12 and 20 of a 32-character buffer, the reverse of the
            /// constructor.
            /// </summary>
            public static unsafe string Encode(in ContentRef src)
            {
                fixed (ContentRef* ptr = &src)
                {
                    Span<char> chars = stackalloc char[32];
                    var b32 = *(Base32*)ptr;
                    BaseFromUIntData(b32._a, chars);
                    BaseFromUIntDataL(b32._b, chars.Slice(12));
                    BaseFromUIntDataLS(b32._c, chars.Slice(20));
                    return new string(chars);
                }
            }

            /// <summary>
            /// Character i supplies bits 5i to 5i+4, least significant first. For example, "1"
            /// followed by eleven "0" gives 1, and "01" followed by ten "0" gives 32.
            /// </summary>
            internal static ulong BaseToUShort(ReadOnlySpan<char> src)
            {
                ulong res = 0;
                res |= _decode[src[0]]; // 11111
                res |= (ulong)_decode[src[1]] << (5 * 1); // 11111
                res |= (ulong)_decode[src[2]] << (5 * 2); // 11111
                res |= (ulong)_decode[src[3]] << (5 * 3); // 11111
                res |= (ulong)_decode[src[4]] << (5 * 4); // 11111
                res |= (ulong)_decode[src[5]] << (5 * 5); // 11111
                res |= (ulong)_decode[src[6]] << (5 * 6); // 11111
                res |= (ulong)_decode[src[7]] << (5 * 7); // 11111
                res |= (ulong)_decode[src[8]] << (5 * 8); // 11111
                res |= (ulong)_decode[src[9]] << (5 * 9); // 11111
                res |= (ulong)_decode[src[10]] << (5 * 10); // 11111
                res |= (ulong)_decode[src[11]] << (5 * 11); // 11111
                return res;
            }

            /// <summary>
            /// Reads eight characters, then shifts left by 4 so they land above the 4 low bits of
            /// _b that belong to _a.
            /// </summary>
            internal static ulong BaseToUShortL(ReadOnlySpan<char> src)
            {
                ulong res = 0;
                res |= _decode[src[0]]; // 11111
                res |= (ulong)_decode[src[1]] << (5 * 1); // 11111
                res |= (ulong)_decode[src[2]] << (5 * 2); // 11111
                res |= (ulong)_decode[src[3]] << (5 * 3); // 11111
                res |= (ulong)_decode[src[4]] << (5 * 4); // 11111
                res |= (ulong)_decode[src[5]] << (5 * 5); // 11111
                res |= (ulong)_decode[src[6]] << (5 * 6); // 11111
                res |= (ulong)_decode[src[7]] << (5 * 7); // 11111

                res <<= 4;
                return res;
            }

            /// <summary>
            /// Reads twelve characters like BaseToUShort, then shifts left by 4 to sit above the 4
            /// low bits of _c that belong to _b, which fills all 64 bits.
            /// </summary>
            internal static ulong BaseToUShortLS(ReadOnlySpan<char> src)
            {
                ulong res = 0;
                res |= _decode[src[0]]; // 11111
                res |= (ulong)_decode[src[1]] << (5 * 1); // 11111
                res |= (ulong)_decode[src[2]] << (5 * 2); // 11111
                res |= (ulong)_decode[src[3]] << (5 * 3); // 11111
                res |= (ulong)_decode[src[4]] << (5 * 4); // 11111
                res |= (ulong)_decode[src[5]] << (5 * 5); // 11111
                res |= (ulong)_decode[src[6]] << (5 * 6); // 11111
                res |= (ulong)_decode[src[7]] << (5 * 7); // 11111
                res |= (ulong)_decode[src[8]] << (5 * 8); // 11111
                res |= (ulong)_decode[src[9]] << (5 * 9); // 11111
                res |= (ulong)_decode[src[10]] << (5 * 10); // 11111
                res |= (ulong)_decode[src[11]] << (5 * 11); // 11111
                res <<= 4;
                return res;
            }

            /// <summary>
            /// Inverse of BaseToUShort: each 5-bit group, lowest first, picks its alphabet
            /// character, and bits 60 to 63, which belong to _b, are not emitted.
            /// </summary>
            internal static void BaseFromUIntData(ulong src, Span<char> dst)
            {
                dst[0] = _alphabet[(int)(src >> (5 * 0) & Base32Mask)];
                dst[1] = _alphabet[(int)(src >> (5 * 1) & Base32Mask)];
                dst[2] = _alphabet[(int)(src >> (5 * 2) & Base32Mask)];
                dst[3] = _alphabet[(int)(src >> (5 * 3) & Base32Mask)];
                dst[4] = _alphabet[(int)(src >> (5 * 4) & Base32Mask)];
                dst[5] = _alphabet[(int)(src >> (5 * 5) & Base32Mask)];
                dst[6] = _alphabet[(int)(src >> (5 * 6) & Base32Mask)];
                dst[7] = _alphabet[(int)(src >> (5 * 7) & Base32Mask)];
                dst[8] = _alphabet[(int)(src >> (5 * 8) & Base32Mask)];
                dst[9] = _alphabet[(int)(src >> (5 * 9) & Base32Mask)];
                dst[10] = _alphabet[(int)(src >> (5 * 10) & Base32Mask)];
                dst[11] = _alphabet[(int)(src >> (5 * 11) & Base32Mask)]; // 11111
            }

            /// <summary>
            /// Drops the 4 low bits that belong to _a, then emits 8 characters from the next 40
            /// bits.
            /// </summary>
            internal static void BaseFromUIntDataL(ulong src, Span<char> dst)
            {
                src >>= 4;
                dst[0] = _alphabet[(int)(src >> (5 * 0) & Base32Mask)];
                dst[1] = _alphabet[(int)(src >> (5 * 1) & Base32Mask)];
                dst[2] = _alphabet[(int)(src >> (5 * 2) & Base32Mask)];
                dst[3] = _alphabet[(int)(src >> (5 * 3) & Base32Mask)];
                dst[4] = _alphabet[(int)(src >> (5 * 4) & Base32Mask)];
                dst[5] = _alphabet[(int)(src >> (5 * 5) & Base32Mask)];
                dst[6] = _alphabet[(int)(src >> (5 * 6) & Base32Mask)];
                dst[7] = _alphabet[(int)(src >> (5 * 7) & Base32Mask)];
            }

            /// <summary>
            /// Drops the 4 low bits that belong to _b, then emits 12 characters from the remaining
            /// 60 bits.
            /// </summary>
            internal static void BaseFromUIntDataLS(ulong src, Span<char> dst)
            {
                src >>= 4;
                dst[0] = _alphabet[(int)(src >> (5 * 0) & Base32Mask)];
                dst[1] = _alphabet[(int)(src >> (5 * 1) & Base32Mask)];
                dst[2] = _alphabet[(int)(src >> (5 * 2) & Base32Mask)];
                dst[3] = _alphabet[(int)(src >> (5 * 3) & Base32Mask)];
                dst[4] = _alphabet[(int)(src >> (5 * 4) & Base32Mask)];
                dst[5] = _alphabet[(int)(src >> (5 * 5) & Base32Mask)];
                dst[6] = _alphabet[(int)(src >> (5 * 6) & Base32Mask)];
                dst[7] = _alphabet[(int)(src >> (5 * 7) & Base32Mask)];
                dst[8] = _alphabet[(int)(src >> (5 * 8) & Base32Mask)];
                dst[9] = _alphabet[(int)(src >> (5 * 9) & Base32Mask)];
                dst[10] = _alphabet[(int)(src >> (5 * 10) & Base32Mask)];
                dst[11] = _alphabet[(int)(src >> (5 * 11) & Base32Mask)]; // 11111
            }
        }
    }

    public static class PackSourceKindUtils
    {
        /// <summary>
        /// True for exactly two kinds; every other kind gives false.
        /// </summary>
        public static bool IsCommunitySource(PackSourceKind packSourceKind) =>
            packSourceKind == PackSourceKind.BrModIo || packSourceKind == PackSourceKind.Repository;
    }

    /// <summary>Content Addresses must be valid Content URIs to participate in serialization.<br /></summary>
    [Serializable]
    public struct SerializedContentAddress
    {
        /// <summary>
        /// Only the URI string is stored, hidden from the inspector, so the address survives Unity
        /// serialization as text.
        /// </summary>
        [SerializeField, HideInInspector] string _str;

        /// <summary>
        /// Null and empty both count as not created.
        /// </summary>
        public bool IsCreated => !string.IsNullOrEmpty(_str);

        SerializedContentAddress(ContentAddress data) => _str = data.Uri;

        public static implicit operator SerializedContentAddress(ContentAddress src) => new SerializedContentAddress(src);

        /// <summary>
        /// A string that does not parse as a content URI converts to a default ContentAddress
        /// instead of throwing.
        /// </summary>
        public static implicit operator ContentAddress(SerializedContentAddress src) =>
            ContentAddress.Utils.TryParseContentUri(src._str.AsSpan(), out var res)
            == ContentAddress.ParseResult.Success
                ? res
                : default;

        public override string ToString() => _str;
    }

    /// <summary>Source-relative id, uniquely representable as a 32-character/128-bit hexadecimal string.<br/></summary>
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    public readonly struct SourceLocalPackId : IEquatable<SourceLocalPackId>
    {
        /// <summary>
        /// Each of the four words holds its 8 hex digits byte-reversed, as done by Reverse.
        /// </summary>
        readonly uint4 _dataA;

        public SourceLocalPackId(uint4 data) => _dataA = data;

        public bool Equals(SourceLocalPackId other) => _dataA.Equals(other._dataA);

        enum ParseResult
        {
            InvalidLength,
            Success,
            Invalid
        }

        /// <summary>
        /// Splits the 32 digits into four 8-digit groups parsed as hex words x, y, z and w. The
        /// &amp;= runs all four parses and fails if any one fails. HexNumber accepts both letter
        /// cases and also leading or trailing white space within a group.
        /// </summary>
        static ParseResult TryParseImpl(ReadOnlySpan<char> hex, out SourceLocalPackId res)
        {
            const int c_idLength = 32;
            if (hex.Length != c_idLength)
            {
                res = default;
                return ParseResult.InvalidLength;
            }

            bool ok = uint.TryParse(hex.Slice(0x00, 0x08), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint id48);
            ok &= uint.TryParse(hex.Slice(0x08, 0x08), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint id47);
            ok &= uint.TryParse(hex.Slice(0x10, 0x08), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint id46);
            ok &= uint.TryParse(hex.Slice(0x18, 0x08), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint id45);
            if (ok)
            {
                // On a little-endian machine, the group "01020304" parses to 0x01020304 and is
                // stored as 0x04030201.
                res = new SourceLocalPackId(new uint4(Reverse(id48), Reverse(id47), Reverse(id46), Reverse(id45)));
                return ParseResult.Success;
            }

            res = default;
            return ParseResult.Invalid;
        }

        public override int GetHashCode() => _dataA.GetHashCode();

        /// <summary>
        /// Reverses each word back and prints it as 8 lowercase digits, so parsing the result gives
        /// the same data.
        /// </summary>
        public string ToHexString() => Reverse(_dataA.x).ToString("x8") + Reverse(_dataA.y).ToString("x8") + Reverse(_dataA.z).ToString("x8") + Reverse(_dataA.w).ToString("x8");

        public override string ToString() => "SLPackId[" + ToHexString() + "]";

        public uint4 GetRawData() => _dataA;

        /// <summary>
        /// Builds a word from the value's in-memory bytes with the first byte most significant.
        /// This swaps byte order on a little-endian machine, and applying it twice returns the
        /// input.
        /// </summary>
        unsafe static uint Reverse(uint value)
        {
            // ReSharper disable once RedundantCast
            byte* data = (byte*)&value;

              return ((uint)data[0] << 0x18) + ((uint)data[1] << 0x10) + ((uint)data[2] << 0x08) + data[3];
        }

        public static bool TryParseFromHexString(ReadOnlySpan<char> hex, out SourceLocalPackId res) => TryParseImpl(hex, out res) == ParseResult.Success;
        public static bool TryParseFromHexString(string hex, out SourceLocalPackId res) => TryParseImpl(hex.AsSpan(), out res) == ParseResult.Success;
    }

    /// <summary>
    /// One array per attribute; as PackForSingleEntry builds them, index i in every array describes
    /// the same entry.
    /// </summary>
    public struct PackDbEntriesV0
    {
        public BSR.Array<ContentGuid> Ids;

        public BSR.Array<BSR.String> Names;

        public BSR.Array<BSR.String> Descriptions;

        public BSR.Array<BSR.String> Groups;

        public BSR.Array<DbGroupTag.Packed> GroupTags;

        /// <summary>
        /// One <see cref="BSR.Array{T}"/> of tags for each entry
        /// </summary>
        public BSR.Array<BSR.Array<BSR.String>> TagSets;

        public BSR.Array<ContentState> States;

        public BSR.Array<ContentAddress.Packed> Icons;

        public BSR.Array<DbContentKind> DbContentKinds;

        /// <summary>Convenience method for test content.<br/></summary>
        public static void PackForSingleEntry<V>(
            ref Builder<V> builder,
            ref PackDbEntriesV0 root,
            DbContentKind contentKind,
            ContentGuid contentId,
            string name,
            ContentAddress iconAddress,
            string groupName,
            string groupTagName,
            int groupTagOrder) where V : unmanaged
        {
            // Every array is allocated with one element before any is filled, so the single entry
            // sits at index 0 across all of them.
            var ids = builder.Allocate(ref root.Ids, 1);
            var names = builder.Allocate(ref root.Names, 1);
            var descriptions = builder.Allocate(ref root.Descriptions, 1);
            var groups = builder.Allocate(ref root.Groups, 1);
            var groupTags = builder.Allocate(ref root.GroupTags, 1);
            var tagSets = builder.Allocate(ref root.TagSets, 1);
            var states = builder.Allocate(ref root.States, 1);
            var icons = builder.Allocate(ref root.Icons, 1);
            var dbContentKinds = builder.Allocate(ref root.DbContentKinds, 1);

            ids.ElementRef(0) = contentId;
            builder.Pack(ref names.ElementRef(0), name);
            // The description is an empty string, and the tag set below is allocated with zero
            // tags.
            builder.Pack(ref descriptions.ElementRef(0), "");
            builder.Pack(ref groups.ElementRef(0), groupName);
            ref var groupTag = ref groupTags.ElementRef(0);
            groupTag.Order = groupTagOrder;
            builder.Pack(ref groupTag.Name, groupTagName);
            builder.Allocate<BSR.String>(ref tagSets.ElementRef(0), 0);
            // New entries start in ContentState.Normal.
            states.ElementRef(0) = ContentState.Normal;
            // The icon address packs itself through the same builder into its slot.
            iconAddress.Pack(ref builder, ref icons.ElementRef(0));
            dbContentKinds.ElementRef(0) = contentKind;
        }
    }
}
