using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using Bounce;
using Newtonsoft.Json;
using Bounce.Unmanaged;
using Bounce.ManagedCollections;

namespace JalreLor
{
    /// <summary>
    /// Language designator class representing a human language.
    /// </summary>
    /// <remarks>
    /// This structure uses the ISO 639 standard to define languages; and as of now, only uses ISO 639-1 (Set 1) codes to
    /// represent them. ISO 3166-1 Alpha-2 codes represent region codes for languages, while ISO 15924 represents script
    /// codes for languages. Any code in those standards undefined in this structure is instead represented using an 
    /// unmanaged 128-bit UUID and tied to "languages" defined by application vendors. This is currently immutable.
    /// </remarks>
    [JsonObject(MemberSerialization.OptIn)]
    [StructLayout(LayoutKind.Explicit, Size = 16)]
    public readonly struct LanguageDesignator : IEquatable<LanguageDesignator>
    {
        /// <summary>
        /// Describes how <see cref="Bytes"/> is formatted in this struct.
        /// </summary>
        public enum InternalForm : byte
        {
            UserLang = 0,
            BounceIsoTripletV0 = 1
        }

        [Flags]
        public enum FeatureFlags : byte
        {
            None = 0,
            /// <summary>
            /// Flag set if this structure includes region code information.
            /// </summary>
            IncludesRegionCode = 1,
            /// <summary>
            /// Flag set if this structure includes script code information.
            /// </summary>
            IncludesScriptCode = 2,
            /// <summary>
            /// Flags combo for including script and region codes.
            /// </summary>
            IncludesRegionAndScriptCode = 3
        }

        private const byte INFO_MASK = 0b0000_1111;
        private const byte CLEAR_INFO_MASK = 0b1111_0000;

        [FieldOffset(0)]
        public readonly Bytes16 Bytes;

        [FieldOffset(1)]
        readonly FeatureFlags _features;
        [FieldOffset(2)]
        readonly Iso631.Set1 _primaryLanguageCode;
        [FieldOffset(4)]
        readonly Iso3166_1.CodesAlpha2 _regionCode;
        [FieldOffset(6)]
        readonly Iso15924.Codes _scriptCode;

        public unsafe InternalForm Form
        {
            get
            {
                fixed (Bytes16* ptr = &Bytes)
                {
                    // The low four bits of byte 0 hold the form; the high four bits are free, so a
                    // random user id keeps them as generated and only the low nibble is read here.
                    return (InternalForm)(*(byte*)ptr & INFO_MASK);
                }
            }
        }
        
        public string DisplayName
        {
            get
            {
                // Read for the ISO form only: for a user language the bytes at offset 2 are random
                // and may lie outside the table.
                string name = Form == InternalForm.BounceIsoTripletV0 ? Iso631.DisplayNames[(int)_primaryLanguageCode] : null;
                return Form switch
                       {
                           InternalForm.UserLang => ToString(),
                           InternalForm.BounceIsoTripletV0 => _features switch
                                                              {
                                                                  FeatureFlags.None => name,
                                                                  FeatureFlags.IncludesRegionCode =>
                                                                      name + " (" + 
                                                                      Iso3166_1.DisplayNames[(int)_regionCode]
                                                                                 + ")",
                                                                  FeatureFlags.IncludesScriptCode =>
                                                                      name + " (" +
                                                                      Iso15924.DisplayNames[(int)_scriptCode]
                                                                                 + ")",
                                                                  FeatureFlags.IncludesRegionAndScriptCode =>
                                                                      name + " (" +
                                                                      Iso15924.DisplayNames[(int)_scriptCode] + ", " +
                                                                      Iso3166_1.DisplayNames[(int)_regionCode] + ")",
                                                                  _ => throw new ArgumentOutOfRangeException()
                                                              },
                           _ => throw new ArgumentOutOfRangeException()
                       };
            }
        }

        /// <summary>
        /// The shortened code representing this structure's information. JSON property.
        /// </summary>
        [JsonProperty]
        public string ShortCode => ToString();

        /// <summary>
        /// Constructor for JSON deserialization.
        /// </summary>
        /// <param name="shortCode">The JSON value corresponding to the shortCode property.</param>
        [JsonConstructor]
        LanguageDesignator(string shortCode)
        {
            // A failed parse leaves this as default, which reads as form zero (UserLang) with
            // all-zero bytes rather than throwing.
            TryParse(shortCode, out this);
        }

        /// <summary>
        /// Construct a new LanguageDesignator from a <see cref="Bytes16"/> value.
        /// </summary>
        /// <remarks>
        /// This does not perform any validation on the byte data. The caller should validate
        /// any 128-bit values sourced externally appropriately.
        /// </remarks>
        /// <param name="bytes">The uint128 value to intepret as the base of a <see cref="LanguageDesignator"/>.</param>
        LanguageDesignator(Bytes16 bytes)
            : this()
        {
            // The bytes are taken as given, so the low nibble of byte 0 alone decides the form;
            // any value other than 0 or 1 makes ToString and DisplayName throw.
            Bytes = bytes;
        }

        unsafe LanguageDesignator(Iso631.Set1 primaryLanguageCode,
                                  Iso3166_1.CodesAlpha2 regionCode,
                                  Iso15924.Codes scriptCode,
                                  FeatureFlags features)
        {
            Bytes16 temp = default;
            *(byte*)&temp = (byte)InternalForm.BounceIsoTripletV0;
            // Bytes overlaps the fields assigned below, so it must be written first or it would
            // wipe them back to zero.
            Bytes = temp;
            // Unused components stay at their default enum value, keeping equality independent of
            // what a caller passed for a code the flags exclude.
            _features = features;
            _primaryLanguageCode = primaryLanguageCode;
            _regionCode = regionCode;
            _scriptCode = scriptCode;
        }

        public LanguageDesignator(Iso631.Set1 primaryLanguageCode,
                                         Iso3166_1.CodesAlpha2 regionCode,
                                         Iso15924.Codes scriptCode)
            : this(primaryLanguageCode, regionCode, scriptCode, FeatureFlags.IncludesRegionAndScriptCode)
        {
        }

        public LanguageDesignator(Iso631.Set1 primaryLanguageCode, Iso15924.Codes scriptCode)
            : this(primaryLanguageCode, default, scriptCode, FeatureFlags.IncludesScriptCode)
        {
        }

        public LanguageDesignator(Iso631.Set1 primaryLanguageCode, Iso3166_1.CodesAlpha2 regionCode)
            : this(primaryLanguageCode, regionCode, default, FeatureFlags.IncludesRegionCode)
        {
        }

        public LanguageDesignator(Iso631.Set1 primaryLanguageCode)
            : this(primaryLanguageCode, default, default, FeatureFlags.None)
        {
        }

        /// <summary>
        /// Determines if this is equal to another LanguageDesignator.
        /// </summary>
        /// <param name="other">The other LanguageDesignator to check equality against.</param>
        /// <returns>True if this designator is equal to the other designator.</returns>
        // ReSharper disable once MemberHidesStaticFromOuterClass
        public bool Equals(LanguageDesignator other) => Bytes.Equals(other.Bytes);
        

        /// <summary>
        /// Generates a random user language designator, as well as initializing the Info field appropriately.
        /// </summary>
        /// <param name="designator">The output designator whose Info region has been appropriately initialized.</param>
        /// <returns>True if the randomness source succeeds, false otherwise.</returns>
        public static bool TryGenerateNewUserLanguageDesignator(out LanguageDesignator designator)
        {
            Bytes16 temp = default;
            unsafe
            {
                byte* data = (byte*)&temp;
                if (RandomBytes.TryFill(data, sizeof(Bytes16)))
                {
                    // Initialize the first byte's flags to the user language designator form.
                    *data = (byte)((*data & CLEAR_INFO_MASK) | (byte)InternalForm.UserLang);

                    designator = new LanguageDesignator(temp);
                    return true;
                }
                else
                {
                    designator = default;
                    return false;
                }
            }
        }

        /// <summary>
        /// Tries to parse a language designator string into a LanguageDesignator structure.
        /// </summary>
        /// <remarks>
        /// This uses the Bounce convention for opaque and parseable form language designators.
        /// </remarks>
        /// <param name="src">The source string to parse.</param>
        /// <param name="designator">The output designator if the parse succeeds.</param>
        /// <returns>True if the parse succeeds, false otherwise.</returns>
        public static unsafe bool TryParse(ReadOnlySpan<char> src, out LanguageDesignator designator)
        {
            // Empty input fails instead of matching the hash or ISO branches.
            if (src.Length == 0)
            {
                designator = default;
                return false;
            }

            // Designator either starts with a hash character indicating hex encoded opaque bytes, or is a
            // hyphen separated ISO language code with an optional script code and region code.
            if (src[0] == '#')
            {
                Bytes16 data = new();

                // The hex after the hash is copied unchecked, so a parsed id can carry any form
                // nibble, including the ISO form.
                if (HexUtils.TryParseHexStringToByteSpan(src.Slice(1), new Span<byte>(&data, 16), out _)
                    == HexUtils.ParseResult.Success)
                {
                    designator = new LanguageDesignator(data);
                    return true;
                }
                else
                {
                    designator = default;
                    return false;
                }
            }
            else
            {
                // Parse the ISO language code first.
                int parseLength = src.IndexOf('-');
                if (parseLength == -1)
                {
                    // Word is solo language designator.
                    if (LanguageDesignatorParseHelpers.TryParseLang(src, out Iso631.Set1 primaryLanguageCode))
                    {
                        designator = new LanguageDesignator(primaryLanguageCode);
                        return true;
                    }
                    else
                    {
                        designator = default;
                        return false;
                    }
                }
                // The language part must be exactly two lowercase letters naming a Set1 member.
                if (!LanguageDesignatorParseHelpers.TryParseLang(src.Slice(0, parseLength),
                             out Iso631.Set1 languageCode))
                {
                    designator = default;
                    return false;
                }

                // Next field can be either a region code or a script code.
                ReadOnlySpan<char> afterLanguage = src.Slice(parseLength + 1);
                int nextIndex = afterLanguage.IndexOf('-');
                if (nextIndex == -1)
                {
                    // Region is tried before script, so a single trailing field is a region when
                    // it is two letters and a script when it is four.
                    if (LanguageDesignatorParseHelpers.TryParseRegion(afterLanguage,
                            out Iso3166_1.CodesAlpha2 regionCode))
                    {
                        designator = new LanguageDesignator(languageCode, regionCode);
                        return true;
                    }
                    else if (LanguageDesignatorParseHelpers.TryParseScript(afterLanguage,
                                 out Iso15924.Codes scriptCode))
                    {
                        designator = new LanguageDesignator(languageCode, scriptCode);
                        return true;
                    }
                    else
                    {
                        designator = default;
                        return false;
                    }
                }
                else
                {
                    // With two fields the order is fixed as language, script, region, matching
                    // ToString, e.g. "en-Latn-US"; a third hyphen stays in the region text and
                    // fails its two-letter check.
                    ReadOnlySpan<char> scriptString = afterLanguage.Slice(0, nextIndex);
                    ReadOnlySpan<char> regionString = afterLanguage.Slice(nextIndex + 1);

                    if (LanguageDesignatorParseHelpers.TryParseRegion(regionString, out Iso3166_1.CodesAlpha2 regionCode)
                        && LanguageDesignatorParseHelpers.TryParseScript(scriptString,
                            out Iso15924.Codes scriptCode))
                    {
                        designator = new LanguageDesignator(languageCode, regionCode, scriptCode);
                        return true;
                    }
                    else
                    {
                        designator = default;
                        return false;
                    }
                }
            }
        }

        // ReSharper disable once MemberHidesStaticFromOuterClass
        public override string ToString()
        {
            switch (Form)
            {
                case InternalForm.UserLang:
                    unsafe
                    {
                        fixed (void* ptr = &this.Bytes)
                        {
                            // Prints all 16 bytes as hex after a hash, which TryParse reads back
                            // into the same bytes.
                            return "#" + HexUtils.BytesToHexString(new ReadOnlySpan<byte>(ptr, 16));
                        }
                    }
                case InternalForm.BounceIsoTripletV0:
                    return _features switch
                           {
                               FeatureFlags.None => _primaryLanguageCode.ToString(),
                               FeatureFlags.IncludesRegionCode =>
                                   string.Format("{0}-{1}", _primaryLanguageCode, _regionCode),
                               FeatureFlags.IncludesScriptCode =>
                                   string.Format("{0}-{1}", _primaryLanguageCode, _scriptCode),
                               FeatureFlags.IncludesRegionAndScriptCode =>
                                   string.Format("{0}-{1}-{2}", _primaryLanguageCode, _scriptCode, _regionCode),
                               _ => throw new ArgumentOutOfRangeException()
                           };
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public bool TryGetIsoScriptCode(out Iso15924.Codes scriptCode)
        {
            // Testing the single bit lets this succeed for both script-only and region-plus-script
            // designators.
            if (Form == InternalForm.BounceIsoTripletV0 && (_features & FeatureFlags.IncludesScriptCode) != 0)
            {
                scriptCode = _scriptCode;
                return true;
            }
            else
            {
                scriptCode = default;
                return false;
            }
        }
        
        public bool TryGetIsoLanguageCode(out Iso631.Set1 languageCode)
        {
            if (Form == InternalForm.BounceIsoTripletV0)
            {
                languageCode = _primaryLanguageCode;
                return true;
            }
            else
            {
                languageCode = default;
                return false;
            }
        }

        /// <summary>
        /// The region and script codes are returned even when their flags are off, in which case
        /// they are the default values set by the constructor.
        /// </summary>
        public bool TryGetIsoTriplet(out Iso631.Set1 languageCode, out bool hasRegionCode, out Iso3166_1.CodesAlpha2 regionCode, out bool hasScriptCode,
                                     out Iso15924.Codes scriptCode)
        {
            if (Form == InternalForm.BounceIsoTripletV0)
            {
                languageCode = _primaryLanguageCode;
                regionCode = _regionCode;
                scriptCode = _scriptCode;
                hasRegionCode = (_features & FeatureFlags.IncludesRegionCode) != 0;
                hasScriptCode = (_features & FeatureFlags.IncludesScriptCode) != 0;

                return true;
            }
            else
            {
                languageCode = default;
                hasRegionCode = false;
                regionCode = default;
                hasScriptCode = false;
                scriptCode = default;

                return false;
            }
        }

        /// <summary>
        /// A filter element that can be added into a collection..
        /// </summary>
        /// <remarks>
        /// This only works for the Bounce V0 form; if it's not, it does not match. This uses 65,535 as a wildcard value
        /// for language, region and script codes. It is not equatable with regular designators, this is only for
        /// filtering down designators to fuzzy-match specific cultural constraints.
        /// </remarks>
        [StructLayout(LayoutKind.Sequential, Size = 16)]
        public readonly struct Filter
        {
            /// <summary>
            /// 0xffff marks a wildcard, so no real code of these enums may use that value or it
            /// could never be matched exactly.
            /// </summary>
            private const Iso631.Set1 AnyLanguage = (Iso631.Set1)0xffff;
            private const Iso3166_1.CodesAlpha2 AnyRegion = (Iso3166_1.CodesAlpha2)0xffff;
            private const Iso15924.Codes AnyScript = (Iso15924.Codes)0xffff;

            private readonly LanguageDesignator _designator;

            public Filter(Iso3166_1.CodesAlpha2 regionCode, Iso15924.Codes scriptCode)
            {
                // Flags stay None because Matches compares only the codes, never the feature
                // flags.
                _designator = new LanguageDesignator(AnyLanguage, regionCode, scriptCode, FeatureFlags.None);
            }

            public Filter(Iso631.Set1 primaryLanguageCode, Iso3166_1.CodesAlpha2 regionCode)
            {
                _designator =
                    new LanguageDesignator(primaryLanguageCode, regionCode, AnyScript,
                                           FeatureFlags.None);
            }

            public Filter(Iso631.Set1 primaryLanguageCode, Iso15924.Codes scriptCode)
            {
                _designator = new LanguageDesignator(primaryLanguageCode, AnyRegion, scriptCode,
                                                     FeatureFlags.None);
            }

            public Filter(Iso631.Set1 primaryLanguageCode)
            {
                _designator = new LanguageDesignator(primaryLanguageCode, AnyRegion,
                                                     AnyScript, FeatureFlags.None);
            }

            public Filter(Iso3166_1.CodesAlpha2 regionCode)
            {
                _designator = new LanguageDesignator(AnyLanguage, regionCode, AnyScript,
                                                     FeatureFlags.None);
            }

            public Filter(Iso15924.Codes scriptCode)
            {
                _designator = new LanguageDesignator(AnyLanguage, AnyRegion, scriptCode,
                                                     FeatureFlags.None);
            }

            public bool Matches(LanguageDesignator lang)
            {
                // Every filter has the ISO form, so a user-language designator never matches and
                // the UserLang arm is not reached from these constructors.
                return lang.Form == _designator.Form
                       && _designator.Form switch
                          {
                              InternalForm.UserLang => _designator.Bytes.Equals(lang.Bytes),
                              InternalForm.BounceIsoTripletV0 =>
                                  (_designator._primaryLanguageCode == AnyLanguage ||
                                   _designator._primaryLanguageCode == lang._primaryLanguageCode)
                                  && (_designator._regionCode == AnyRegion ||
                                      _designator._regionCode == lang._regionCode)
                                  && (_designator._scriptCode == AnyScript ||
                                      _designator._scriptCode == lang._scriptCode),
                              _ => throw new ArgumentOutOfRangeException()
                          };
            }
        }
    }

    /// <summary>
    /// Helper methods to parse sub-strings into LanguageDesignator components.
    /// </summary>
    static class LanguageDesignatorParseHelpers
    {
        /// <summary>
        /// One bucket per first letter, each listing the valid second letters and the enum value
        /// each pair maps to.
        /// </summary>
        readonly struct TwoCodeParseTree<T>
        {
            public readonly char BaseLetter;

            public readonly (char[] postLetter, T[] parsed)[] Tree;

            public TwoCodeParseTree(char baseLetter, (char[] postLetter, T[] parsed)[] tree)
            {
                BaseLetter = baseLetter;
                Tree = tree;
            }
        }
        
        readonly struct FourCode : IEquatable<FourCode>
        {
            public readonly char A, B, C, D;

            public FourCode(ReadOnlySpan<char> str)
            {
                // Callers must pass exactly four characters; TryParseScript checks the length
                // before building a key.
                BDebug.AssertHard(str.Length == 4);
                A = str[0];
                B = str[1];
                C = str[2];
                D = str[3];
            }

            /// <summary>
            /// GetHashCode is not overridden, so dictionary lookups use the default struct hash
            /// over the four chars together with this equality.
            /// </summary>
            public bool Equals(FourCode other) => A == other.A && B == other.B && C == other.C && D == other.D;
        }
        
        static readonly TwoCodeParseTree<Iso631.Set1> _langParseTree;
        static readonly TwoCodeParseTree<Iso3166_1.CodesAlpha2> _regionParseTree;
        static readonly System.Collections.Generic.Dictionary<FourCode, Iso15924.Codes> _scriptLookup;

        static LanguageDesignatorParseHelpers()
        {
            // Language codes are keyed from lowercase 'a' and region codes from uppercase 'A', so
            // parsing is case-sensitive.
            _langParseTree = GenTwoCodeEnumParseTree<Iso631.Set1>('a');
            _regionParseTree = GenTwoCodeEnumParseTree<Iso3166_1.CodesAlpha2>('A');
            // Every script enum name is taken as a four-character key; a name of any other length
            // would fail the hard assert in FourCode.
            _scriptLookup = GenDictionary<Iso15924.Codes>();
        }

        public static bool TryParseLang(ReadOnlySpan<char> src, out Iso631.Set1 code)
        {
            return LookupTwoCode(src, _langParseTree, out code);
        }

        public static bool TryParseRegion(ReadOnlySpan<char> src, out Iso3166_1.CodesAlpha2 code)
        {
            return LookupTwoCode(src, _regionParseTree, out code);
        }

        public static bool TryParseScript(ReadOnlySpan<char> src, out Iso15924.Codes code)
        {
            if (src.Length == 4)
            {
                FourCode lookupKey = new(src);
                return _scriptLookup.TryGetValue(lookupKey, out code);
            }
            else
            {
                code = default;
                return false;
            }
        }

        static bool LookupTwoCode<T>(ReadOnlySpan<char> src, TwoCodeParseTree<T> tree, out T code)
            where T : Enum
        {
            if (src.Length == 2)
            {
                char letter = src[0];
                // Subtracting the tree's base letter puts first letters 'a' to 'z' (or 'A' to 'Z')
                // at indexes 0 to 25; anything outside that range is rejected below.
                int baseIndex = letter - tree.BaseLetter;

                if (baseIndex >= 0 && baseIndex <= 'z' - 'a')
                {
                    (char[] postLetters, T[] parsed) = tree.Tree[baseIndex];
                    // A linear search is enough because each bucket holds at most 26 second
                    // letters.
                    int secondIndex = postLetters.IndexOf(src[1]);

                    if (secondIndex == -1)
                    {
                        code = default;
                        return false;
                    }
                    else
                    {
                        code = parsed[secondIndex];
                        return true;
                    }
                }
                else
                {
                    code = default;
                    return false;
                }
            }
            else
            {
                code = default;
                return false;
            }
        }

        static System.Collections.Generic.Dictionary<FourCode, T> GenDictionary<T>() where T : Enum
        {
            // GetNames and GetValues list members in the same order, so index i pairs a name with
            // its value.
            string[] strNames = Enum.GetNames(typeof(T));
            T[] values = (T[])Enum.GetValues(typeof(T));

            int strLen = strNames.Length;

            System.Collections.Generic.Dictionary<FourCode, T> dict = new(strLen);
            for (int i = 0; i < strLen; ++i)
            {
                // Later members with the same name key overwrite earlier ones instead of throwing.
                dict[new FourCode(strNames[i])] = values[i];
            }

            return dict;
        }

        static TwoCodeParseTree<T> GenTwoCodeEnumParseTree<T>(char a) where T : Enum
        {
            (char[] postLetter, T[] parsed)[] buckets = new (char[] postLetter, T[] parsed)[26];
            string[] valueNames = Enum.GetNames(typeof(T));
            T[] fetchedValues = (T[])Enum.GetValues(typeof(T));
            
            int nameCount = valueNames.Length;
            
            // Every enum name must start with a letter in the 26-letter range from the base
            // letter, else its value lands in no bucket and can never be parsed.
            BDebug.Assert(valueNames.FindIndex((x) => x[0] - a < 0 || x[0] - a >= 26) == -1,
                          "Code assumption fail for {0}", typeof(T));

            System.Collections.Generic.List<char> postLetters = new();
            System.Collections.Generic.List<T> parsed = new();

            int bucketIndex = 0;
            // ReSharper disable once InconsistentNaming
            char z = (char)(a + 'z' - 'a');
            for (char baseLetter = a; baseLetter <= z; ++baseLetter)
            {
                postLetters.Clear();
                parsed.Clear();
                for (int i = 0; i < nameCount; ++i)
                {
                    if (valueNames[i][0] == baseLetter)
                    {
                        // Only the first two characters of each name are used, so names are
                        // assumed to be exactly two letters long.
                        postLetters.Add(valueNames[i][1]);
                        parsed.Add(fetchedValues[i]);
                    }
                }

                // Bucket index follows the letter offset from a, the same offset LookupTwoCode
                // computes when reading.
                buckets[bucketIndex] = (postLetters.ToArray(), parsed.ToArray());

                ++bucketIndex;
            }

            return new TwoCodeParseTree<T>(a, buckets);
        }
    }
}
