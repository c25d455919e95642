public static class ByteSizeFormatter
{
	private static long Kilobyte;

	private static long Megabyte;

	private static long Gigabyte;

	private static long Terabyte;

	private static float ToKilobytes(long size)
	{
		return (float)size / (float)ByteSizeFormatter.Kilobyte;
	}

	private static float ToMegabytes(long size)
	{
		return (float)size / (float)ByteSizeFormatter.Megabyte;
	}

	private static float ToGigabytes(long size)
	{
		return (float)size / (float)ByteSizeFormatter.Gigabyte;
	}

	private static float ToTerabytes(long size)
	{
		return (float)size / (float)ByteSizeFormatter.Terabyte;
	}

	public static string FormatBytes(long size, bool showBytes)
	{
		string text = null;
		if (size < ByteSizeFormatter.Kilobyte)
		{
			return $"{size} B";
		}
		else if (size < ByteSizeFormatter.Megabyte)
		{
			text = $"{ByteSizeFormatter.ToKilobytes(size)} KB";
		}
		else if (size < ByteSizeFormatter.Gigabyte)
		{
			text = $"{ByteSizeFormatter.ToMegabytes(size)} MB";
		}
		else if (size < ByteSizeFormatter.Terabyte)
		{
			text = $"{ByteSizeFormatter.ToGigabytes(size)} GB";
		}
		else
		{
			text = $"{ByteSizeFormatter.ToTerabytes(size)} TB";
		}
		if (showBytes)
		{
			text += $" ({size} bytes)";
		}
		return text;
	}

	static ByteSizeFormatter()
	{
		ByteSizeFormatter.Kilobyte = 1024L;
		ByteSizeFormatter.Megabyte = ByteSizeFormatter.Kilobyte * 1024L;
		ByteSizeFormatter.Gigabyte = ByteSizeFormatter.Megabyte * 1024L;
		ByteSizeFormatter.Terabyte = ByteSizeFormatter.Gigabyte * 1024L;
	}
}
