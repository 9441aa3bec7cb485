/*
 * Represents a content item by a canonical URI string and converts it between three forms. The
 * forms are the string, its parsed parts (source kind, optional source path, pack id, optional MD5
 * version, content reference) and unmanaged Packed structs written through a BSR.Builder.
 * Utils.PartsToContentUri formats parts into a string, and Utils.TryParseContentUriToParts reads
 * them back. The ContentAddress constructor runs both, so any Uri it sets is the re-formatted form
 * of what was parsed. Packing parses the Uri again and stores the source path in builder storage;
 * Intern can later point the source at a separate character buffer, and ToUri rebuilds a string
 * from whichever buffer is current.
 */
using System;
using System.Runtime.InteropServices;
using Bounce;
using Bounce.Unmanaged;
using TaleSpire;
using UnityEngine;

namespace TaleSpire.ContentManagement
{
    /// <summary>
    /// Immutable wrapper whose only state is the URI. A default instance holds a null Uri, which
    /// converts to an empty span, so parsing it yields FragmentMissing and Pack's assertion fails.
    /// </summary>
    public readonly struct ContentAddress
    {
        /// <summary>
        /// Set only by the private constructor, in normalized form; null in default instances.
        /// </summary>
        public readonly string Uri;

        /// <summary>
        /// Parses and re-formats the input rather than keeping it as given, so two strings that
        /// parse to the same parts store the same Uri.
        /// </summary>
        private ContentAddress(string uri)
        {
            BDebug.AssertHard(Utils.TryNormalizeContentUri(uri, out string normalized) == ParseResult.Success, "Invalid uri passed to ContentAddress constructor");
            
            // normalized is non-null only when the result is Success, which the assertion above
            // requires.
            Uri = normalized!;
        }

        /// <summary>
        /// Overload without a pack version: it passes a default MD5, which FormatPackId omits, so
        /// the pack id appears as bare hex.
        /// </summary>
        public static ContentAddress CreateFromParts(PackSourceKind packSourceKind, ReadOnlySpan<char> contentSource, SourceLocalPackId packId, ContentGuid contentId) 
            => CreateFromParts(packSourceKind, contentSource, packId, default, new ContentRef(contentId));

        public static ContentAddress CreateFromParts(PackSourceKind packSourceKind, ReadOnlySpan<char> contentSource, SourceLocalPackId packId, MD5 packVersion, ContentGuid contentId)
            => CreateFromParts(packSourceKind, contentSource, packId, packVersion, new ContentRef(contentId));

        /// <summary>
        /// Wraps an atlas region in a ContentRef in place of a content guid.
        /// </summary>
        public static ContentAddress CreateFromParts(PackSourceKind packSourceKind, ReadOnlySpan<char> contentSource, SourceLocalPackId packId, MD5 packVersion, AtlasRegion region) 
            => CreateFromParts(packSourceKind, contentSource, packId, packVersion, new ContentRef(region));

        /// <summary>
        /// Every overload ends here. allowDefaultContentRef is false, so a default ContentRef fails
        /// the assertion in PartsToContentUri, and the resulting string is parsed and formatted
        /// once more by the constructor.
        /// </summary>
        public static ContentAddress CreateFromParts(PackSourceKind packSourceKind, ReadOnlySpan<char> contentSource, SourceLocalPackId packId, MD5 packVersion, ContentRef contentRef)
            => new ContentAddress(Utils.PartsToContentUri(packSourceKind, contentSource, packId, packVersion, contentRef, false));

        /// <summary>
        /// Reserves room for a Packed in the builder, located by ptr, and fills that slot in place.
        /// </summary>
        public void Pack<V>(ref BSR.Builder<V> builder, ref BSR.Ptr<Packed> ptr) where V : unmanaged {
            ref Packed packed = ref builder.Allocate<Packed>(ref ptr);
            Pack(ref builder, ref packed);
        }

        /// <summary>
        /// Fills an existing Packed slot by parsing Uri again. The parsed version is not written,
        /// because Packed has no field for it.
        /// </summary>
        public void Pack<V>(ref BSR.Builder<V> builder, ref Packed packed) where V : unmanaged {
            BDebug.AssertHard(Utils.TryParseContentUriToParts(Uri, out var packSourceKind, out var packSourcePath, out var sourceLocalPackId, out var version, out var contentRef) == ParseResult.Success, "Invalid Uri found in ContentAddress");
            // CreateIncomplete leaves PackId default, and its null _internedPtr reads as interned;
            // the next line must run to store the path and the uninterned sentinel.
            packed = Packed.CreateIncomplete(contentRef);
            Packed.SemiInternedPackId.Pack(ref builder, ref packed.PackId, sourceLocalPackId, packSourceKind, packSourcePath);
        }
        
        /// <summary>
        /// Sequential-layout form kept in builder memory: a content reference plus a pack id whose
        /// source path lives either in builder storage or in an interned buffer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct Packed
        {
            public SemiInternedPackId PackId;
            public readonly ContentRef ContentRef;

            private Packed(ContentRef contentRef) {
                this.ContentRef = contentRef;
                PackId = default;
            }

            /// <summary>
            /// Leaves PackId default; callers fill it with SemiInternedPackId.Pack, as
            /// ContentAddress.Pack does.
            /// </summary>
            public static Packed CreateIncomplete(ContentRef contentRef) => new Packed(contentRef);

            public bool TryGetAsContentId(out ContentGuid contentId) => ContentRef.TryGetAsContentId(out contentId);

            /// <summary>
            /// Rebuilds a content URI from the current path buffer. Version is passed as default,
            /// so the result has no "-version" suffix.
            /// </summary>
            public unsafe string ToUri() {
                PackId.PackSource.GetInternals(out bool isInterned, out char* internedPtr, out char* packSourcePathPtr, out ushort packSourcePathLength, out PackSourceKind packSourceKind);
                
                return Utils.PartsToContentUri(packSourceKind, PathToSpan(packSourcePathPtr, packSourcePathLength), PackId.SourceLocalPackId, default, ContentRef, false);
            }
            
            /// <summary>
            /// A null pointer, as returned for a source with no path, becomes an empty span instead
            /// of being read.
            /// </summary>
            private static unsafe ReadOnlySpan<char> PathToSpan(char* packSourcePathPtr, ushort packSourcePathLength) => packSourcePathPtr == null ? default : new ReadOnlySpan<char>(packSourcePathPtr, packSourcePathLength);

            /// <summary>
            /// Pack id plus its source. The source-local id is fixed at construction, while
            /// PackSource is filled by Pack or ConstructClone.
            /// </summary>
            [StructLayout(LayoutKind.Sequential)]
            public struct SemiInternedPackId
            {
                public readonly SourceLocalPackId SourceLocalPackId;
                public SemiInternedPackSource PackSource;
                public SemiInternedPackId(SourceLocalPackId sourceLocalPackId) {
                    this.SourceLocalPackId = sourceLocalPackId;
                    PackSource = default;
                }

                /// <summary>
                /// Overwrites the whole slot with a fresh id before packing the source, so nothing
                /// from earlier contents survives.
                /// </summary>
                public static void Pack<V>(ref BSR.Builder<V> builder, ref SemiInternedPackId packed, SourceLocalPackId sourceLocalPackId, PackSourceKind packSourceKind, ReadOnlySpan<char> contentSource) where V : unmanaged {
                    packed = new SemiInternedPackId(sourceLocalPackId);
                    SemiInternedPackSource.Pack(ref builder, ref packed.PackSource, packSourceKind, contentSource);
                }
                /// <summary>
                /// Builds dst with its own builder string for the path. The clone starts uninterned
                /// even when src was interned.
                /// </summary>
                public static void ConstructClone<T>(ref BSR.Builder<T> builder, ref SemiInternedPackId dst, ref SemiInternedPackId src) where T : unmanaged {
                    dst = new SemiInternedPackId(src.SourceLocalPackId);
                    SemiInternedPackSource.ConstructClone(ref builder, ref dst.PackSource, ref src.PackSource);
                }

                /// <summary>
                /// Formats only the pack part, with no '#fragment', again with a default version.
                /// </summary>
                public unsafe string ToUri() {
                    PackSource.GetInternals(out bool isInterned, out char* internedPtr, out char* packSourcePathPtr, out ushort packSourcePathLength, out PackSourceKind packSourceKind);
                    
                    return Utils.PartsToPackUri(packSourceKind, PathToSpan(packSourcePathPtr, packSourcePathLength), SourceLocalPackId, default);
                }
            }

            /// <summary>
            /// Holds the source kind and path. Readers take the path from the BSR.String, or from
            /// the pointer given to Intern once that has been called.
            /// </summary>
            [StructLayout(LayoutKind.Sequential)]
            public struct SemiInternedPackSource
            {
                /// <summary>
                /// Sentinel for _internedPtr meaning "not interned". Any other value, null
                /// included, counts as interned.
                /// </summary>
                const long UNINTERNED_POINTER_VALUE = long.MaxValue;

                /// <summary>
                /// Holds either the sentinel or the interned buffer. A zero-initialized struct has
                /// null here and so reads as interned until Pack or ConstructClone sets the
                /// sentinel.
                /// </summary>
                private unsafe char* _internedPtr;
                private BSR.String _packSourcePath;
                private PackSourceKind _packSourceKind;

                /// <summary>
                /// Allowed once, after Pack or ConstructClone. The two path asserts require a null
                /// pointer exactly when there is no valid path and a non-null one whenever there
                /// is. The buffer is later read with _packSourcePath's length, so it must hold at
                /// least that many chars.
                /// </summary>
                public unsafe void Intern(char* internedPtr) {
                    BDebug.AssertHard(!GetIsInterned(), "already interned");
                    BDebug.AssertHard(internedPtr != null || !_packSourcePath.IsValid, "invalid null intern [0]");
                    BDebug.AssertHard(_packSourcePath.IsValid || internedPtr == null, "invalid null intern [1]");

                    _internedPtr = internedPtr;
                }
            
                /// <summary>
                /// Chooses the buffer callers read: the interned pointer if set, else the builder
                /// string, else a null pointer with length 0.
                /// </summary>
                public unsafe void GetInternals(out bool isInterned, out char* internedPtr, out char* packSourcePathPtr, out ushort packSourcePathLength, out PackSourceKind packSourceKind) {
                    isInterned = GetIsInterned();
                    internedPtr = _internedPtr;

                    if (isInterned) {
                        packSourcePathPtr = internedPtr;
                        // Length comes from the builder string even in the interned case. The
                        // ushort cast keeps only the low 16 bits, so a 65,536-char path would
                        // report length 0.
                        packSourcePathLength = (ushort)_packSourcePath.Length;
                    } else if (_packSourcePath.IsValid) {
                        packSourcePathPtr = (char*)_packSourcePath.GetUnsafePtr();
                        packSourcePathLength = (ushort)_packSourcePath.Length;
                    } else {
                        packSourcePathPtr = null;
                        packSourcePathLength = 0;
                    }

                    packSourceKind = _packSourceKind;
                }

                /// <summary>
                /// Compares the pointer's bit pattern with the sentinel.
                /// </summary>
                private unsafe bool GetIsInterned() => (ulong)_internedPtr != UNINTERNED_POINTER_VALUE;

                /// <summary>
                /// Stores contentSource through builder.Pack and marks the source uninterned; this
                /// replaces the default, seemingly interned state.
                /// </summary>
                public static unsafe void Pack<V>(ref BSR.Builder<V> builder, ref SemiInternedPackSource packed, PackSourceKind packSourceKind, ReadOnlySpan<char> contentSource) where V : unmanaged {
                    builder.Pack(ref packed._packSourcePath, contentSource);
                    packed._packSourceKind = packSourceKind;
                    packed._internedPtr = (char*)(ulong)UNINTERNED_POINTER_VALUE;
                }
            
                /// <summary>
                /// Takes the path from src's builder string via GetString, ignoring any interned
                /// pointer, and resets dst to uninterned.
                /// </summary>
                public static unsafe void ConstructClone<T>(ref BSR.Builder<T> builder, ref SemiInternedPackSource dst, ref SemiInternedPackSource src) where T : unmanaged {
                    builder.Pack(ref dst._packSourcePath, src._packSourcePath.GetString());
                    dst._packSourceKind = src._packSourceKind;
                    dst._internedPtr = (char*)(ulong)UNINTERNED_POINTER_VALUE;
                }
            }
        }
        
        /// <summary>
        /// Matches Packed except that its pack id carries an MD5 Version after PackSource, so its
        /// memory layout differs and the two types are not interchangeable.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct PackedV1
        {
            public SemiInternedPackId PackId;
            public readonly ContentRef ContentRef;

            private PackedV1(ContentRef contentRef) {
                this.ContentRef = contentRef;
                PackId = default;
            }

            public static PackedV1 CreateIncomplete(ContentRef contentRef) => new PackedV1(contentRef);

            public bool TryGetAsContentId(out ContentGuid contentId) => ContentRef.TryGetAsContentId(out contentId);

            public unsafe string ToUri() {
                PackId.PackSource.GetInternals(out bool isInterned, out char* internedPtr, out char* packSourcePathPtr, out ushort packSourcePathLength, out PackSourceKind packSourceKind);
                // Passes PackId.Version, which FormatPackId appends after a dash unless it is
                // default.
                return Utils.PartsToContentUri(packSourceKind, PathToSpan(packSourcePathPtr, packSourcePathLength), PackId.SourceLocalPackId, PackId.Version, ContentRef, false);
            }
            
            private static unsafe ReadOnlySpan<char> PathToSpan(char* packSourcePathPtr, ushort packSourcePathLength) => packSourcePathPtr == null ? default : new ReadOnlySpan<char>(packSourcePathPtr, packSourcePathLength);

            [StructLayout(LayoutKind.Sequential)]
            public struct SemiInternedPackId
            {
                public readonly SourceLocalPackId SourceLocalPackId;
                public SemiInternedPackSource PackSource;
                /// <summary>
                /// Set to default by the constructor, which Pack and ConstructClone both use.
                /// </summary>
                public readonly MD5 Version;
                public SemiInternedPackId(SourceLocalPackId sourceLocalPackId) {
                    this.SourceLocalPackId = sourceLocalPackId;
                    PackSource = default;
                    Version = default;
                }

                public static void Pack<V>(ref BSR.Builder<V> builder, ref SemiInternedPackId packed, SourceLocalPackId sourceLocalPackId, PackSourceKind packSourceKind, ReadOnlySpan<char> contentSource) where V : unmanaged {
                    packed = new SemiInternedPackId(sourceLocalPackId);
                    SemiInternedPackSource.Pack(ref builder, ref packed.PackSource, packSourceKind, contentSource);
                }
                public static void ConstructClone<T>(ref BSR.Builder<T> builder, ref SemiInternedPackId dst, ref SemiInternedPackId src) where T : unmanaged {
                    dst = new SemiInternedPackId(src.SourceLocalPackId);
                    SemiInternedPackSource.ConstructClone(ref builder, ref dst.PackSource, ref src.PackSource);
                }

                public unsafe string ToUri() {
                    PackSource.GetInternals(out bool isInterned, out char* internedPtr, out char* packSourcePathPtr, out ushort packSourcePathLength, out PackSourceKind packSourceKind);
                    return Utils.PartsToPackUri(packSourceKind, PathToSpan(packSourcePathPtr, packSourcePathLength), SourceLocalPackId, Version);
                }
            }

            /// <summary>
            /// Follows the same sentinel and interning rules as Packed.SemiInternedPackSource.
            /// </summary>
            [StructLayout(LayoutKind.Sequential)]
            public struct SemiInternedPackSource
            {
                const long UNINTERNED_POINTER_VALUE = long.MaxValue;

                private unsafe char* _internedPtr;
                private BSR.String _packSourcePath;
                private PackSourceKind _packSourceKind;

                public unsafe void Intern(char* internedPtr) {
                    BDebug.AssertHard(!GetIsInterned(), "already interned");
                    BDebug.AssertHard(internedPtr != null || !_packSourcePath.IsValid, "invalid null intern [0]");
                    BDebug.AssertHard(_packSourcePath.IsValid || internedPtr == null, "invalid null intern [1]");

                    _internedPtr = internedPtr;
                }
            
                public unsafe void GetInternals(out bool isInterned, out char* internedPtr, out char* packSourcePathPtr, out ushort packSourcePathLength, out PackSourceKind packSourceKind) {
                    isInterned = GetIsInterned();
                    internedPtr = _internedPtr;

                    if (isInterned) {
                        packSourcePathPtr = internedPtr;
                        packSourcePathLength = (ushort)_packSourcePath.Length;
                    } else if (_packSourcePath.IsValid) {
                        packSourcePathPtr = (char*)_packSourcePath.GetUnsafePtr();
                        packSourcePathLength = (ushort)_packSourcePath.Length;
                    } else {
                        packSourcePathPtr = null;
                        packSourcePathLength = 0;
                    }

                    packSourceKind = _packSourceKind;
                }

                private unsafe bool GetIsInterned() => (ulong)_internedPtr != UNINTERNED_POINTER_VALUE;

                public static unsafe void Pack<V>(ref BSR.Builder<V> builder, ref SemiInternedPackSource packed, PackSourceKind packSourceKind, ReadOnlySpan<char> contentSource) where V : unmanaged {
                    builder.Pack(ref packed._packSourcePath, contentSource);
                    packed._packSourceKind = packSourceKind;
                    packed._internedPtr = (char*)(ulong)UNINTERNED_POINTER_VALUE;
                }
            
                public static unsafe void ConstructClone<T>(ref BSR.Builder<T> builder, ref SemiInternedPackSource dst, ref SemiInternedPackSource src) where T : unmanaged {
                    builder.Pack(ref dst._packSourcePath, src._packSourcePath.GetString());
                    dst._packSourceKind = src._packSourceKind;
                    dst._internedPtr = (char*)(ulong)UNINTERNED_POINTER_VALUE;
                }
            }
        }

        /// <summary>
        /// String-side conversions: parsing a content URI into parts, formatting parts back, and
        /// the pack-id rules both sides share.
        /// </summary>
        public static class Utils
        {
            /// <summary>
            /// On failure contentAddress is default with a null Uri. On success the normalized
            /// string is parsed and formatted once more by the constructor.
            /// </summary>
            public static ParseResult TryParseContentUri(ReadOnlySpan<char> src, out ContentAddress contentAddress) {
                var result = TryNormalizeContentUri(src, out var normalized);
                contentAddress = result != ParseResult.Success ? default : new ContentAddress(normalized!);
                return result;
            }

            /// <summary>
            /// Normalizes by a parse-then-format round trip. For example, "br:" + id + "#" + guid
            /// parses to BrModIo with no path, that id and a default version, then is rebuilt from
            /// those parts.
            /// </summary>
            public static ParseResult TryNormalizeContentUri(ReadOnlySpan<char> src, out string? normalized) {
                var parseResult = TryParseContentUriToParts(src, out var packSourceKind, out var packSourcePath, out var packId, out var version, out var @ref);
                normalized = parseResult != ParseResult.Success ? default : PartsToContentUri(packSourceKind, packSourcePath, packId, version, @ref, false);
                return parseResult;
            }
        
            /// <summary>
            /// Maps each source kind to its scheme. Https uses only the path and Unknown uses
            /// nothing, so their pack id and version are dropped; Repository is the only kind that
            /// writes both path and id.
            /// </summary>
            public static string PartsToPackUri(PackSourceKind packSourceKind, ReadOnlySpan<char> packSourcePath, in SourceLocalPackId packId, MD5 packVersion) {
                // A default pack id passes this check only for Https and Unknown.
                BDebug.AssertHard(PackIdValidForSource(packSourceKind, packId), "Pack-id was {0} which is invalid for {1} content", packId, packSourceKind);
                return packSourceKind switch {
                    PackSourceKind.Invalid => throw new Exception("Invalid content source kind"),
                    PackSourceKind.BrModIo => "br:" + FormatPackId(packId, packVersion), 
                    PackSourceKind.BrHeroForge => "brhf:" + FormatPackId(packId, packVersion), 
                    PackSourceKind.BrEldritchFoundry => "bref:" + FormatPackId(packId, packVersion), 
                    PackSourceKind.BrTitanCraft => "brtc:" + FormatPackId(packId, packVersion), 
                    PackSourceKind.Repository => $"repo://{packSourcePath.ToString()}/{FormatPackId(packId, packVersion)}", 
                    PackSourceKind.Https => $"https://{packSourcePath.ToString()}",
                    PackSourceKind.Unknown => "?:",
                    PackSourceKind.Internal => ":" + FormatPackId(packId, packVersion),
                    PackSourceKind.Unmanaged => $"unmanaged:" + FormatPackId(packId, packVersion),
                    PackSourceKind.Injected => "injected:" + FormatPackId(packId, packVersion),
                    _ => throw new ArgumentOutOfRangeException(nameof(packSourceKind), packSourceKind, null)
                };
            }

            /// <summary>
            /// Appends '#' and the reference's fragment to the pack URI. The reference must be
            /// non-default unless allowDefaultContentRef is true.
            /// </summary>
            public static string PartsToContentUri(PackSourceKind packSourceKind, ReadOnlySpan<char> packSourcePath, in SourceLocalPackId packId, in MD5 packVersion, in ContentRef contentRef, bool allowDefaultContentRef)
            {
                var packUri = PartsToPackUri(packSourceKind, packSourcePath, packId, packVersion);
                BDebug.AssertHard(!contentRef.Equals(default) || allowDefaultContentRef, "Content-id was default");
                return packUri + '#' + contentRef.ToFragmentString();
            }

            /// <summary>
            /// True for every kind except Repository and Https, the only two schemes whose path
            /// TryParsePackSourceToParts reads.
            /// </summary>
            public static bool SourcePathShouldBeNull(PackSourceKind packSourceKind) {
                return packSourceKind != PackSourceKind.Repository && packSourceKind != PackSourceKind.Https;
            }

            /// <summary>
            /// Worked cases: a non-default id is valid for any kind. A default id is valid with
            /// Https or Unknown and invalid with BrModIo.
            /// </summary>
            private static bool PackIdValidForSource(PackSourceKind sourceKind, in SourceLocalPackId packId) => !(packId.Equals(default) && sourceKind != PackSourceKind.Https) || sourceKind == PackSourceKind.Unknown;

            /// <summary>
            /// Maps the text before the first colon to a kind. Matching is exact and
            /// case-sensitive; an empty scheme (a URI starting with ':') means Internal, and
            /// anything unmatched, such as "BR", gives Invalid rather than throwing.
            /// </summary>
            private static PackSourceKind SafeParseScheme(ReadOnlySpan<char> src) {
                if (src.Length == 0) {
                    return PackSourceKind.Internal;
                }
                if (src.SequenceEqual("?")) {
                    return PackSourceKind.Unknown;
                }
                if (src.SequenceEqual("unmanaged")) {
                    return PackSourceKind.Unmanaged;
                }
                if (src.SequenceEqual("repo")) {
                    return PackSourceKind.Repository;
                }
                if (src.SequenceEqual("https")) {
                    return PackSourceKind.Https;
                }
                if (src.SequenceEqual("brhf")) {
                    return PackSourceKind.BrHeroForge;
                }
                if (src.SequenceEqual("brtc")) {
                    return PackSourceKind.BrTitanCraft;
                }
                if (src.SequenceEqual("bref")) {
                    return PackSourceKind.BrEldritchFoundry;
                }
                if (src.SequenceEqual("br")) {
                    return PackSourceKind.BrModIo;
                }
                
                return PackSourceKind.Invalid;
            }

            /// <summary>
            /// Splits at the single '#'. The part before goes to TryParsePackSourceToParts, and the
            /// part after must parse as a ContentRef of one of two exact lengths.
            /// </summary>
            public static ParseResult TryParseContentUriToParts(ReadOnlySpan<char> src, out PackSourceKind packSourceKind, out ReadOnlySpan<char> packSourcePath, out SourceLocalPackId sourceLocalPackId, out MD5 version, out ContentRef contentRef) {
                var fragmentIndex = src.IndexOf('#');
                if (fragmentIndex == -1) {
                    packSourceKind = PackSourceKind.Invalid;
                    packSourcePath = default;
                    sourceLocalPackId = default;
                    contentRef = default;
                    version = default;
                    return ParseResult.FragmentMissing;
                }

                // A second '#' anywhere is rejected, since the split point would then be
                // ambiguous.
                if (src.LastIndexOf('#') != fragmentIndex) {
                    packSourceKind = PackSourceKind.Invalid;
                    packSourcePath = default;
                    sourceLocalPackId = default;
                    contentRef = default;
                    version = default;
                    return ParseResult.InvalidMultipleFragments;
                }
            
                var fragment = src.Slice(fragmentIndex + 1);
                var packPart = src.Slice(0, fragmentIndex);

                // Failures in the pack part return early with that part's own result, such as
                // InvalidScheme or InvalidPackId.
                var packUriPartsResult = TryParsePackSourceToParts(packPart, out packSourceKind, out packSourcePath, out sourceLocalPackId, out version);
                if (packUriPartsResult != ParseResult.Success) {
                    contentRef = default;
                    return packUriPartsResult;
                }
            
                // Accepts a bare guid of exactly guidHexStrLen chars, or the longer
                // guid-plus-index-plus-dimension form. The length checks run first, so
                // ContentRef.TryParse sees only fragments of an accepted size.
                if (fragment.Length == ContentGuid.guidHexStrLen && ContentRef.TryParse(fragment.Slice(0, ContentGuid.guidHexStrLen), out contentRef)) {
                    return ParseResult.Success;
                }
                else if (fragment.Length == ContentGuid.guidHexStrLen + 2 + AtlasRegion.indexHexStrLen + 2 + AtlasRegion.dimensionHexStrLen && ContentRef.TryParse(fragment.Slice(0, ContentGuid.guidHexStrLen + 2 + AtlasRegion.indexHexStrLen + 2 + AtlasRegion.dimensionHexStrLen), out contentRef)) {
                    return ParseResult.Success;
                }

                // Reached when the fragment matches neither length or ContentRef rejects it.
                packSourceKind = PackSourceKind.Invalid;
                packSourcePath = default;
                sourceLocalPackId = default;
                contentRef = default;
                return ParseResult.InvalidContentId;
            }

            /// <summary>
            /// Accepts exactly 32 chars of pack id, or 32 chars followed by '-' at index 32 and an
            /// MD5. A 32-char id alone gives a default version, while "id-X" also needs
            /// MD5.TryParse to accept X; a 33-char input ending in '-' hands MD5.TryParse an empty
            /// span.
            /// </summary>
            private static bool TryParseSourceLocalPackIdAndVersion(ReadOnlySpan<char> src, out SourceLocalPackId sourceLocalPackId, out MD5 version) {
                if (src.Length == 32) {
                    version = default;
                    return SourceLocalPackId.TryParseFromHexString(src, out sourceLocalPackId);
                }

                if (src.Length < 33 || src[32] != '-') {
                    sourceLocalPackId = default;
                    version = default;
                    return false;
                }
                
                if (!SourceLocalPackId.TryParseFromHexString(src.Slice(0, 32), out sourceLocalPackId)) {
                    version = default;
                    return false;
                }

                // If this fails, sourceLocalPackId keeps its parsed value; both callers reset
                // every output on a false return.
                if (!MD5.TryParse(src.Slice(33), out version)) {
                    return false;
                }
                
                return true;
            }

            /// <summary>
            /// Splits at the first colon, so later colons, such as one in an https path, stay in
            /// the remainder. The scheme then decides how the remainder is read.
            /// </summary>
            public static ParseResult TryParsePackSourceToParts(ReadOnlySpan<char> src, out PackSourceKind packSourceKind, out ReadOnlySpan<char> packSourcePath, out SourceLocalPackId sourceLocalPackId, out MD5 version) {
                if (!src.TryGetIndexOf(':', out var colonIndex)) {
                    packSourceKind = PackSourceKind.Invalid;
                    packSourcePath = default;
                    sourceLocalPackId = default;
                    version = default;
                    return ParseResult.InvalidScheme;
                }
            
                var postColon = src.Slice(colonIndex + 1);

                var schemePart = src.Slice(0, colonIndex);
                var schemeResult = SafeParseScheme(schemePart);
                
                switch (schemeResult) {
                    case PackSourceKind.Invalid:
                        packSourceKind = PackSourceKind.Invalid;
                        packSourcePath = default;
                        sourceLocalPackId = default;
                        version = default;
                        return ParseResult.InvalidScheme;
                    case PackSourceKind.Repository: {
                        if (!postColon.StartsWith("//")) {
                            packSourceKind = PackSourceKind.Invalid;
                            packSourcePath = default;
                            sourceLocalPackId = default;
                            version = default;
                            return ParseResult.MalformedUri;
                        }

                        // packIndex is the last '/' after the colon and must lie past the leading
                        // "//". For example, "//a/b/ID" gives packIndex 5, path "a/b" and pack
                        // part "ID", while "//" alone gives packIndex 1 and fails.
                        if (!postColon.TryGetLastIndexOf('/', out var packIndex) || packIndex < 2) {
                            packSourceKind = PackSourceKind.Invalid;
                            packSourcePath = default;
                            sourceLocalPackId = default;
                            version = default;
                            return ParseResult.MalformedRepoUri;
                        }

                        packSourcePath = postColon.Slice(2, packIndex - 2);
                        var packPart = postColon.Slice(packIndex + 1);

                        if (!TryParseSourceLocalPackIdAndVersion(packPart, out sourceLocalPackId, out version)) {
                            packSourceKind = PackSourceKind.Invalid;
                            packSourcePath = default;
                            sourceLocalPackId = default;
                            version = default;
                            return ParseResult.InvalidPackId;
                        }
                        
                        packSourceKind = PackSourceKind.Repository;
                        break;
                    }
                    // Keeps everything after "//" as the path and sets no pack id or version.
                    case PackSourceKind.Https:
                        if (!postColon.StartsWith("//")) {
                            packSourceKind = PackSourceKind.Invalid;
                            packSourcePath = default;
                            sourceLocalPackId = default;
                            version = default;
                            return ParseResult.MalformedUri;
                        }

                        packSourcePath = postColon.Slice(2);
                        sourceLocalPackId = default;
                        version = default;
                        packSourceKind = PackSourceKind.Https;
                        break;
                    // Requires nothing after the colon, matching the "?:" that PartsToPackUri
                    // writes for Unknown.
                    case PackSourceKind.Unknown:
                        if (postColon.Length != 0) {
                            packSourceKind = PackSourceKind.Invalid;
                            packSourcePath = default;
                            sourceLocalPackId = default;
                            version = default;
                            return ParseResult.InvalidPackId;
                        }

                        packSourceKind = PackSourceKind.Unknown;
                        packSourcePath = default;
                        sourceLocalPackId = default;
                        version = default;
                        break;
                    // These kinds carry only a pack id and optional version right after the colon,
                    // and their path stays default.
                    case PackSourceKind.Internal:
                    case PackSourceKind.BrHeroForge:
                    case PackSourceKind.Unmanaged:
                    case PackSourceKind.BrModIo:
                    case PackSourceKind.BrEldritchFoundry:
                    case PackSourceKind.BrTitanCraft:
                        packSourcePath = default;
                        if (!TryParseSourceLocalPackIdAndVersion(postColon, out sourceLocalPackId, out version)) {
                            packSourceKind = PackSourceKind.Invalid;
                            packSourcePath = default;
                            sourceLocalPackId = default;
                            version = default;
                            return ParseResult.InvalidPackId;
                        }
                        packSourcePath = default;
                        packSourceKind = schemeResult;
                        break;
                    case PackSourceKind.Injected:
                        packSourceKind = PackSourceKind.Invalid;
                        packSourcePath = default;
                        sourceLocalPackId = default;
                        version = default;
                        return ParseResult.IllegalUseOfInjected;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            
                return ParseResult.Success;
            }

            /// <summary>
            /// A non-default version follows the id after the same '-' separator that
            /// TryParseSourceLocalPackIdAndVersion splits on.
            /// </summary>
            internal static string FormatPackId(in SourceLocalPackId id, MD5 version) => version == default ? id.ToHexString() : $"{id.ToHexString()}-{version}";
        }

        /// <summary>
        /// InvalidScheme is the first member, so a zero or default ParseResult means InvalidScheme,
        /// not Success; callers compare against Success explicitly.
        /// </summary>
        public enum ParseResult
        {
            InvalidScheme        ,
            Success              ,
            InvalidEmptyUri      ,
            MalformedUri         ,
            FragmentMissing      ,
            MalformedRepoUri     ,
            InvalidMultipleFragments,
            InvalidPackId,
            InvalidBundlePath,
            InvalidSubContentRef,
            InvalidContentId,
            IllegalUseOfInjected,
        }
    }
}
