// The writer half of TSDiceSerializerExtensions for one die's result, which DiceManager.cs writes
// in a group and reads back with ReadDiceResultData.

public static partial class TSDiceSerializerExtensions
{
	/// <summary>
	/// Resource, operator, results, modifier: the order ReadDiceResultData reads them in. A null
	/// resource is written as an empty string, as the group writer does with its name.
	/// </summary>
	private static void Write(this System.IO.BinaryWriter writer, DiceManager.DiceResultData resultData)
	{
		writer.Write(resultData.Resource ?? "");
		writer.Write((byte)resultData.DiceOperator);
		writer.Write(resultData.Results, (bw, val) => bw.Write(val));
		writer.Write(resultData.Modifier);
	}
}
