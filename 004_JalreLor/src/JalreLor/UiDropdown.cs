/*
 * A TextMeshPro dropdown whose option labels are localized together as one newline-separated
 * string under a single id. In play mode with localization on, Touch remembers the options it
 * first sees, then builds new options from the translated lines when their count matches, keeping
 * each original image; otherwise it restores the remembered options. ExtractEntries exports the
 * current labels joined with newlines, the same shape Touch reads back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bounce;
using Bounce.ManagedCollections;
using Bounce.Unmanaged;
using TMPro;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UI;

namespace JalreLor
{
    public class UiDropdown : TMP_Dropdown, ILocalizedElem
    {
        [SerializeField] private SerializedNGuid _id;
        [SerializeField] private bool _shouldBeLocalized;
        [SerializeField] private string _context;

        [SerializeField]
        public TextParameters _textParameters;

        /// <summary>
        /// Set on the first localized Touch and never reassigned, so later language changes start
        /// from these options rather than from an earlier translation.
        /// </summary>
        private List<TMP_Dropdown.OptionData> _fallbackOptions;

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
            // Calls the dropdown base validation directly, not the override below, so no id is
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
                _fallbackOptions ??= options;
                if (LanguageManager.TryGetTranslationFor(_id, out string text))
                {
                    var span = text.AsSpan();
                    var n = SpanHelpers.ScanCountingLines(span);
                    // Each translated line is paired with the option at the same index, so a
                    // dropdown with three options accepts only a translation counting three lines;
                    // any other count restores the fallback options.
                    if (_fallbackOptions.Count == n)
                    {
                        var list = new List<TMP_Dropdown.OptionData>();
                        var i = SpanHelpers.GetLineEnumerator(span);
                        var k = 0;
                        while (i.MoveNext())
                        {
                            // Only the label is translated; the image is copied from the fallback
                            // option at position k.
                            list.Add(new OptionData
                            {
                                text = i.Current.ToString(),
                                image = _fallbackOptions[k].image,
                            });
                            k++;
                        }
                        options = list;
                    }
                    else
                    {
                        options = _fallbackOptions;
                    }
                }
                else
                {
                    options = _fallbackOptions;
                }
            }
        }

        public void SetNewIds()
        {
            BDebug.AssertHard(NGuid.TryGenerateNewGuid(out NGuid id));
            _id = id;
        }

        public void ExtractEntries(BList<Entry> entries)
        {
            // Joining with '\n' gives the multi-line form Touch splits back into options; an empty
            // options list exports an empty string.
            entries.Add(new Entry {Id = _id, Text = string.Join('\n', this.options.Select(x => x.text)), Context = _context});
        }

        protected override void OnValidate()
        {
            // For a dropdown, having any option at all, instead of non-blank text, qualifies it
            // for a new id.
            if (_shouldBeLocalized && (_id.Equals(default(NGuid)) && (options.Count > 0 || !string.IsNullOrWhiteSpace(_context))))
            {
                BDebug.AssertHard(NGuid.TryGenerateNewGuid(out NGuid id));
                _id = id;
            }

            ApplyParams();
            base.OnValidate();
        }
    }
}
