/*
 * Pins down LanguageDesignator, the value that names a translation's language: parsing tags of the
 * form language, optional script, optional region into ISO codes, the short and display forms,
 * JSON round trips, filters, and generated user languages printed as # and hex. It also checks
 * which script a language resolves to, from its tag or from DefaultScriptsForLanguage.
 */
using JalreLor;
using Newtonsoft.Json;
using Xunit;

namespace Tests.JalreLor
{
    public class LanguageDesignatorTests
    {
        [Fact]
        public void ParsesLanguageScriptAndRegion()
        {
            // A full tag parses into the ISO triplet form.
            Assert.True(LanguageDesignator.TryParse("sr-Latn-RS", out var designator));

            Assert.Equal(LanguageDesignator.InternalForm.BounceIsoTripletV0, designator.Form);
            Assert.Equal("sr-Latn-RS", designator.ToString());
            Assert.Equal("Serbian (Latin, Serbia)", designator.DisplayName);
            // All three parts come back, each with its has-flag set.
            Assert.True(designator.TryGetIsoTriplet(out var language, out var hasRegion, out var region, out var hasScript, out var script));
            Assert.Equal(Iso631.Set1.sr, language);
            Assert.True(hasRegion);
            Assert.Equal(Iso3166_1.CodesAlpha2.RS, region);
            Assert.True(hasScript);
            Assert.Equal(Iso15924.Codes.Latn, script);
            // The constructor takes language, region, script, unlike the tag's
            // language-script-region order.
            Assert.Equal(new LanguageDesignator(Iso631.Set1.sr, Iso3166_1.CodesAlpha2.RS, Iso15924.Codes.Latn), designator);
        }

        [Theory]
        [InlineData("fr", "fr", "French")]
        [InlineData("en-US", "en-US", "English (United States)")]
        [InlineData("sr-Cyrl", "sr-Cyrl", "Serbian (Cyrillic)")]
        [InlineData("zh-Hant-TW", "zh-Hant-TW", "Chinese (Han Traditional, Taiwan)")]
        public void OneOrTwoFieldsAfterTheLanguage(string code, string printed, string displayName)
        {
            Assert.True(LanguageDesignator.TryParse(code, out var designator));
            // ShortCode prints each tag back exactly as parsed.
            Assert.Equal(printed, designator.ShortCode);
            Assert.Equal(displayName, designator.DisplayName);
        }

        [Fact]
        public void ASingleFieldIsARegionOrAScript()
        {
            // After the language, a two-letter upper-case field is read as a region and a
            // four-letter one as a script.
            Assert.True(LanguageDesignator.TryParse("en-US", out var withRegion));
            Assert.False(withRegion.TryGetIsoScriptCode(out _));
            Assert.True(LanguageDesignator.TryParse("sr-Cyrl", out var withScript));
            Assert.True(withScript.TryGetIsoScriptCode(out var script));
            Assert.Equal(Iso15924.Codes.Cyrl, script);
            // A script alone leaves hasRegion false.
            Assert.True(withScript.TryGetIsoTriplet(out _, out var hasRegion, out _, out _, out _));
            Assert.False(hasRegion);
        }

        /// <summary>
        /// Rejected: empty, an upper-case language, a lower-case region, a three-letter region, an
        /// unknown language, a script after the region, a trailing field, and a # form shorter than
        /// a user code.
        /// </summary>
        [Theory]
        [InlineData("")]
        [InlineData("EN")]
        [InlineData("en-us")]
        [InlineData("en-USA")]
        [InlineData("xx-US")]
        [InlineData("sr-RS-Latn")]
        [InlineData("en-Latn-US-x")]
        [InlineData("#abc")]
        public void RejectsMalformedTags(string code)
        {
            Assert.False(LanguageDesignator.TryParse(code, out var designator));
            // On failure the out value is the default designator.
            Assert.Equal(default(LanguageDesignator), designator);
        }

        [Fact]
        public void UserLanguageRoundTripsThroughItsHexForm()
        {
            Assert.True(LanguageDesignator.TryGenerateNewUserLanguageDesignator(out var user));
            Assert.Equal(LanguageDesignator.InternalForm.UserLang, user.Form);
            // A user language holds no ISO language code.
            Assert.False(user.TryGetIsoLanguageCode(out _));

            string printed = user.ToString();
            Assert.StartsWith("#", printed);
            // "#" plus 32 hex digits, that is 16 bytes, gives 33 characters.
            Assert.Equal(33, printed.Length);
            // The display name is that same text.
            Assert.Equal(printed, user.DisplayName);
            Assert.True(LanguageDesignator.TryParse(printed, out var parsed));
            // Parsing the printed form gives back an equal designator.
            Assert.Equal(user, parsed);
        }

        [Fact]
        public void JsonCarriesTheShortCode()
        {
            var designator = new LanguageDesignator(Iso631.Set1.nb, Iso3166_1.CodesAlpha2.NO);
            string json = JsonConvert.SerializeObject(designator);

            // Written as one ShortCode property; reading it back gives an equal value.
            Assert.Equal("{\"ShortCode\":\"nb-NO\"}", json);
            Assert.Equal(designator, JsonConvert.DeserializeObject<LanguageDesignator>(json));
        }

        [Fact]
        public void FiltersMatchOnTheirCodesOnly()
        {
            LanguageDesignator.TryParse("sr-Latn-RS", out var serbianLatin);
            LanguageDesignator.TryParse("fr-FR", out var french);
            LanguageDesignator.TryGenerateNewUserLanguageDesignator(out var user);

            // A filter matches when every code it was given equals the designator's, ignoring the
            // rest; a user language has no ISO codes and never matches.
            var serbian = new LanguageDesignator.Filter(Iso631.Set1.sr);
            Assert.True(serbian.Matches(serbianLatin));
            Assert.False(serbian.Matches(french));
            Assert.False(serbian.Matches(user));
            Assert.True(new LanguageDesignator.Filter(Iso3166_1.CodesAlpha2.FR).Matches(french));
            Assert.True(new LanguageDesignator.Filter(Iso631.Set1.sr, Iso15924.Codes.Latn).Matches(serbianLatin));
            // A Cyrl filter fails on Latin Serbian.
            Assert.False(new LanguageDesignator.Filter(Iso15924.Codes.Cyrl).Matches(serbianLatin));
        }

        [Fact]
        public void ScriptForLanguage()
        {
            LanguageDesignator.TryParse("sr-Cyrl-RS", out var serbianCyrillic);
            Assert.True(LanguageManager.TryGetScriptForLanguage(serbianCyrillic, out var named));
            // A script named in the tag is used as is.
            Assert.Equal(Iso15924.Codes.Cyrl, named);

            LanguageDesignator.TryParse("zh-CN", out var chinese);
            Assert.True(LanguageManager.TryGetScriptForLanguage(chinese, out var byDefault));
            // Without a script, zh falls back to its default, Hans.
            Assert.Equal(Iso15924.Codes.Hans, byDefault);

            Assert.True(DefaultScriptsForLanguage.TryGetScript(Iso631.Set1.ja, out var japanese));
            Assert.Equal(Iso15924.Codes.Jpan, japanese);
            // A language with no listed default gives false.
            Assert.False(DefaultScriptsForLanguage.TryGetScript(Iso631.Set1.ab, out _));
        }
    }
}
