// Stand-in for TextAlignmentOptions (TextMeshPro package): where a text sits in its rectangle.
namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 257,
        TopRight = 260,
        BottomLeft = 1025,
        BottomRight = 1028
    }
}
