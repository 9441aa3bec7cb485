/*
 * Converts between DateTime values and the server's round-trip ("o") time strings.
 */
using System;
using System.Globalization;
using Unity.Mathematics;
using UnityEngine;

public static class BackendUtils
{
    public static DateTime? ServerTimeStringToDateTime(string dateTimeStr)
    {
        // RoundtripKind keeps the string's offset kind, so a trailing "Z" parses as a UTC
        // DateTime. Text that fails to parse gives null instead of throwing.
        if (DateTime.TryParse(dateTimeStr, null, DateTimeStyles.RoundtripKind, out DateTime parsedTime))
        {
            return parsedTime;
        }
        
        return null;
    }

    public static string DateTimeToServerTimeString(DateTime dateTime)
    {
        // Produces a round-trip text form such as "2024-03-05T14:07:09.0000000Z".
        return dateTime.ToString("o", CultureInfo.InvariantCulture);
    }
}
