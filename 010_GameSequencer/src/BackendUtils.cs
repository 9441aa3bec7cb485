using System;
using System.Globalization;
using Unity.Mathematics;
using UnityEngine;

public static class BackendUtils
{
    /// <summary>
    /// RoundtripKind keeps the kind from the string, so a UTC marker stays UTC rather than shifting
    /// to local time.
    /// </summary>
    public static DateTime? ServerTimeStringToDateTime(string dateTimeStr)
    {
        if (DateTime.TryParse(dateTimeStr, null, DateTimeStyles.RoundtripKind, out DateTime parsedTime))
        {
            return parsedTime;
        }
        
        return null;
    }

    public static string DateTimeToServerTimeString(DateTime dateTime)
    {
        // Produces a text form such as "Monday, 05 March 2024 14:07".
        return dateTime.ToString("dddd, dd MMMM yyyy HH:mm");
    }
}
