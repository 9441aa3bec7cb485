using Unity.Mathematics;
using UnityEngine;

namespace Bounce.Textures
{
    /// <summary>
    /// Texture helpers.
    /// </summary>
    public static class TextureExtensions
    {
        /// <summary>
        /// The texture's width and height in pixels.
        /// </summary>
        public static int2 GetDimensions(this Texture2D texture) => new int2(texture.width, texture.height);
    }
}
