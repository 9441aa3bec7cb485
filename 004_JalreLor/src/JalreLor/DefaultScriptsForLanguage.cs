/*
 * Maps a language code from Iso631.Set1 to one default writing system from Iso15924.Codes, using a
 * fixed lookup table built once when the class is first used. Callers reach the table only through
 * TryGetScript, which reports whether the language is listed and hands back its script code.
 * Nothing can add, remove or change entries at run time. The script codes are the ordinals of
 * Iso15924.Codes, so each result can index that class's parallel name and number arrays.
 */
using System.Collections.Generic;

namespace JalreLor
{
    /// <summary>
    /// Holds no state apart from the table, so there is no setup call to make. The first access to
    /// the class runs the initializer, and every later call sees the same entries.
    /// </summary>
    public static class DefaultScriptsForLanguage
    {
        private static readonly Dictionary<Iso631.Set1, Iso15924.Codes> _table = new()
        {
            [Iso631.Set1.ae] = Iso15924.Codes.Avst,
            [Iso631.Set1.af] = Iso15924.Codes.Latn,
            [Iso631.Set1.am] = Iso15924.Codes.Ethi,
            [Iso631.Set1.ar] = Iso15924.Codes.Arab,
            [Iso631.Set1.az] = Iso15924.Codes.Latn,
            [Iso631.Set1.be] = Iso15924.Codes.Cyrl,
            [Iso631.Set1.bg] = Iso15924.Codes.Cyrl,
            [Iso631.Set1.bn] = Iso15924.Codes.Beng,
            [Iso631.Set1.bo] = Iso15924.Codes.Tibt,
            [Iso631.Set1.br] = Iso15924.Codes.Latn,
            [Iso631.Set1.bs] = Iso15924.Codes.Latn,
            [Iso631.Set1.ca] = Iso15924.Codes.Latn,
            [Iso631.Set1.cs] = Iso15924.Codes.Latn,
            [Iso631.Set1.cu] = Iso15924.Codes.Cyrs,
            [Iso631.Set1.cy] = Iso15924.Codes.Latn,
            [Iso631.Set1.da] = Iso15924.Codes.Latn,
            [Iso631.Set1.de] = Iso15924.Codes.Latn,
            [Iso631.Set1.el] = Iso15924.Codes.Grek,
            [Iso631.Set1.en] = Iso15924.Codes.Latn,
            [Iso631.Set1.es] = Iso15924.Codes.Latn,
            [Iso631.Set1.et] = Iso15924.Codes.Latn,
            [Iso631.Set1.eu] = Iso15924.Codes.Latn,
            [Iso631.Set1.fa] = Iso15924.Codes.Arab,
            [Iso631.Set1.ff] = Iso15924.Codes.Latn,
            [Iso631.Set1.fi] = Iso15924.Codes.Latn,
            [Iso631.Set1.fo] = Iso15924.Codes.Latn,
            [Iso631.Set1.fr] = Iso15924.Codes.Latn,
            [Iso631.Set1.fy] = Iso15924.Codes.Latn,
            [Iso631.Set1.ga] = Iso15924.Codes.Latn,
            [Iso631.Set1.gd] = Iso15924.Codes.Latn,
            [Iso631.Set1.gl] = Iso15924.Codes.Latn,
            [Iso631.Set1.gu] = Iso15924.Codes.Gujr,
            [Iso631.Set1.ha] = Iso15924.Codes.Latn,
            [Iso631.Set1.he] = Iso15924.Codes.Hebr,
            [Iso631.Set1.hr] = Iso15924.Codes.Latn,
            [Iso631.Set1.hu] = Iso15924.Codes.Latn,
            [Iso631.Set1.hy] = Iso15924.Codes.Armn,
            [Iso631.Set1.id] = Iso15924.Codes.Latn,
            [Iso631.Set1.ig] = Iso15924.Codes.Latn,
            [Iso631.Set1.@is] = Iso15924.Codes.Latn,
            [Iso631.Set1.it] = Iso15924.Codes.Latn,
            [Iso631.Set1.ja] = Iso15924.Codes.Jpan,
            [Iso631.Set1.jv] = Iso15924.Codes.Java,
            [Iso631.Set1.ka] = Iso15924.Codes.Geor,
            [Iso631.Set1.kl] = Iso15924.Codes.Latn,
            [Iso631.Set1.km] = Iso15924.Codes.Khmr,
            [Iso631.Set1.kn] = Iso15924.Codes.Knda,
            [Iso631.Set1.ko] = Iso15924.Codes.Kore,
            [Iso631.Set1.ky] = Iso15924.Codes.Cyrl,
            [Iso631.Set1.la] = Iso15924.Codes.Latn,
            [Iso631.Set1.lb] = Iso15924.Codes.Latn,
            [Iso631.Set1.lo] = Iso15924.Codes.Laoo,
            [Iso631.Set1.lt] = Iso15924.Codes.Latn,
            [Iso631.Set1.lv] = Iso15924.Codes.Latn,
            [Iso631.Set1.mk] = Iso15924.Codes.Cyrl,
            [Iso631.Set1.ml] = Iso15924.Codes.Mlym,
            [Iso631.Set1.mn] = Iso15924.Codes.Cyrl,
            [Iso631.Set1.ms] = Iso15924.Codes.Latn,
            [Iso631.Set1.my] = Iso15924.Codes.Mymr,
            [Iso631.Set1.nb] = Iso15924.Codes.Latn,
            [Iso631.Set1.nl] = Iso15924.Codes.Latn,
            [Iso631.Set1.nn] = Iso15924.Codes.Latn,
            [Iso631.Set1.no] = Iso15924.Codes.Latn,
            [Iso631.Set1.or] = Iso15924.Codes.Orya,
            [Iso631.Set1.pl] = Iso15924.Codes.Latn,
            [Iso631.Set1.pt] = Iso15924.Codes.Latn,
            [Iso631.Set1.rm] = Iso15924.Codes.Latn,
            [Iso631.Set1.ro] = Iso15924.Codes.Latn,
            [Iso631.Set1.ru] = Iso15924.Codes.Cyrl,
            [Iso631.Set1.rw] = Iso15924.Codes.Latn,
            [Iso631.Set1.sd] = Iso15924.Codes.Sind,
            [Iso631.Set1.se] = Iso15924.Codes.Latn,
            [Iso631.Set1.si] = Iso15924.Codes.Sinh,
            [Iso631.Set1.sk] = Iso15924.Codes.Latn,
            [Iso631.Set1.sl] = Iso15924.Codes.Latn,
            [Iso631.Set1.sq] = Iso15924.Codes.Latn,
            [Iso631.Set1.sr] = Iso15924.Codes.Latn,
            [Iso631.Set1.su] = Iso15924.Codes.Sund,
            [Iso631.Set1.sv] = Iso15924.Codes.Latn,
            [Iso631.Set1.sw] = Iso15924.Codes.Latn,
            [Iso631.Set1.ta] = Iso15924.Codes.Taml,
            [Iso631.Set1.te] = Iso15924.Codes.Telu,
            [Iso631.Set1.tg] = Iso15924.Codes.Cyrl,
            [Iso631.Set1.th] = Iso15924.Codes.Thai,
            [Iso631.Set1.tk] = Iso15924.Codes.Latn,
            [Iso631.Set1.tl] = Iso15924.Codes.Tglg,
            [Iso631.Set1.tn] = Iso15924.Codes.Latn,
            [Iso631.Set1.tr] = Iso15924.Codes.Latn,
            [Iso631.Set1.tt] = Iso15924.Codes.Cyrl,
            [Iso631.Set1.ug] = Iso15924.Codes.Arab,
            [Iso631.Set1.uk] = Iso15924.Codes.Cyrl,
            [Iso631.Set1.ur] = Iso15924.Codes.Arab,
            [Iso631.Set1.uz] = Iso15924.Codes.Latn,
            [Iso631.Set1.vi] = Iso15924.Codes.Latn,
            [Iso631.Set1.xh] = Iso15924.Codes.Latn,
            [Iso631.Set1.zh] = Iso15924.Codes.Hans,
            [Iso631.Set1.yo] = Iso15924.Codes.Latn,
            [Iso631.Set1.zu] = Iso15924.Codes.Latn
        };

        /// <summary>
        /// Delegates straight to Dictionary.TryGetValue. For a listed key such as ja, it returns
        /// true with scriptCode set to Jpan. For any Set1 value absent from the table, it returns
        /// false and scriptCode is default(Codes), which is Adlm because that member is 0. Callers
        /// must test the returned bool, because the out value alone does not signal a miss.
        /// </summary>
        public static bool TryGetScript(Iso631.Set1 languageCode, out Iso15924.Codes scriptCode) => _table.TryGetValue(languageCode, out scriptCode);
    }
}
