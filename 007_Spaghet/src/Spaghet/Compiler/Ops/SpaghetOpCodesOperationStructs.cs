/*
 * Defines one struct per operation, each pairing a ByteCode with its operands. Every struct has a
 * private constructor and a static Op factory that loads the matching constant from
 * OpCodes.AsByteCodes; YieldTo also packs an argument count into the low bits. Operands are either
 * Address fields or immediate values, such as indices, ranges and a state code, stored in the
 * struct itself. OpCode is never stored and is always derived from ByteCode through
 * Encoding.OpCode.
 */
using System;
using Bounce;
using Bounce.ManagedCollections;

namespace Spaghet.Compiler.Ops
{
	/// <summary>
	/// Carries five float3 input addresses, the value plus an input range and an output range, and
	/// one destination, with no immediate operands.
	/// </summary>
	public struct RemapFloat3
	{
		/// <summary>
		/// ByteCode holds the opcode constant, and for YieldTo an argument count as well. It is the
		/// only field the OpCode property reads.
		/// </summary>
		public readonly ushort ByteCode;

		/// <summary>
		/// OpCode is computed from ByteCode on every read, so it cannot drift from the constant
		/// that Op stored.
		/// </summary>
		public byte OpCode => Encoding.OpCode(ByteCode);

		public readonly Address Address0; // Input: float3
		public readonly Address Address1; // In Range: Min float3
		public readonly Address Address2; // In Range: Max float3
		public readonly Address Address3; // Out Range: Min float3
		public readonly Address Address4; // Out Range: Max float3
		public readonly Address Destination; // float3

		/// <summary>
		/// The constructor is private and every field is readonly, so apart from
		/// default(RemapFloat3) the only way to get a populated value is through Op.
		/// </summary>
		RemapFloat3(
			ushort byteCode,
			Address address0,
			Address address1,
			Address address2,
			Address address3,
			Address address4,
			Address destination)
		{
			ByteCode = byteCode;
			Address0 = address0;
			Address1 = address1;
			Address2 = address2;
			Address3 = address3;
			Address4 = address4;
			Destination = destination;
		}

		public static RemapFloat3 Op(
			Address address0, // Input: float3
			Address address1, // In Range: Min float3
			Address address2, // In Range: Max float3
			Address address3, // Out Range: Min float3
			Address address4, // Out Range: Max float3
			Address destination) // float3
		{
			// AsByteCodes.RemapFloat3 is 0x2900, so the low byte is zero; every opcode constant in this file keeps
			// its low byte clear.
			ushort byteCode = OpCodes.AsByteCodes.RemapFloat3;
			// The arguments are forwarded in the same order the fields are declared.
			return new RemapFloat3(byteCode, address0, address1, address2, address3, address4, destination);
		}
	}

	/// <summary>
	/// A scalar threshold: the input and threshold addresses come first, then the value used when
	/// the input is at or above the threshold.
	/// </summary>
	public struct ThresholdFloat
	{
		public readonly ushort ByteCode;

		public byte OpCode => Encoding.OpCode(ByteCode);

		public readonly Address Address0; // Input: float
		public readonly Address Address1; // Threshold: float
		public readonly Address Address2; // Value If Above Or Equal: float
		public readonly Address Destination; // Value If Below : float

		ThresholdFloat(
			ushort byteCode,
			Address address0,
			Address address1,
			Address address2,
			Address destination)
		{
			ByteCode = byteCode;
			Address0 = address0;
			Address1 = address1;
			Address2 = address2;
			Destination = destination;
		}

		public static ThresholdFloat Op(
			Address address0, // Input: float
			Address address1, // Threshold: float
			Address address2, // Value If Above Or Equal: float
			Address destination) // Value If Below : float
		{
			// AsByteCodes.ThresholdFloat is 0x2A00, with the low byte clear like the other constants.
			ushort byteCode = OpCodes.AsByteCodes.ThresholdFloat;
			return new ThresholdFloat(byteCode, address0, address1, address2, destination);
		}
	}

	/// <summary>
	/// The float3 form of ThresholdFloat, with the same operand order and every operand
	/// three-component.
	/// </summary>
	public struct ThresholdFloat3
	{
		public readonly ushort ByteCode;

		public byte OpCode => Encoding.OpCode(ByteCode);

		public readonly Address Address0; // Input: float3
		public readonly Address Address1; // Threshold: float3
		public readonly Address Address2; // Value If Above Or Equal: float3
		public readonly Address Destination; // Value If Below: float3

		ThresholdFloat3(
			ushort byteCode,
			Address address0,
			Address address1,
			Address address2,
			Address destination)
		{
			ByteCode = byteCode;
			Address0 = address0;
			Address1 = address1;
			Address2 = address2;
			Destination = destination;
		}

		public static ThresholdFloat3 Op(
			Address address0, // Input: float3
			Address address1, // Threshold: float3
			Address address2, // Value If Above Or Equal: float3
			Address destination) // Value If Below: float3
		{
			ushort byteCode = OpCodes.AsByteCodes.ThresholdFloat3;
			return new ThresholdFloat3(byteCode, address0, address1, address2, destination);
		}
	}

	/// <summary>
	/// Reads an int3 address and writes an int destination, so this length is stored as an integer.
	/// </summary>
	public struct LengthInt3
	{
		public readonly ushort ByteCode;

		public byte OpCode => Encoding.OpCode(ByteCode);

		public readonly Address Address0; // Input: int3
		public readonly Address Destination; // int

		LengthInt3(
			ushort byteCode,
			Address address0,
			Address destination)
		{
			ByteCode = byteCode;
			Address0 = address0;
			Destination = destination;
		}

		public static LengthInt3 Op(
			Address address0, // Input: int3
			Address destination) // int
		{
			ushort byteCode = OpCodes.AsByteCodes.LengthInt3;
			return new LengthInt3(byteCode, address0, destination);
		}
	}


	/// <summary>
	/// Reads a float3 address and writes a float destination.
	/// </summary>
	public struct LengthFloat3
	{
		public readonly ushort ByteCode;

		public byte OpCode => Encoding.OpCode(ByteCode);

		public readonly Address Address0; // Input: float3
		public readonly Address Destination; // float

		LengthFloat3(
			ushort byteCode,
			Address address0,
			Address destination)
		{
			ByteCode = byteCode;
			Address0 = address0;
			Destination = destination;
		}

		public static LengthFloat3 Op(
			Address address0, // Input: float3
			Address destination) // float
		{
			ushort byteCode = OpCodes.AsByteCodes.LengthFloat3;
			return new LengthFloat3(byteCode, address0, destination);
		}
	}

	/// <summary>
	/// The only struct here whose ByteCode is not a bare constant, because the argument count is
	/// ORed into it.
	/// </summary>
	public struct YieldTo
	{
		public readonly ushort ByteCode;

		public byte OpCode => Encoding.OpCode(ByteCode);
		/// <summary>
		/// ArgCount masks ByteCode with Encoding.ArgCountMask. With the default argCount of 1, the
		/// masked value read back is 1.
		/// </summary>
		public byte ArgCount => (byte) (ByteCode & Encoding.ArgCountMask);

		/// <summary>
		/// The default parameter applies only when the constructor is called with no argument; Op
		/// always passes the byte code it built.
		/// </summary>
		YieldTo(
			ushort byteCode = 1)
		{
			ByteCode = byteCode;
		}

		public static YieldTo Op(byte argCount = 1)
		{
			// The assert limits argCount to Encoding.MaxArgCount before it is packed.
			BDebug.AssertHard(argCount <= Encoding.MaxArgCount);

			// AsByteCodes.YieldTo is 0x2E00. With the default argCount of 1 the result is 0x2E01, which is
			// 11777.
			ushort byteCode = (ushort) (OpCodes.AsByteCodes.YieldTo | (argCount & Encoding.ArgCountMask));
			// Masking argCount again before the OR keeps any count from spilling into the opcode
			// bits.
			return new YieldTo(byteCode);
		}
	}

	/// <summary>
	/// Has a destination but no input address; whatever it loads comes from outside the operand
	/// list.
	/// </summary>
	public struct LoadLocalTime
	{
		public readonly ushort ByteCode;

		public byte OpCode => Encoding.OpCode(ByteCode);

		public readonly Address Destination;

		LoadLocalTime(
			ushort byteCode,
			Address destination)
		{
			ByteCode = byteCode;
			Destination = destination;
		}

		public static LoadLocalTime Op(Address destination)
		{
			ushort byteCode = OpCodes.AsByteCodes.LoadLocalTime;
			return new LoadLocalTime(byteCode, destination);
		}
	}

	/// <summary>
	/// Has no operands at all: ByteCode is its whole content.
	/// </summary>
	public struct ResetLocalTime
	{
		public readonly ushort ByteCode;

		public byte OpCode => Encoding.OpCode(ByteCode);

		ResetLocalTime(
			ushort byteCode)
		{
			ByteCode = byteCode;
		}

		public static ResetLocalTime Op()
		{
			ushort byteCode = OpCodes.AsByteCodes.ResetLocalTime;
			return new ResetLocalTime(byteCode);
		}
	}
	
	/// <summary>
	/// Declared as a readonly struct, unlike most structs here, though its single operand, a
	/// destination, matches LoadLocalTime.
	/// </summary>
	public readonly struct LoadTempAssetYRot
	{
		public readonly ushort ByteCode;

		public byte OpCode => Encoding.OpCode(ByteCode);

		public readonly Address Destination;

		LoadTempAssetYRot(
			ushort byteCode,
			Address destination)
		{
			ByteCode = byteCode;
			Destination = destination;
		}

		public static LoadTempAssetYRot Op(Address destination)
		{
			ushort byteCode = OpCodes.AsByteCodes.LoadTempAssetYRot;
			return new LoadTempAssetYRot(byteCode, destination);
		}
	}

	/// <summary>
	/// The new state code is an immediate ushort in the struct itself, not an Address read at run
	/// time.
	/// </summary>
	public struct SetExecutionStateCode
	{
		public readonly ushort ByteCode;

		public byte OpCode => Encoding.OpCode(ByteCode);

		public readonly ushort NewExecutionStateCode;

		SetExecutionStateCode(
			ushort byteCode,
			ushort newExecutionStateCode)
		{
			ByteCode = byteCode;
			NewExecutionStateCode = newExecutionStateCode;
		}

		public static SetExecutionStateCode Op(ushort newExecutionStateCode)
		{
			ushort byteCode = OpCodes.AsByteCodes.SetExecutionStateCode;
			return new SetExecutionStateCode(byteCode, newExecutionStateCode);
		}
	}

	/// <summary>
	/// Pairs an immediate clip index with the address of its fraction input.
	/// </summary>
	public struct DriveAnimationClip
	{
		public readonly ushort ByteCode;

		public byte OpCode => Encoding.OpCode(ByteCode);

		public readonly short AnimatorClipIndex;

		public readonly Address Address0; // 0-1 Fraction

		DriveAnimationClip(
			ushort byteCode,
			short animatorIndex,
			Address address0)
		{
			ByteCode = byteCode;
			// Op's animatorIndex parameter is stored as AnimatorClipIndex.
			AnimatorClipIndex = animatorIndex;
			Address0 = address0;
		}

		public static DriveAnimationClip Op(
			short animatorIndex,
			Address address0)
		{
			ushort byteCode = OpCodes.AsByteCodes.DriveAnimationClip;
			return new DriveAnimationClip(byteCode, animatorIndex, address0);
		}
	}

	/// <summary>
	/// CurveIndex is an immediate short, while the sampled input and the result are addresses.
	/// </summary>
	public struct SampleCurve
	{
		public readonly ushort ByteCode;

		public byte OpCode => Encoding.OpCode(ByteCode);

		public readonly short CurveIndex;

		public readonly Address Address0; // Input float
		public readonly Address Destination; // float

		SampleCurve(
			ushort byteCode,
			short curveIndex,
			Address address0,
			Address destination)
		{
			ByteCode = byteCode;
			CurveIndex = curveIndex;
			Address0 = address0;
			Destination = destination;
		}

		/// <summary>
		/// Op takes the input address before curveIndex, but the constructor takes curveIndex
		/// first, so the factory reorders them.
		/// </summary>
		public static SampleCurve Op(
			Address address0,
			short curveIndex,
			Address destination)
		{
			// This uses AsByteCodes.Sample, whose name does not follow the struct name the way the
			// other constants do.
			ushort byteCode = OpCodes.AsByteCodes.Sample;
			return new SampleCurve(byteCode, curveIndex, address0, destination);
		}
	}

	/// <summary>
	/// MeshSetIndex is an immediate; the mesh index to set is read from Address0.
	/// </summary>
	public struct SetMesh
	{
		public readonly ushort ByteCode;

		public byte OpCode => Encoding.OpCode(ByteCode);

		public readonly short MeshSetIndex;

		public readonly Address Address0; // Mesh Index: int

		SetMesh(
			ushort byteCode,
			short meshSetIndex,
			Address address0)
		{
			ByteCode = byteCode;
			MeshSetIndex = meshSetIndex;
			Address0 = address0;
		}

		public static SetMesh Op(
			short meshSetIndex,
			Address address0)
		{
			ushort byteCode = OpCodes.AsByteCodes.SetMesh;
			return new SetMesh(byteCode, meshSetIndex, address0);
		}
	}
	
	/// <summary>
	/// TargetTransformIndex is an immediate; the rotation is read from Address0.
	/// </summary>
	public struct SetRotation
	{
		public readonly ushort ByteCode;

		public byte OpCode => Encoding.OpCode(ByteCode);

		public readonly short TargetTransformIndex;

		public readonly Address Address0; // Rotation: quaternion

		SetRotation(
			ushort byteCode,
			short targetTransformIndex,
			Address address0)
		{
			ByteCode = byteCode;
			TargetTransformIndex = targetTransformIndex;
			Address0 = address0;
		}

		public static SetRotation Op(
			short targetTransformIndex,
			Address address0)
		{
			ushort byteCode = OpCodes.AsByteCodes.SetRotation;
			return new SetRotation(byteCode, targetTransformIndex, address0);
		}
	}

	/// <summary>
	/// Same layout as SetRotation, but Address0 holds a float3 position.
	/// </summary>
	public struct SetPosition
	{
		public readonly ushort ByteCode;

		public byte OpCode => Encoding.OpCode(ByteCode);

		public readonly short TargetTransformIndex;

		public readonly Address Address0; // Position: float3

		SetPosition(
			ushort byteCode,
			short targetTransformIndex,
			Address address0)
		{
			ByteCode = byteCode;
			TargetTransformIndex = targetTransformIndex;
			Address0 = address0;
		}

		public static SetPosition Op(
			short targetTransformIndex,
			Address address0)
		{
			ushort byteCode = OpCodes.AsByteCodes.SetPosition;
			return new SetPosition(byteCode, targetTransformIndex, address0);
		}
	}

	/// <summary>
	/// LightIndex is an immediate, and the intensity is read from Address0.
	/// </summary>
	public struct SetLightIntensity
	{
		public readonly ushort ByteCode;

		public byte OpCode => Encoding.OpCode(ByteCode);

		public readonly short LightIndex;

		public readonly Address Address0;

		SetLightIntensity(
			ushort byteCode,
			short lightIndex,
			Address address0)
		{
			ByteCode = byteCode;
			LightIndex = lightIndex;
			Address0 = address0;
		}

		public static SetLightIntensity Op(
			short lightIndex,
			Address address0)
		{
			ushort byteCode = OpCodes.AsByteCodes.SetLightIntensity;
			return new SetLightIntensity(byteCode, lightIndex, address0);
		}
	}
	
	/// <summary>
	/// The IR PassthroughValue emitted by Ceil for integer inputs is lowered with a layout like
	/// this one: one source address and one destination.
	/// </summary>
	public struct PassthroughValue
	{
		public readonly ushort ByteCode;

		public byte OpCode => Encoding.OpCode(ByteCode);

		public readonly Address Address0;
		public readonly Address Destination;
		
		PassthroughValue(
			ushort byteCode,
			Address address0,
			Address destination)
		{
			ByteCode = byteCode;
			Address0 = address0;
			Destination = destination;
		}

		public static PassthroughValue Op(Address address0, Address destination)
		{
			ushort byteCode = OpCodes.AsByteCodes.PassthroughValue;
			return new PassthroughValue(byteCode, address0, destination);
		}
	}
	
	/// <summary>
	/// The seed comes from an address, while UpdateMode, Min and Max are immediates fixed when the
	/// op is built.
	/// </summary>
	public struct RandomFloat
	{
		public readonly ushort ByteCode;

		public byte OpCode => Encoding.OpCode(ByteCode);

		public readonly Address Address0; // Seed: int

		/// <summary>
		/// UpdateMode is stored as given; these structs do not interpret it.
		/// </summary>
		public readonly RandomUpdateMode UpdateMode;
		public readonly float Min;
		public readonly float Max;

		public readonly Address Destination;
		
		RandomFloat(
			ushort byteCode,
			Address address0,
			RandomUpdateMode updateMode,
			float min,
			float max,
			Address destination)
		{
			ByteCode = byteCode;
			Address0 = address0;
			UpdateMode = updateMode;
			Min = min;
			Max = max;
			Destination = destination;
		}

		public static RandomFloat Op(
			Address address0, 
			RandomUpdateMode updateMode, 
			float min, 
			float max, 
			Address destination)
		{
			ushort byteCode = OpCodes.AsByteCodes.RandomFloat;
			return new RandomFloat(byteCode, address0, updateMode, min, max, destination);
		}
	}
	
	/// <summary>
	/// Integer counterpart of RandomFloat, with int immediate bounds.
	/// </summary>
	public struct RandomInt
	{
		public readonly ushort ByteCode;

		public byte OpCode => Encoding.OpCode(ByteCode);

		public readonly Address Address0; // Seed: int

		public readonly RandomUpdateMode UpdateMode;
		public readonly int Min;
		public readonly int Max;

		public readonly Address Destination;

		RandomInt(
			ushort byteCode,
			Address address0,
			RandomUpdateMode updateMode,
			int min,
			int max,
			Address destination)
		{
			ByteCode = byteCode;
			Address0 = address0;
			UpdateMode = updateMode;
			Min = min;
			Max = max;
			Destination = destination;
		}

		public static RandomInt Op(
			Address address0,
			RandomUpdateMode updateMode,
			int min,
			int max,
			Address destination)
		{
			ushort byteCode = OpCodes.AsByteCodes.RandomInt;
			return new RandomInt(byteCode, address0, updateMode, min, max, destination);
		}
	}
	
	/// <summary>
	/// Although the result is float3, Min and Max are single floats, so all three components share
	/// one range.
	/// </summary>
	public struct RandomFloat3
	{
		public readonly ushort ByteCode;

		public byte OpCode => Encoding.OpCode(ByteCode);

		public readonly Address Address0; // Seed: int

		public readonly RandomUpdateMode UpdateMode;
		public readonly float Min;
		public readonly float Max;

		public readonly Address Destination;

		RandomFloat3(
			ushort byteCode,
			Address address0,
			RandomUpdateMode updateMode,
			float min,
			float max,
			Address destination)
		{
			ByteCode = byteCode;
			Address0 = address0;
			UpdateMode = updateMode;
			Min = min;
			Max = max;
			Destination = destination;
		}

		public static RandomFloat3 Op(
			Address address0,
			RandomUpdateMode updateMode,
			float min,
			float max,
			Address destination)
		{
			ushort byteCode = OpCodes.AsByteCodes.RandomFloat3;
			return new RandomFloat3(byteCode, address0, updateMode, min, max, destination);
		}
	}
	
	/// <summary>
	/// Like RandomFloat3, its range is a single pair of ints rather than per-component bounds.
	/// </summary>
	public struct RandomInt3
	{
		public readonly ushort ByteCode;

		public byte OpCode => Encoding.OpCode(ByteCode);

		public readonly Address Address0; // Seed: int

		public readonly RandomUpdateMode UpdateMode;
		public readonly int Min;
		public readonly int Max;

		public readonly Address Destination;

		RandomInt3(
			ushort byteCode,
			Address address0,
			RandomUpdateMode updateMode,
			int min,
			int max,
			Address destination)
		{
			ByteCode = byteCode;
			Address0 = address0;
			UpdateMode = updateMode;
			Min = min;
			Max = max;
			Destination = destination;
		}

		public static RandomInt3 Op(
			Address address0,
			RandomUpdateMode updateMode,
			int min,
			int max,
			Address destination)
		{
			ushort byteCode = OpCodes.AsByteCodes.RandomInt3;
			return new RandomInt3(byteCode, address0, updateMode, min, max, destination);
		}
	}
	
	/// <summary>
	/// A readonly struct whose bounds are float immediates rather than addresses, so they are fixed
	/// when the op is built.
	/// </summary>
	public readonly struct WrapFloatLiteralBounds
	{
		public readonly ushort ByteCode;

		public byte OpCode => Encoding.OpCode(ByteCode);

		public readonly Address Address0; // Value: float
		/// <summary>
		/// Min and Max are stored as passed, and Op does not check that Min is below Max.
		/// </summary>
		public readonly float Min;
		public readonly float Max;

		public readonly Address Destination;

		WrapFloatLiteralBounds(
			ushort byteCode,
			Address address0,
			float min,
			float max,
			Address destination)
		{
			ByteCode = byteCode;
			Address0 = address0;
			Min = min;
			Max = max;
			Destination = destination;
		}

		public static WrapFloatLiteralBounds Op(
			Address address0,
			float min,
			float max,
			Address destination)
		{
			// Like the other factories, Op only loads the constant and forwards its arguments,
			// with no validation.
			ushort byteCode = OpCodes.AsByteCodes.WrapFloatLiteralBounds;
			return new WrapFloatLiteralBounds(byteCode, address0, min, max, destination);
		}
	}
}
