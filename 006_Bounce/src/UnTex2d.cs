/*
 * Describes a 2D texture as plain data: size, mip count, format, compression mode and a byte
 * array. UnTexFormat values map to Unity GraphicsFormat through a table indexed by the enum value,
 * and the static constructor checks that table against the enum names. The two TryGetFormat
 * overloads translate in each direction, treating GraphicsFormat.None as having no equivalent.
 */
using System;
using System.Runtime.CompilerServices;
using BSR;
using Bounce;
using Bounce.Unmanaged;
using Unity.Mathematics;

public struct UnTex2d
{
    public int2 Size;
    public int MipmapLevelCount;

    public UnTexFormat Format;
    public Compression DataCompression;
    /// <summary>
    /// Texture bytes, stored as DataCompression states.
    /// </summary>
    public Array<byte> Data;
    

    public enum Compression : short
    {
        None,
        MiniZ,
    }
    
    public enum UnTexFormat : short
    {
        Invalid = 0,
        
        R8G8B8_SRGB = 0,
        R8G8B8_UNorm = 0,
        
        R8G8B8A8_SRGB = 3,
        R8G8B8A8_UNorm = 4,

        RGBA_BC7_SRGB = 5,
        RGBA_BC7_UNorm = 6,

        RGBA_DXT1_SRGB = 7,
        RGBA_DXT1_UNorm = 8,

        RGBA_DXT5_SRGB = 9,
        RGBA_DXT5_UNorm = 10,
    }

    /// <summary>
    /// Indexed by UnTexFormat value; None marks a value with no Unity format.
    /// </summary>
    private static readonly UnityEngine.Experimental.Rendering.GraphicsFormat[] _equivalents;

    static UnTex2d()
    {
        _equivalents = new[]
        {
            UnityEngine.Experimental.Rendering.GraphicsFormat.None,
            UnityEngine.Experimental.Rendering.GraphicsFormat.None,
            UnityEngine.Experimental.Rendering.GraphicsFormat.None,
            UnityEngine.Experimental.Rendering.GraphicsFormat.R8G8B8A8_SRGB,
            UnityEngine.Experimental.Rendering.GraphicsFormat.R8G8B8A8_UNorm,
            UnityEngine.Experimental.Rendering.GraphicsFormat.RGBA_BC7_SRGB,
            UnityEngine.Experimental.Rendering.GraphicsFormat.RGBA_BC7_UNorm,
            UnityEngine.Experimental.Rendering.GraphicsFormat.RGBA_DXT1_SRGB,
            UnityEngine.Experimental.Rendering.GraphicsFormat.RGBA_DXT1_UNorm,
            UnityEngine.Experimental.Rendering.GraphicsFormat.RGBA_DXT5_SRGB,
            UnityEngine.Experimental.Rendering.GraphicsFormat.RGBA_DXT5_UNorm,
        };
        
        var len = _equivalents.Length;
        var names = Enum.GetNames(typeof(UnTexFormat));
        // The table must have one entry per enum name. Each non-None entry's name must equal the
        // enum name at the same position, so an index always stands for the matching format.
        BDebug.AssertHard(names.Length == len);
            
        for (var i = 0; i < len; i++)
        {
            var srcFormat = _equivalents[i];
            if (srcFormat == UnityEngine.Experimental.Rendering.GraphicsFormat.None)
                continue;

            BDebug.AssertHard(srcFormat.ToString() == names[i]);
        }
    }

    /// <summary>
    /// Linear search for the table entry equal to srcFormat; the entry's index becomes the result.
    /// Because entries 0 to 2 are None, passing GraphicsFormat.None finds index 0 and returns true.
    /// </summary>
    public static bool TryGetFormat(UnityEngine.Experimental.Rendering.GraphicsFormat srcFormat, out UnTexFormat dstFormat)
    {
        var len = _equivalents.Length;
        for (var i = 0; i < len; i++)
        {
            if (_equivalents[i] != srcFormat)
                continue;

            dstFormat = (UnTexFormat)i;
            return true;
        }
        
        dstFormat = UnTexFormat.Invalid;
        return false;
    }

    /// <summary>
    /// Direct lookup by enum value. A value outside the table throws IndexOutOfRangeException, and
    /// a value mapped to None gives false.
    /// </summary>
    public static bool TryGetFormat(UnTexFormat srcFormat, out UnityEngine.Experimental.Rendering.GraphicsFormat dstFormat)
    {
        dstFormat = _equivalents[(int)srcFormat];
        return dstFormat != UnityEngine.Experimental.Rendering.GraphicsFormat.None;
    }

    /// <summary>
    /// True for the SRGB members and for Invalid; every other value, including the UNorm members,
    /// gives false.
    /// </summary>
    public static bool FormatIsSrgb(UnTexFormat format)
    {
        return format switch
        {
            UnTexFormat.Invalid => true,

            UnTexFormat.R8G8B8A8_SRGB => true,

            UnTexFormat.RGBA_BC7_SRGB => true,

            UnTexFormat.RGBA_DXT1_SRGB => true,
            
            UnTexFormat.RGBA_DXT5_SRGB => true,

            _ => false
        };
    }
}
