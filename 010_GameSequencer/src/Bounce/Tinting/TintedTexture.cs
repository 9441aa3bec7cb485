/*
 * Declares a TintedTexture class that has no fields or methods.
 */
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Rendering;
using UnityEngine.Timeline;

namespace Bounce.Tinting
{
    public class TintedTexture
    {
    }
}
