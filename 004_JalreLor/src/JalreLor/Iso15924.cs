/*
 * Holds the ISO 15924 script codes as the Codes enum plus three parallel arrays (formal names,
 * display names and numbers), all indexed by a code's ordinal. Turning a code into its name or
 * number is a cast and an array read: (int)Codes.Adlm is 0, IsoFormalNames[0] is "Adlam" and
 * IsoNumber[0] is 166. The enum and the arrays agree only by position, and nothing checks them
 * against each other. Adding, removing or reordering a member therefore means editing the same
 * position in all three arrays. DefaultScriptsForLanguage hands out values of this enum, so its
 * results can be looked up here the same way.
 */
namespace JalreLor
{
    /// <summary>
    /// Has no methods and no instance state. Callers read the public arrays directly, so any bounds
    /// or alignment checking falls to them.
    /// </summary>
    public static class Iso15924
    {
        /// <summary>
        /// Formal names, one per Codes member in ordinal order, so IsoFormalNames[(int)code] gives
        /// a code's name. An ordinal past the array's end throws IndexOutOfRangeException. Text
        /// meant for users lives in DisplayNames instead.
        /// </summary>
        public static readonly string[] IsoFormalNames = { "Adlam", "Afaka", "Caucasian Albanian", "Ahom, Tai Ahom", "Arabic", "Arabic (Nastaliq variant)", "Imperial Aramaic", "Armenian", "Avestan", "Balinese", "Bamum", "Bassa Vah", "Batak", "Bengali (Bangla)", "Bhaiksuki", "Blissymbols", "Bopomofo", "Brahmi", "Braille", "Buginese", "Buhid", "Chakma", "Unified Canadian Aboriginal Syllabics", "Carian", "Cham", "Cherokee", "Chisoi", "Chorasmian", "Cirth", "Coptic", "Cypro-Minoan", "Cypriot syllabary", "Cyrillic", "Cyrillic (Old Church Slavonic variant)", "Devanagari (Nagari)", "Dives Akuru", "Dogra", "Deseret (Mormon)", "Duployan shorthand, Duployan stenography", "Egyptian demotic", "Egyptian hieratic", "Egyptian hieroglyphs", "Elbasan", "Elymaic", "Ethiopic (Geʻez)", "Garay", "Khutsuri (Asomtavruli and Nuskhuri)", "Georgian (Mkhedruli and Mtavruli)", "Glagolitic", "Gunjala Gondi", "Masaram Gondi", "Gothic", "Grantha", "Greek", "Gujarati", "Gurung Khema", "Gurmukhi", "Han with Bopomofo (alias for Han + Bopomofo)", "Hangul (Hangŭl, Hangeul)", "Han (Hanzi, Kanji, Hanja)", "Hanunoo (Hanunóo)", "Han (Simplified variant)", "Han (Traditional variant)", "Hatran", "Hebrew", "Hiragana", "Anatolian Hieroglyphs (Luwian Hieroglyphs, Hittite Hieroglyphs)", "Pahawh Hmong", "Nyiakeng Puachue Hmong", "Japanese syllabaries (alias for Hiragana + Katakana)", "Old Hungarian (Hungarian Runic)", "Indus (Harappan)", "Old Italic (Etruscan, Oscan, etc.)", "Jamo (alias for Jamo subset of Hangul)", "Javanese", "Japanese (alias for Han + Hiragana + Katakana)", "Jurchen", "Kayah Li", "Katakana", "Kawi", "Kharoshthi", "Khmer", "Khojki", "Khitan large script", "Khitan small script", "Kannada", "Korean (alias for Hangul + Han)", "Kpelle", "Kirat Rai", "Kaithi", "Tai Tham (Lanna)", "Lao", "Latin (Fraktur variant)", "Latin (Gaelic variant)", "Latin", "Leke", "Lepcha (Róng)", "Limbu", "Linear A", "Linear B", "Lisu (Fraser)", "Loma", "Lycian", "Lydian", "Mahajani", "Makasar", "Mandaic, Mandaean", "Manichaean", "Marchen", "Mayan hieroglyphs", "Medefaidrin (Oberi Okaime, Oberi Ɔkaimɛ)", "Mende Kikakui", "Meroitic Cursive", "Meroitic Hieroglyphs", "Malayalam", "Modi, Moḍī", "Mongolian", "Moon (Moon code, Moon script, Moon type)", "Mro, Mru", "Meitei Mayek (Meithei, Meetei)", "Multani", "Myanmar (Burmese)", "Nag Mundari", "Nandinagari", "Old North Arabian (Ancient North Arabian)", "Nabataean", "Newa, Newar, Newari, Nepāla lipi", "Naxi Dongba (na²¹ɕi³³ to³³ba²¹, Nakhi Tomba)", "Naxi Geba (na²¹ɕi³³ gʌ²¹ba²¹, 'Na-'Khi ²Ggŏ-¹baw, Nakhi Geba)", "N’Ko", "Nüshu", "Ogham", "Ol Chiki (Ol Cemet’, Ol, Santali)", "Ol Onal", "Old Turkic, Orkhon Runic", "Oriya (Odia)", "Osage", "Osmanya", "Old Uyghur", "Palmyrene", "Pau Cin Hau", "Proto-Cuneiform", "Proto-Elamite", "Old Permic", "Phags-pa", "Inscriptional Pahlavi", "Psalter Pahlavi", "Book Pahlavi", "Phoenician", "Klingon (KLI pIqaD)", "Miao (Pollard)", "Inscriptional Parthian", "Proto-Sinaitic", "Ranjana", "Rejang (Redjang, Kaganga)", "Hanifi Rohingya", "Rongorongo", "Runic", "Samaritan", "Sarati", "Old South Arabian", "Saurashtra", "SignWriting", "Shavian (Shaw)", "Sharada, Śāradā", "Shuishu", "Siddham, Siddhaṃ, Siddhamātṛkā", "Sidetic", "Khudawadi, Sindhi", "Sinhala", "Sogdian", "Old Sogdian", "Sora Sompeng", "Soyombo", "Sundanese", "Sunuwar", "Syloti Nagri", "Syriac", "Syriac (Estrangelo variant)", "Syriac (Western variant)", "Syriac (Eastern variant)", "Tagbanwa", "Takri, Ṭākrī, Ṭāṅkrī", "Tai Le", "New Tai Lue", "Tamil", "Tangut", "Tai Viet", "Tai Yo", "Telugu", "Tengwar", "Tifinagh (Berber)", "Tagalog (Baybayin, Alibata)", "Thaana", "Thai", "Tibetan", "Tirhuta", "Tangsa", "Todhri", "Tolong Siki", "Toto", "Tulu-Tigalari", "Ugaritic", "Vai", "Visible Speech", "Vithkuqi", "Warang Citi (Varang Kshiti)", "Wancho", "Woleai", "Old Persian", "Cuneiform, Sumero-Akkadian", "Yezidi", "Yi", "Zanabazar Square (Zanabazarin Dörböljin Useg, Xewtee Dörböljin Bicig, Horizontal Square Script)", "Code for inherited script", "Mathematical notation", "Symbols", "Symbols (emoji variant)", "Code for unwritten documents", "Code for undetermined script", "Code for uncoded script" };
        /// <summary>
        /// Names for showing to users, in the same order as IsoFormalNames and indexed the same
        /// way. Many entries repeat the formal name word for word, but the Hans and Hant entries
        /// read "Han Simplified" and "Han Traditional" instead of the bracketed variant wording.
        /// </summary>
        public static readonly string[] DisplayNames = { "Adlam", "Afaka", "Caucasian Albanian", "Ahom, Tai Ahom", "Arabic", "Arabic (Nastaliq variant)", "Imperial Aramaic", "Armenian", "Avestan", "Balinese", "Bamum", "Bassa Vah", "Batak", "Bengali (Bangla)", "Bhaiksuki", "Blissymbols", "Bopomofo", "Brahmi", "Braille", "Buginese", "Buhid", "Chakma", "Unified Canadian Aboriginal Syllabics", "Carian", "Cham", "Cherokee", "Chisoi", "Chorasmian", "Cirth", "Coptic", "Cypro-Minoan", "Cypriot syllabary", "Cyrillic", "Cyrillic (Old Church Slavonic variant)", "Devanagari (Nagari)", "Dives Akuru", "Dogra", "Deseret (Mormon)", "Duployan shorthand, Duployan stenography", "Egyptian demotic", "Egyptian hieratic", "Egyptian hieroglyphs", "Elbasan", "Elymaic", "Ethiopic (Geʻez)", "Garay", "Khutsuri (Asomtavruli and Nuskhuri)", "Georgian (Mkhedruli and Mtavruli)", "Glagolitic", "Gunjala Gondi", "Masaram Gondi", "Gothic", "Grantha", "Greek", "Gujarati", "Gurung Khema", "Gurmukhi", "Han with Bopomofo (alias for Han + Bopomofo)", "Hangul (Hangŭl, Hangeul)", "Han (Hanzi, Kanji, Hanja)", "Hanunoo (Hanunóo)", "Han Simplified", "Han Traditional", "Hatran", "Hebrew", "Hiragana", "Anatolian Hieroglyphs (Luwian Hieroglyphs, Hittite Hieroglyphs)", "Pahawh Hmong", "Nyiakeng Puachue Hmong", "Japanese syllabaries (alias for Hiragana + Katakana)", "Old Hungarian (Hungarian Runic)", "Indus (Harappan)", "Old Italic (Etruscan, Oscan, etc.)", "Jamo (alias for Jamo subset of Hangul)", "Javanese", "Japanese (alias for Han + Hiragana + Katakana)", "Jurchen", "Kayah Li", "Katakana", "Kawi", "Kharoshthi", "Khmer", "Khojki", "Khitan large script", "Khitan small script", "Kannada", "Korean (alias for Hangul + Han)", "Kpelle", "Kirat Rai", "Kaithi", "Tai Tham (Lanna)", "Lao", "Latin (Fraktur variant)", "Latin (Gaelic variant)", "Latin", "Leke", "Lepcha (Róng)", "Limbu", "Linear A", "Linear B", "Lisu (Fraser)", "Loma", "Lycian", "Lydian", "Mahajani", "Makasar", "Mandaic, Mandaean", "Manichaean", "Marchen", "Mayan hieroglyphs", "Medefaidrin (Oberi Okaime, Oberi Ɔkaimɛ)", "Mende Kikakui", "Meroitic Cursive", "Meroitic Hieroglyphs", "Malayalam", "Modi, Moḍī", "Mongolian", "Moon (Moon code, Moon script, Moon type)", "Mro, Mru", "Meitei Mayek (Meithei, Meetei)", "Multani", "Myanmar (Burmese)", "Nag Mundari", "Nandinagari", "Old North Arabian (Ancient North Arabian)", "Nabataean", "Newa, Newar, Newari, Nepāla lipi", "Naxi Dongba (na²¹ɕi³³ to³³ba²¹, Nakhi Tomba)", "Naxi Geba (na²¹ɕi³³ gʌ²¹ba²¹, 'Na-'Khi ²Ggŏ-¹baw, Nakhi Geba)", "N’Ko", "Nüshu", "Ogham", "Ol Chiki (Ol Cemet’, Ol, Santali)", "Ol Onal", "Old Turkic, Orkhon Runic", "Oriya (Odia)", "Osage", "Osmanya", "Old Uyghur", "Palmyrene", "Pau Cin Hau", "Proto-Cuneiform", "Proto-Elamite", "Old Permic", "Phags-pa", "Inscriptional Pahlavi", "Psalter Pahlavi", "Book Pahlavi", "Phoenician", "Klingon (KLI pIqaD)", "Miao (Pollard)", "Inscriptional Parthian", "Proto-Sinaitic", "Ranjana", "Rejang (Redjang, Kaganga)", "Hanifi Rohingya", "Rongorongo", "Runic", "Samaritan", "Sarati", "Old South Arabian", "Saurashtra", "SignWriting", "Shavian (Shaw)", "Sharada, Śāradā", "Shuishu", "Siddham, Siddhaṃ, Siddhamātṛkā", "Sidetic", "Khudawadi, Sindhi", "Sinhala", "Sogdian", "Old Sogdian", "Sora Sompeng", "Soyombo", "Sundanese", "Sunuwar", "Syloti Nagri", "Syriac", "Syriac (Estrangelo variant)", "Syriac (Western variant)", "Syriac (Eastern variant)", "Tagbanwa", "Takri, Ṭākrī, Ṭāṅkrī", "Tai Le", "New Tai Lue", "Tamil", "Tangut", "Tai Viet", "Tai Yo", "Telugu", "Tengwar", "Tifinagh (Berber)", "Tagalog (Baybayin, Alibata)", "Thaana", "Thai", "Tibetan", "Tirhuta", "Tangsa", "Todhri", "Tolong Siki", "Toto", "Tulu-Tigalari", "Ugaritic", "Vai", "Visible Speech", "Vithkuqi", "Warang Citi (Varang Kshiti)", "Wancho", "Woleai", "Old Persian", "Cuneiform, Sumero-Akkadian", "Yezidi", "Yi", "Zanabazar Square (Zanabazarin Dörböljin Useg, Xewtee Dörböljin Bicig, Horizontal Square Script)", "Code for inherited script", "Mathematical notation", "Symbols", "Symbols (emoji variant)", "Code for unwritten documents", "Code for undetermined script", "Code for uncoded script" };
        /// <summary>
        /// Numbers in enum order, so IsoNumber[(int)code] is the number for that code. The array is
        /// ordered by code, not by number, and the numbers do not rise steadily: the last seven
        /// entries run 994, 995, 996, 993, 997, 998, 999. Finding a code from a number therefore
        /// needs a linear search for the value, whose index is then cast back to Codes; a binary
        /// search would miss entries.
        /// </summary>
        public static int[] IsoNumber = { 166, 439, 239, 338, 160, 161, 124, 230, 134, 360, 435, 259, 365, 325, 334, 550, 285, 300, 570, 367, 372, 349, 440, 201, 358, 445, 298, 109, 291, 204, 402, 403, 220, 221, 315, 342, 328, 250, 755, 70, 60, 50, 226, 128, 430, 164, 241, 240, 225, 312, 313, 206, 343, 200, 320, 397, 310, 503, 286, 500, 371, 501, 502, 127, 125, 410, 80, 450, 451, 412, 176, 610, 210, 284, 361, 413, 510, 357, 411, 368, 305, 355, 322, 505, 288, 345, 287, 436, 396, 317, 351, 356, 217, 216, 215, 364, 335, 336, 400, 401, 399, 437, 202, 116, 314, 366, 140, 139, 332, 90, 265, 438, 101, 100, 347, 324, 145, 218, 264, 337, 323, 350, 295, 311, 106, 159, 333, 85, 420, 165, 499, 212, 261, 296, 175, 327, 219, 260, 143, 126, 263, 15, 16, 227, 331, 131, 132, 133, 115, 293, 282, 130, 103, 303, 363, 167, 620, 211, 123, 292, 105, 344, 95, 281, 319, 530, 302, 180, 318, 348, 141, 142, 398, 329, 362, 274, 316, 135, 138, 137, 136, 373, 321, 353, 354, 346, 520, 359, 380, 340, 290, 120, 370, 170, 352, 330, 326, 275, 229, 299, 294, 341, 40, 470, 280, 228, 262, 283, 480, 30, 20, 192, 460, 339, 994, 995, 996, 993, 997, 998, 999 };

        // The ordinal values of these enums must be the same as the nth of each name in the array above.
        public enum Codes : ushort
        {
            /// <summary>
            /// Ordinals start at 0 and rise by one with no gaps up to Zzzz at 220, so the 221
            /// members map one-to-one onto array slots 0 through 220. The underlying type is
            /// ushort, and an explicit (int) cast is needed before indexing because an enum does
            /// not convert implicitly. Adlm is also default(Codes), which TryGetScript returns on a
            /// miss.
            /// </summary>
            Adlm = 0,
            Afak = 1,
            Aghb = 2,
            Ahom = 3,
            Arab = 4,
            Aran = 5,
            Armi = 6,
            Armn = 7,
            /// <summary>
            /// The default table maps ae here; ae is the first key listed in that table.
            /// </summary>
            Avst = 8,
            Bali = 9,
            Bamu = 10,
            Bass = 11,
            Batk = 12,
            Beng = 13,
            Bhks = 14,
            Blis = 15,
            Bopo = 16,
            Brah = 17,
            Brai = 18,
            Bugi = 19,
            Buhd = 20,
            Cakm = 21,
            Cans = 22,
            Cari = 23,
            Cham = 24,
            Cher = 25,
            Chis = 26,
            Chrs = 27,
            Cirt = 28,
            Copt = 29,
            Cpmn = 30,
            Cprt = 31,
            /// <summary>
            /// Cyrl and the next member, Cyrs, are separate codes: the default table maps cu to
            /// Cyrs and languages such as ru to Cyrl.
            /// </summary>
            Cyrl = 32,
            Cyrs = 33,
            Deva = 34,
            Diak = 35,
            Dogr = 36,
            Dsrt = 37,
            Dupl = 38,
            Egyd = 39,
            Egyh = 40,
            Egyp = 41,
            Elba = 42,
            Elym = 43,
            Ethi = 44,
            Gara = 45,
            Geok = 46,
            Geor = 47,
            Glag = 48,
            Gong = 49,
            Gonm = 50,
            Goth = 51,
            Gran = 52,
            Grek = 53,
            Gujr = 54,
            Gukh = 55,
            Guru = 56,
            /// <summary>
            /// Hanb is one of several members whose formal name marks it as an alias for a
            /// combination of scripts, along with Hrkt, Jamo, Jpan and Kore. Here they are ordinary
            /// members, and nothing expands an alias into its parts.
            /// </summary>
            Hanb = 57,
            Hang = 58,
            Hani = 59,
            Hano = 60,
            /// <summary>
            /// Hans and Hant sit next to each other at 61 and 62. The default table gives zh Hans,
            /// and these two slots carry the DisplayNames wording that differs from IsoFormalNames.
            /// </summary>
            Hans = 61,
            Hant = 62,
            Hatr = 63,
            Hebr = 64,
            Hira = 65,
            Hluw = 66,
            Hmng = 67,
            Hmnp = 68,
            Hrkt = 69,
            Hung = 70,
            Inds = 71,
            Ital = 72,
            Jamo = 73,
            Java = 74,
            /// <summary>
            /// The default table maps ja to this combined code rather than to Hira, Kana or Hani
            /// separately.
            /// </summary>
            Jpan = 75,
            Jurc = 76,
            Kali = 77,
            Kana = 78,
            Kawi = 79,
            Khar = 80,
            Khmr = 81,
            Khoj = 82,
            Kitl = 83,
            Kits = 84,
            Knda = 85,
            /// <summary>
            /// Likewise, ko maps to this combined code, not to Hang.
            /// </summary>
            Kore = 86,
            Kpel = 87,
            Krai = 88,
            Kthi = 89,
            Lana = 90,
            Laoo = 91,
            Latf = 92,
            Latg = 93,
            /// <summary>
            /// Target of many entries in DefaultScriptsForLanguage. Latf and Latg, just before it,
            /// are separate variant codes that no default entry uses.
            /// </summary>
            Latn = 94,
            Leke = 95,
            Lepc = 96,
            Limb = 97,
            Lina = 98,
            Linb = 99,
            Lisu = 100,
            Loma = 101,
            Lyci = 102,
            Lydi = 103,
            Mahj = 104,
            Maka = 105,
            Mand = 106,
            Mani = 107,
            Marc = 108,
            Maya = 109,
            Medf = 110,
            Mend = 111,
            Merc = 112,
            Mero = 113,
            Mlym = 114,
            Modi = 115,
            Mong = 116,
            Moon = 117,
            Mroo = 118,
            Mtei = 119,
            Mult = 120,
            Mymr = 121,
            Nagm = 122,
            Nand = 123,
            Narb = 124,
            Nbat = 125,
            Newa = 126,
            Nkdb = 127,
            Nkgb = 128,
            Nkoo = 129,
            Nshu = 130,
            Ogam = 131,
            Olck = 132,
            Onao = 133,
            Orkh = 134,
            Orya = 135,
            Osge = 136,
            Osma = 137,
            Ougr = 138,
            Palm = 139,
            Pauc = 140,
            Pcun = 141,
            Pelm = 142,
            Perm = 143,
            Phag = 144,
            Phli = 145,
            Phlp = 146,
            Phlv = 147,
            Phnx = 148,
            Piqd = 149,
            Plrd = 150,
            Prti = 151,
            Psin = 152,
            Ranj = 153,
            Rjng = 154,
            Rohg = 155,
            Roro = 156,
            Runr = 157,
            Samr = 158,
            Sara = 159,
            Sarb = 160,
            Saur = 161,
            Sgnw = 162,
            Shaw = 163,
            Shrd = 164,
            Shui = 165,
            Sidd = 166,
            Sidt = 167,
            /// <summary>
            /// The default table gives sd this code; its formal name is the entry "Khudawadi,
            /// Sindhi".
            /// </summary>
            Sind = 168,
            Sinh = 169,
            Sogd = 170,
            Sogo = 171,
            Sora = 172,
            Soyo = 173,
            Sund = 174,
            Sunu = 175,
            Sylo = 176,
            Syrc = 177,
            Syre = 178,
            Syrj = 179,
            Syrn = 180,
            Tagb = 181,
            Takr = 182,
            Tale = 183,
            Talu = 184,
            Taml = 185,
            Tang = 186,
            Tavt = 187,
            Tayo = 188,
            Telu = 189,
            Teng = 190,
            Tfng = 191,
            /// <summary>
            /// tl maps here; the matching formal name is "Tagalog (Baybayin, Alibata)".
            /// </summary>
            Tglg = 192,
            Thaa = 193,
            Thai = 194,
            Tibt = 195,
            Tirh = 196,
            Tnsa = 197,
            Todr = 198,
            Tols = 199,
            Toto = 200,
            Tutg = 201,
            Ugar = 202,
            Vaii = 203,
            Visp = 204,
            Vith = 205,
            Wara = 206,
            Wcho = 207,
            Wole = 208,
            Xpeo = 209,
            Xsux = 210,
            Yezi = 211,
            Yiii = 212,
            Zanb = 213,
            /// <summary>
            /// Zinh through Zzzz are special-purpose codes listed after all the named scripts, as
            /// their formal names such as "Code for inherited script" and "Mathematical notation"
            /// show. Their numbers in IsoNumber form the 993 to 999 run at the end of that array.
            /// </summary>
            Zinh = 214,
            Zmth = 215,
            Zsym = 216,
            /// <summary>
            /// Zsye sorts after Zsym by its letters, which is why its number 993 appears after 996
            /// in IsoNumber.
            /// </summary>
            Zsye = 217,
            Zxxx = 218,
            Zyyy = 219,
            /// <summary>
            /// Last member. Appending a new code after it keeps every existing ordinal. Inserting
            /// one in alphabetical position instead shifts every later member up by one, so all
            /// three arrays need the new entry at that same index, and any value stored as its
            /// number would then name a different script.
            /// </summary>
            Zzzz = 220,
        }
    }
}
