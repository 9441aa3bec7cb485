// Stand-in for TextMeshPro (TextMeshPro package): text placed in the world, plain; keeps its text.
namespace TMPro
{
    public class TextMeshPro : TMP_Text
    {
    }
}
