/*
 * Checks Text handles against a TextRegistry: an unregistered handle reports not created and
 * prints as empty, and registering gives it its source text. A registry accepts each id only once,
 * and unknown ids or a default handle with no registry find nothing. A default
 * TextScriptParameters uses the normal TextMeshPro style.
 */
using JalreLor;
using TMPro;
using UnityEngine;
using Xunit;
using static Tests.JalreLor.LanguageTestScope;

namespace Tests.JalreLor
{
    [Collection("JalreLor")]
    public class TextTests
    {
        [Fact]
        public void RegisteredTextsAreFoundByTheirHandle()
        {
            var registry = ScriptableObject.CreateInstance<TextRegistry>();
            var text = new Text(registry);
            Assert.False(text.IsCreated);
            Assert.Equal("", text.ToString());

            Assert.True(Text.TryRegisterAsNewEntry(ref text, "Open", "Menu/Open"));

            Assert.True(text.IsCreated);
            Assert.Equal("Open", text.ToString());
            // A new unregistered handle on the same registry is not equal to the registered one.
            Assert.False(text.Equals(new Text(registry)));
            Assert.Single(registry.ToArray());
            // An id is registered once; the first text stays.
            Assert.False(registry.TryRegisterText(text.Id, "Close", "Menu/Close"));
            Assert.Equal("Open", text.ToString());
        }

        [Fact]
        public void UnknownIdsAndMissingRegistriesGiveNoText()
        {
            var registry = ScriptableObject.CreateInstance<TextRegistry>();
            Assert.False(registry.TryGetText(NewId(), out var text));
            Assert.Null(text);
            Assert.False(registry.TryGetContext(NewId(), out _));
            // A default Text has no registry, so both lookups fail instead of throwing.
            Assert.False(default(Text).TryGetText(out _));
            Assert.False(default(Text).TryGetContext(out _));
            Assert.Equal("", default(Text).ToString());
        }

        [Fact]
        public void AStyleHashWithoutAStyleFallsBackToNormal()
        {
            var parameters = new TextScriptParameters();

            // With no style hash set, textStyle resolves to TMP_Style.NormalStyle.
            Assert.Same(TMP_Style.NormalStyle, parameters.textStyle);
        }
    }
}
