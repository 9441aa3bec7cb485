/*
 * Numbers the VM operations from 0 through 62 with no gaps, and AsByteCodes gives each one the
 * same number shifted into the high byte of a ushort. Both lists are const, so C# copies the
 * values into any code compiled against them. Renumbering an op therefore changes its meaning for
 * everything built with the old number. A new op needs a line in both classes.
 */
namespace Spaghet.Compiler.Ops
{
    public static class OpCodes
     {
         public const ushort NoOp = 0;
         public const ushort SizedLiteral = 1;
         public const ushort End = 2;
         public const ushort Pack3V32IntoV128 = 3;
         public const ushort PackV32IntoV128 = 4;
         public const ushort ConvertIntToFloat = 5;
         public const ushort ConvertInt3ToFloat3 = 6;
         public const ushort CallFunction = 7;
         /// <summary>
         /// Each arithmetic op comes in four variants in a fixed order: Int, Float, Int3, Float3.
         /// So AddNInts is 8 and AddNFloat3s is 11, and SubtractN and MultiplyN repeat the pattern
         /// starting at 12 and 16.
         /// </summary>
         public const ushort AddNInts = 8;
         public const ushort AddNFloats = 9;
         public const ushort AddNInt3s = 10;
         public const ushort AddNFloat3s = 11;
         public const ushort SubtractNInts = 12;
         public const ushort SubtractNFloats = 13;
         public const ushort SubtractNInt3s = 14;
         public const ushort SubtractNFloat3s = 15;
         public const ushort MultiplyNInts = 16;
         public const ushort MultiplyNFloats = 17;
         public const ushort MultiplyNInt3s = 18;
         public const ushort MultiplyNFloat3s = 19;
         /// <summary>
         /// Division has only the Float and Float3 variants, 20 and 21, which breaks the four-step
         /// pattern.
         /// </summary>
         public const ushort DivideNFloats = 20;
         public const ushort DivideNFloat3s = 21;
         /// <summary>
         /// Abs and MinMax go back to the four-variant order Int, Float, Int3, Float3, starting at
         /// 22 and 26.
         /// </summary>
         public const ushort AbsInt = 22;
         public const ushort AbsFloat = 23;
         public const ushort AbsInt3 = 24;
         public const ushort AbsFloat3 = 25;
         public const ushort MinMaxInt = 26;
         public const ushort MinMaxFloat = 27;
         public const ushort MinMaxInt3 = 28;
         public const ushort MinMaxFloat3 = 29;
         /// <summary>
         /// From here the math ops come in pairs, Float then Float3, for example CeilFloat 32 and
         /// CeilFloat3 33. SinCos and Round follow the same pattern.
         /// </summary>
         public const ushort SinCosFloat = 30;
         public const ushort SinCosFloat3 = 31;
         public const ushort CeilFloat = 32;
         public const ushort CeilFloat3 = 33;
         public const ushort FloorFloat = 34;
         public const ushort FloorFloat3 = 35;
         public const ushort RoundFloat = 36;
         public const ushort RoundFloat3 = 37;
         public const ushort ClampFloat = 38;
         public const ushort ClampFloat3 = 39;
         public const ushort RemapFloat = 40;
         public const ushort RemapFloat3 = 41;
         public const ushort ThresholdFloat = 42;
         public const ushort ThresholdFloat3 = 43;
         /// <summary>
         /// Length pairs Int3 with Float3, at 44 and 45, instead of Float with Float3.
         /// </summary>
         public const ushort LengthInt3 = 44;
         public const ushort LengthFloat3 = 45;
         /// <summary>
         /// Codes 46 to 56 have one entry each, with no type variants.
         /// </summary>
         public const ushort YieldTo = 46;
         public const ushort LoadLocalTime = 47;
         public const ushort SetExecutionStateCode = 48;
         public const ushort ResetLocalTime = 49;
         public const ushort DriveAnimationClip = 50;
         public const ushort SetMesh = 51;
         public const ushort Sample = 52;
         public const ushort SetRotation = 53;
         public const ushort SetPosition = 54;
         public const ushort SetLightIntensity = 55;
         public const ushort PassthroughValue = 56;
         /// <summary>
         /// The random ops put Float before Int (57 Float, 58 Int, 59 Float3, 60 Int3), unlike the
         /// arithmetic order. RandomValueType numbers the same kinds 2, 1, 4, 3.
         /// </summary>
         public const ushort RandomFloat = 57;
         public const ushort RandomInt = 58;
         public const ushort RandomFloat3 = 59;
         public const ushort RandomInt3 = 60;
         public const ushort WrapFloatLiteralBounds = 61;
         /// <summary>
         /// The highest code. A new op would take 63 and also needs a matching AsByteCodes line.
         /// </summary>
         public const ushort LoadTempAssetYRot = 62;
         
         /// <summary>
         /// Shifting by 8 moves each code into the high byte and leaves the low byte zero. For
         /// example, CallFunction 7 becomes 7 &lt;&lt; 8 = 1792 (0x0700), and LoadTempAssetYRot 62
         /// becomes 15872 (0x3E00).
         /// </summary>
         public static class AsByteCodes
         {
             /// <summary>
             /// The shift is computed as an int, and C# accepts it as a ushort constant only
             /// because the result fits. Any op above 255 would stop this class compiling. NoOp
             /// stays 0.
             /// </summary>
             public const ushort NoOp = OpCodes.NoOp << 8;
             /// <summary>
             /// Each line refers to its OpCodes name rather than a literal, so changing a number
             /// there also changes the byte code here.
             /// </summary>
             public const ushort SizedLiteral = OpCodes.SizedLiteral << 8;
             public const ushort End = OpCodes.End << 8;
             public const ushort Pack3V32IntoV128 = OpCodes.Pack3V32IntoV128 << 8;
             public const ushort PackV32IntoV128 = OpCodes.PackV32IntoV128 << 8;
             public const ushort ConvertIntToFloat = OpCodes.ConvertIntToFloat << 8;
             public const ushort ConvertInt3ToFloat3 = OpCodes.ConvertInt3ToFloat3 << 8;
             public const ushort CallFunction = OpCodes.CallFunction << 8;
             public const ushort AddNInts = OpCodes.AddNInts << 8;
             public const ushort AddNFloats = OpCodes.AddNFloats << 8;
             public const ushort AddNInt3s = OpCodes.AddNInt3s << 8;
             public const ushort AddNFloat3s = OpCodes.AddNFloat3s << 8;
             public const ushort SubtractNInts = OpCodes.SubtractNInts << 8;
             public const ushort SubtractNFloats = OpCodes.SubtractNFloats << 8;
             public const ushort SubtractNInt3s = OpCodes.SubtractNInt3s << 8;
             public const ushort SubtractNFloat3s = OpCodes.SubtractNFloat3s << 8;
             public const ushort MultiplyNInts = OpCodes.MultiplyNInts << 8;
             public const ushort MultiplyNFloats = OpCodes.MultiplyNFloats << 8;
             public const ushort MultiplyNInt3s = OpCodes.MultiplyNInt3s << 8;
             public const ushort MultiplyNFloat3s = OpCodes.MultiplyNFloat3s << 8;
             public const ushort DivideNFloats = OpCodes.DivideNFloats << 8;
             public const ushort DivideNFloat3s = OpCodes.DivideNFloat3s << 8;
             public const ushort AbsInt = OpCodes.AbsInt << 8;
             public const ushort AbsFloat = OpCodes.AbsFloat << 8;
             public const ushort AbsInt3 = OpCodes.AbsInt3 << 8;
             public const ushort AbsFloat3 = OpCodes.AbsFloat3 << 8;
             public const ushort MinMaxInt = OpCodes.MinMaxInt << 8;
             public const ushort MinMaxFloat = OpCodes.MinMaxFloat << 8;
             public const ushort MinMaxInt3 = OpCodes.MinMaxInt3 << 8;
             public const ushort MinMaxFloat3 = OpCodes.MinMaxFloat3 << 8;
             public const ushort SinCosFloat = OpCodes.SinCosFloat << 8;
             public const ushort SinCosFloat3 = OpCodes.SinCosFloat3 << 8;
             public const ushort CeilFloat = OpCodes.CeilFloat << 8;
             public const ushort CeilFloat3 = OpCodes.CeilFloat3 << 8;
             public const ushort FloorFloat = OpCodes.FloorFloat << 8;
             public const ushort FloorFloat3 = OpCodes.FloorFloat3 << 8;
             public const ushort RoundFloat = OpCodes.RoundFloat << 8;
             public const ushort RoundFloat3 = OpCodes.RoundFloat3 << 8;
             public const ushort ClampFloat = OpCodes.ClampFloat << 8;
             public const ushort ClampFloat3 = OpCodes.ClampFloat3 << 8;
             public const ushort RemapFloat = OpCodes.RemapFloat << 8;
             public const ushort RemapFloat3 = OpCodes.RemapFloat3 << 8;
             public const ushort ThresholdFloat = OpCodes.ThresholdFloat << 8;
             public const ushort ThresholdFloat3 = OpCodes.ThresholdFloat3 << 8;
             public const ushort LengthInt3 = OpCodes.LengthInt3 << 8;
             public const ushort LengthFloat3 = OpCodes.LengthFloat3 << 8;
             public const ushort YieldTo = OpCodes.YieldTo << 8;
             public const ushort LoadLocalTime = OpCodes.LoadLocalTime << 8;
             public const ushort SetExecutionStateCode = OpCodes.SetExecutionStateCode << 8;
             public const ushort ResetLocalTime = OpCodes.ResetLocalTime << 8;
             public const ushort DriveAnimationClip = OpCodes.DriveAnimationClip << 8;
             public const ushort SetMesh = OpCodes.SetMesh << 8;
             public const ushort Sample = OpCodes.Sample << 8;
             public const ushort SetRotation = OpCodes.SetRotation << 8;
             public const ushort SetPosition = OpCodes.SetPosition << 8;
             public const ushort SetLightIntensity = OpCodes.SetLightIntensity << 8;
             public const ushort PassthroughValue = OpCodes.PassthroughValue << 8;
             public const ushort RandomFloat = OpCodes.RandomFloat << 8;
             public const ushort RandomInt = OpCodes.RandomInt << 8;
             public const ushort RandomFloat3 = OpCodes.RandomFloat3 << 8;
             public const ushort RandomInt3 = OpCodes.RandomInt3 << 8;
             public const ushort WrapFloatLiteralBounds = OpCodes.WrapFloatLiteralBounds << 8;
             /// <summary>
             /// The last entry, matching the last code in OpCodes.
             /// </summary>
             public const ushort LoadTempAssetYRot = OpCodes.LoadTempAssetYRot << 8;
         }
     }
}
