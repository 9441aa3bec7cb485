/*
 * A UI TextMeshPro label that, in play mode with localization on, shows the translation for its id
 * and otherwise falls back to its authored text. The authored text is captured on the first such
 * Touch, so a later call after a language change starts from it rather than from the previous
 * translation. Validation assigns an id once there is text or context to localize.
 */
using System;
using Bounce;
using Bounce.ManagedCollections;
using Bounce.Unmanaged;
using TMPro;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UI;

namespace JalreLor
{
    public class UiText : TextMeshProUGUI, ILocalizedText<UiText>, ILocalizedElem
    {
        [SerializeField] private SerializedNGuid _id;
        [SerializeField] private bool _shouldBeLocalized;
        [SerializeField] private string _context;
        
        [SerializeField]
        public TextParameters _textParameters;

        /// <summary>
        /// Null until the first localized Touch in play mode and never reset afterwards, so text
        /// set at runtime later does not become the fallback.
        /// </summary>
        private string _fallbackText;

        public bool ShouldBeLocalized
        {
            get => _shouldBeLocalized;
            set => _shouldBeLocalized = value;
        }

        public TextParameters TextParameters
        {
            get => _textParameters;
            set => _textParameters = value;
        }

        public string Context
        {
            get => _context;
            set => _context = value;
        }

        protected override void OnEnable()
        {
            // Calls the TextMeshPro base validation directly, not the override below, so no id is
            // generated on enable.
            base.OnValidate();
            Touch();
            ApplyParams();
            base.OnEnable();
        }
        
        public void ApplyParams()
        {
        }

        public void Touch()
        {
            if (_shouldBeLocalized && Application.isPlaying)
            {
                _fallbackText ??= text;
                // When no translation exists, the captured fallback is restored even if an earlier
                // call had shown a translation.
                text = LanguageManager.TryGetTranslationFor(_id, out string translated) ? translated : _fallbackText;
            }
        }

        public void SetNewIds()
        {
            BDebug.AssertHard(NGuid.TryGenerateNewGuid(out NGuid id));
            _id = id;
        }

        public void ExtractEntries(BList<Entry> entries)
        {
            // Exports the text currently displayed, which is the translation if Touch already
            // applied one.
            entries.Add(new Entry {Id = _id, Text = this.text, Context = _context});
        }
        
        protected override void OnValidate()
        {
            if (_shouldBeLocalized && (_id.Equals(default(NGuid)) && (!string.IsNullOrWhiteSpace(text) || !string.IsNullOrWhiteSpace(_context))))
            {
                BDebug.AssertHard(NGuid.TryGenerateNewGuid(out NGuid id));
                _id = id;
            }

            ApplyParams();
            base.OnValidate();
        }
    }
}
