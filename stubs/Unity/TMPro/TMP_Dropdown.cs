// Stand-in for TMP_Dropdown (TextMeshPro package): a dropdown control, plain; keeps its options.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Dropdown : Selectable
    {
        public class OptionData
        {
            public string text { get; set; }
            public Sprite image { get; set; }
        }

        [SerializeField] private List<OptionData> m_Options = new List<OptionData>();

        public List<OptionData> options
        {
            get => m_Options;
            set => m_Options = value;
        }
    }
}
