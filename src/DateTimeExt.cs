/*
 * Converts between Unix seconds and DateTime through a UTC 1970 epoch; ToUnixTime converts to UTC
 * first and rounds fractional seconds to the nearest even value, so 2.5 becomes 2.
 */
#region Using declarations

using System;
using UnityEngine;

#endregion

public static class DateTimeExt
{
	public static DateTime FromUnixTime(this long unixTime)
	{
		var epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		return epoch.AddSeconds(unixTime);
	}

	public static long ToUnixTime(this DateTime date)
	{
		var epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		return Convert.ToInt64((date.ToUniversalTime() - epoch).TotalSeconds);
	}
}
