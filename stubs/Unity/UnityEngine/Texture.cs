// Stand-in for UnityEngine.Texture (engine): plain; the size, format and mip count every texture keeps.
using UnityEngine.Experimental.Rendering;

namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public virtual GraphicsFormat graphicsFormat { get; protected set; }
        public int mipmapCount { get; protected set; }
        public FilterMode filterMode { get; set; }
    }
}
