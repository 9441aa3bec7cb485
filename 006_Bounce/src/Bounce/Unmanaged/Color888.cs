/*
 * Packs an RGB colour into three bytes, converting from Unity Color floats and back. It also
 * converts to an int that holds R in bits 0–7, G in bits 8–15 and B in bits 16–23.
 */
using System.Runtime.InteropServices;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Mathematics;
using UnityEngine;

namespace Bounce.Unmanaged
{
	[StructLayout(LayoutKind.Sequential, Size = (3))]
	public readonly struct Color888
	{
		public readonly byte R;
		public readonly byte G;
		public readonly byte B;

		public Color888(byte r, byte g, byte b)
		{
			R = r;
			G = g;
			B = b;
		}

		public Color888(float r, float g, float b)
		{
			// Scales to 0–255, clamps, then truncates: 0.5 gives 127 and 1.2 gives 255.
			R = (byte) math.clamp(r * 255f, 0f, 255f);
			G = (byte) math.clamp(g * 255f, 0f, 255f);
			B = (byte) math.clamp(b * 255f, 0f, 255f);
		}

		public Color888(Color col) : this(col.r, col.g, col.b)
		{
			
		}

		/// <summary>
		/// This is 1/255, the inverse of the encode scale.
		/// </summary>
		private const float DECODE_DIVIDE = 0.00392156862745098f;

		public int ToInt()
		{
			return R | (G << 8) | (B << 16);
		}

		public static Color888 FromInt(int packed)
		{
			return new Color888((byte) (packed & 0xFF), (byte) (packed >> 8 & 0xFF), (byte) (packed >> 16 & 0xFF));
		}

		public static explicit operator Color(Color888 col)
		{
			return new Color(col.R * DECODE_DIVIDE, DECODE_DIVIDE * col.G, DECODE_DIVIDE * col.B);
		}
	}
}
