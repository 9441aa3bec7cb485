/*
 * Checks the translation file format parser on whole files, on headers alone and on broken
 * sections. A file starts with "key: value" header pairs, followed by sections split by dash
 * lines. Each section holds an id, a path and optional numbered parameters, then "## name:"
 * blocks. A block's text sits on the same line or after a blank line. The parser collects errors
 * into a BList and keeps going. A bad header becomes null while the sections are still read, and a
 * bad section keeps its header but loses its body.
 */
using System;
using Bounce.ManagedCollections;
using Bounce.Unmanaged;
using JalreLor;
using Xunit;

namespace Tests.JalreLor
{
    public class TranslationFileParserTests
    {
        /// <summary>
        /// The first section uses the one-line block form; the second uses the multi-line form,
        /// with a parameters list and a context block.
        /// </summary>
        private const string TWO_SECTIONS = @"target: game
language: nb-NO
language-name: Norwegian Bokmål
authors: Kari, Ola

------------------------------------------------------------

id: 10a41bd3-f2c9-4f2a-903b-2947818c5cfc
path: SystemMessages/Cancel

## source text: Cancel
## translation: Avbryt

------------------------------------------------------------

id: 983a03e3-2366-4057-b15f-11b0487f33de
path: Test/Attack
parameters:
0. [text] attacker name
1. [gender] target gender

## context:

n/a

## source text:

{0} would like to attack

## translation:

{0} vil gjerne angripe
";

        /// <summary>
        /// Wraps the string as a span, since the parser reads spans and reports into the caller's
        /// error list.
        /// </summary>
        private static TranslationFileParser.TranslationFile Parse(string text, BList<TranslationFileParser.ParseError> errors)
        {
            return TranslationFileParser.ParseFile(text.AsSpan(), errors);
        }

        [Fact]
        public void ParsesHeaderAndBothSections()
        {
            var errors = new BList<TranslationFileParser.ParseError>(10);
            var file = Parse(TWO_SECTIONS, errors);

            Assert.Equal(0, errors.Length);
            Assert.Equal("game", file.FileHeader.Target);
            Assert.Equal("nb-NO", file.FileHeader.Language.ToString());
            Assert.Equal("Norwegian Bokmål", file.FileHeader.LanguageName);
            Assert.Equal("Kari, Ola", file.FileHeader.Authors);
            Assert.Equal(2, file.TranslationSections.Length);

            var first = file.TranslationSections[0];
            Assert.True(NGuid.TryParse("10a41bd3-f2c9-4f2a-903b-2947818c5cfc", out var firstId));
            Assert.Equal(firstId, first.Header.Id);
            Assert.Equal("SystemMessages/Cancel", first.Header.Path);
            // A missing parameters line gives null, not an empty array; a missing context block
            // likewise gives a null Context.
            Assert.Null(first.Header.Parameters);
            Assert.Null(first.Body.Context);
            Assert.Equal("Cancel", first.Body.SourceText.Text);
            Assert.Equal("Avbryt", first.Body.Translation.Text);

            var second = file.TranslationSections[1];
            Assert.Equal("Test/Attack", second.Header.Path);
            // Each parameter line "N. [type] name" is split into its number, the type inside the
            // brackets and the rest as name.
            Assert.Equal(2, second.Header.Parameters.Length);
            Assert.Equal("text", second.Header.Parameters[0].Type);
            Assert.Equal("attacker name", second.Header.Parameters[0].ParamName);
            Assert.Equal(1, second.Header.Parameters[1].paramNum);
            Assert.Equal("gender", second.Header.Parameters[1].Type);
            // In the multi-line form, the blank lines around a block's text are not part of the
            // text.
            Assert.Equal("n/a", second.Body.Context.Text);
            Assert.Equal("{0} would like to attack", second.Body.SourceText.Text);
            Assert.Equal("{0} vil gjerne angripe", second.Body.Translation.Text);
        }

        [Fact]
        public void UnknownHeaderPairIsReportedAndDropsTheHeader()
        {
            var errors = new BList<TranslationFileParser.ParseError>(10);
            // Swapping the authors line for an unknown key leaves exactly one error in an
            // otherwise valid file.
            var file = Parse(TWO_SECTIONS.Replace("authors: Kari, Ola", "version: 2"), errors);

            Assert.Equal(1, errors.Length);
            Assert.Equal("Unknown header pair 'version: 2'", errors[0].Message);
            // One bad pair makes the whole header null.
            Assert.Null(file.FileHeader);
            // The sections are still read.
            Assert.Equal(2, file.TranslationSections.Length);
            Assert.Equal("Avbryt", file.TranslationSections[0].Body.Translation.Text);
        }

        /// <summary>
        /// Each case parses a header alone; the expected message only has to be among the errors,
        /// since a case may produce more than one.
        /// </summary>
        [Theory]
        [InlineData("language: nb-NO\n", "No target specified")]
        [InlineData("target: a\ntarget: b\n", "Double definition of 'target'")]
        [InlineData("target: a\nlanguage: xx-YY\n", "Unknown language code 'xx-YY'")]
        [InlineData("target: a\nlanguage: nb-NO\nlanguage: de\n", "Double definition of 'language'")]
        [InlineData("target: a\njust words\n", "Invalid header pair 'just words'")]
        public void HeaderMistakes(string header, string expected)
        {
            var errors = new BList<TranslationFileParser.ParseError>(10);
            var fileHeader = TranslationFileParser.ParseFileHeader(header.AsSpan(), errors);

            Assert.Null(fileHeader);
            Assert.Contains(expected, ErrorMessages(errors));
        }

        [Fact]
        public void SectionMistakes()
        {
            // The first section has an unparsable id and no source text; the second numbers its
            // first parameter 1 instead of 0.
            const string text = @"target: a

------------------------------------------------------------

id: not-a-guid
path: A

## translation: only a translation

------------------------------------------------------------

id: 10a41bd3-f2c9-4f2a-903b-2947818c5cfc
path: B
parameters:
1. [text] second first

## source text: B
## translation: b
";
            var errors = new BList<TranslationFileParser.ParseError>(10);
            var file = Parse(text, errors);
            var messages = ErrorMessages(errors);

            Assert.Contains("Failed to parse section id 'not-a-guid'", messages);
            Assert.Contains(messages, m => m.StartsWith("Source text missing from section:"));
            Assert.Contains(messages, m => m.StartsWith("Out of order parameters:"));
            // Broken sections are still counted, so section indexes keep matching the file's
            // order.
            Assert.Equal(2, file.TranslationSections.Length);
            // A body without a source text is dropped as a whole, though its translation block is
            // present.
            Assert.Null(file.TranslationSections[0].Body);
            // Out-of-order parameters are reported but do not cost the section its body.
            Assert.Equal("b", file.TranslationSections[1].Body.Translation.Text);
        }

        [Fact]
        public void TextOnTheLastLineOfTheFileIsKept()
        {
            // The file ends without a newline, right after the last translation line.
            const string text = "target: a\n\n------------------------------------------------------------\n\n"
                                + "id: 10a41bd3-f2c9-4f2a-903b-2947818c5cfc\npath: X\n\n"
                                + "## source text:\n\nHello\nthere\n\n## translation:\n\nHei\nder";
            var errors = new BList<TranslationFileParser.ParseError>(10);
            var file = Parse(text, errors);

            Assert.Equal(0, errors.Length);
            // Line breaks inside a block are kept, while the blank line before the next marker is
            // not.
            Assert.Equal("Hello\nthere", file.TranslationSections[0].Body.SourceText.Text);
            Assert.Equal("Hei\nder", file.TranslationSections[0].Body.Translation.Text);
        }

        /// <summary>
        /// Copies the messages into a plain array so Assert.Contains can search them as strings.
        /// </summary>
        private static string[] ErrorMessages(BList<TranslationFileParser.ParseError> errors)
        {
            var messages = new string[errors.Length];
            for (int i = 0; i < errors.Length; ++i)
            {
                messages[i] = errors[i].Message;
            }
            return messages;
        }
    }
}
