/*
 * A world-space TextMeshPro text that, in play mode, swaps in the translation found for its id and
 * can export its current text as a registry entry. An id is assigned during validation once
 * localization is on and there is text or context, and SetNewIds replaces it on demand. Unlike
 * UiText, Touch here ignores ShouldBeLocalized and keeps no fallback, so a missing translation
 * leaves whatever text is currently shown.
 */
using System;
using Bounce;
using JalreLor;
using Bounce.ManagedCollections;
using Bounce.Unmanaged;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace JalreLor
{
    public class SceneText : TMPro.TextMeshPro, ILocalizedText<SceneText>, ILocalizedElem
    {
        [SerializeField] private SerializedNGuid _id;
        [SerializeField] private bool _shouldBeLocalized;

        [SerializeField]
        public string _context;

        [SerializeField]
        public TextParameters _textParameters;

        public bool ShouldBeLocalized
        {
            get => _shouldBeLocalized;
            set => _shouldBeLocalized = value;
        }

        public string Context
        {
            get => _context;
            set => _context = value;
        }

        public TextParameters TextParameters
        {
            get => _textParameters;
            set => _textParameters = value;
        }

        protected override void OnEnable()
        {
            // Calls the TextMeshPro base validation directly, not the override below, so no id is
            // generated on enable.
            base.OnValidate();
            Touch();
            base.OnEnable();
        }

        public void Touch()
        {
            // Outside play mode the serialized text is never overwritten, so authored text stays
            // intact in the editor.
            if (Application.isPlaying && LanguageManager.TryGetTranslationFor(_id, out string text))
            {
                this.text = text;
            }
        }

        public void ApplyParams()
        {
        }

        public void SetNewIds()
        {
            BDebug.AssertHard(NGuid.TryGenerateNewGuid(out NGuid id));
            _id = id;
        }

        public void ExtractEntries(BList<Entry> entries)
        {
            // Exports the text currently shown, which after Touch in play mode may already be a
            // translation rather than the authored text.
            entries.Add(new Entry {Id = _id, Text = this.text, Context = _context});
        }

        protected override void OnValidate()
        {
            // A new id is generated only while the id is still default and there is non-blank text
            // or context; an existing id is kept here and changes only through SetNewIds.
            if (_shouldBeLocalized && (_id.Equals(default(NGuid)) && (!string.IsNullOrWhiteSpace(text) || !string.IsNullOrWhiteSpace(_context))))
            {
                BDebug.AssertHard(NGuid.TryGenerateNewGuid(out NGuid id));
                _id = id;
            }

            base.OnValidate();
        }
    }
}
