using System;
using System.Runtime.InteropServices;
using Unity.Mathematics;
using UnityEditor;
using UnityEngine;

namespace Bounce.Unmanaged
{
	/// <summary>
	/// Simply Datatype for 16 bytes for storing the GUIDs used in this package format
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 16)]
	[Serializable]
 	public struct Bytes16 : IEquatable<Bytes16>
	{
		/// <summary>
		/// The 16 bytes of the GUID.
		/// </summary>
		[SerializeField] private uint4 _dataA;
		
		/// <summary>
		/// This compares all four uints, so equality covers the full 16 bytes.
		/// </summary>
		public bool Equals(Bytes16 other)
		{
			return _dataA.Equals(other._dataA);
		}
	}
}
