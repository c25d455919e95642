using System;
using System.Globalization;

public static class DateFormatter
{
	private static TimeSpan serverOffset = TimeSpan.Zero;

	public static DateTime AdjustToServerTime(DateTime now)
	{
		return now.ToUniversalTime().Add(serverOffset);
	}

	public static void RecordServerTime(string serverDateHeader)
	{
		DateTime serverTime;
		if(DateTime.TryParse(serverDateHeader, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out serverTime))
		{
			serverOffset = serverTime - DateTime.UtcNow;
		}
	}

	public static string Format(DateTime date)
	{
		return date.ToUniversalTime().ToString("r", CultureInfo.InvariantCulture);
	}

	public static string ToIsoTimestamp(DateTime date)
	{
		return date.ToUniversalTime().ToString("yyyyMMdd'T'HHmmss'Z'", CultureInfo.InvariantCulture);
	}

	public static string ToDateStamp(DateTime date)
	{
		return date.ToUniversalTime().ToString("yyyyMMdd", CultureInfo.InvariantCulture);
	}
}
