// Stand-in for UnityEngine.Experimental.Rendering.TextureCreationFlags (engine): plain flags enum for texture creation.
using System;

namespace UnityEngine.Experimental.Rendering
{
    [Flags]
    public enum TextureCreationFlags
    {
        None = 0,
        MipChain = 1,
    }
}
