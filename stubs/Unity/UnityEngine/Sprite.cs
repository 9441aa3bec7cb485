// Stand-in for Sprite (Unity engine): an image asset, plain; holds no pixels.
namespace UnityEngine
{
    public sealed class Sprite : Object
    {
    }
}
