/*
 * Parses date-time text with round-trip kind handling, throwing with the quoted input on failure.
 */
using System;
using System.Globalization;

public static class DateTimeHelper
{
	private static DateTime ParseDateTime(string dtStr)
	{
		if (!DateTime.TryParse(dtStr, null, DateTimeStyles.RoundtripKind, out DateTime result))
		{
			throw new Exception("CreatureData: Failed to parse >" + dtStr + "<");
		}

		return result;
	}
}
