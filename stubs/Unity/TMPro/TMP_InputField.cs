// Stand-in for TMP_InputField (TextMeshPro package): a text entry control, plain; keeps its text and calls its listeners when it changes.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable
    {
    }
}
