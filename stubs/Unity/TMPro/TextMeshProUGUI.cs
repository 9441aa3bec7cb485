// Stand-in for TextMeshProUGUI (TextMeshPro package): text on a UI canvas, plain; keeps its text.
namespace TMPro
{
    public class TextMeshProUGUI : TMP_Text
    {
    }
}
