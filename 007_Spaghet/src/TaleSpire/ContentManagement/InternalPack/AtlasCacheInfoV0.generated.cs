/*
 * Stores where an icon atlas lives, its size and the pixel region and hash of each icon in it.
 * Icon offers three ways to build that region: one from a rect already in pixels, and two that
 * scale a UV rect in 0 to 1 by the texture size.
 */
using BSR;
using Bounce.Mathematics;
using System;
using System.Runtime.CompilerServices;
using Unity.Mathematics;
using UnityEngine;

namespace TaleSpire.ContentManagement.InternalPack
{
	public struct AtlasCacheInfoV0
	{
		public BSR.String LocalPath;
		public int2 Size;
		public Array<AtlasCacheInfoV0.Icon> Icons;

		public readonly struct Icon
		{
			public readonly AtlasRegion Region;
			public readonly Hash128 Hash;

			public Icon(AtlasRegion region, Hash128 hash)
			{
				Region = region;
				Hash = hash;
			}

			/// <summary>
			/// The rect is taken as pixels already. Convert.ToUInt16 rounds each float to the
			/// nearest integer and throws OverflowException outside 0 to 65535.
			/// </summary>
			public static Icon CreateFromPixelRect(Rect region, Hash128 hash)
			{
				var (minX, minY) = (float2)region.min;
				return new Icon(new AtlasRegion(
					Convert.ToUInt16(minX),
					Convert.ToUInt16(minY),
					Convert.ToUInt16(region.width),
					Convert.ToUInt16(region.height)
				), hash);
			}

			/// <summary>
			/// Example: a UV rect at x 0.25 with width 0.125 on a 512 texture gives x 128 and width
			/// 64. max.y minus height equals min.y, so the y origin is scaled the same way.
			/// </summary>
			public static Icon CreateFromUvRect(Rect region, int texSize, Hash128 hash)
			{
				var (minX, minY) = (float2)region.min;
				return new Icon(new AtlasRegion(
					Convert.ToUInt16(minX * texSize),
					Convert.ToUInt16((region.max.y - region.height) * texSize),
					Convert.ToUInt16(region.width * texSize),
					Convert.ToUInt16(region.height * texSize)
				), hash);
			}

			/// <summary>
			/// Same as the square version, but x values scale by texSize.x and y values by
			/// texSize.y.
			/// </summary>
			public static Icon CreateFromUvRect(Rect region, int2 texSize, Hash128 hash)
			{
				var minX = region.min.x;
				var maxY = region.max.y;
				return new Icon(new AtlasRegion(
					Convert.ToUInt16(minX * texSize.x),
					Convert.ToUInt16((maxY - region.height) * texSize.y),
					Convert.ToUInt16(region.width * texSize.x),
					Convert.ToUInt16(region.height * texSize.y)
				), hash);
			}
		}
	}
}
