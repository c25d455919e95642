/// <summary>
/// Turns a byte count into a readable size string. It picks the largest 1024-based unit that the
/// count reaches and formats the scaled value with a looked-up format string. The static
/// constructor sets the thresholds before first use: Kilobyte is 1024, and each larger unit is the
/// one before times 1024, up to Terabyte at 1024^4. Anything at or above Terabyte stays in
/// terabytes.
/// </summary>
public static class ByteSizeFormatter
{
    private static long Kilobyte;

    private static long Megabyte;

    private static long Gigabyte;

    private static long Terabyte;

    private static float ToKilobytes(long bytes)
    {
        return (float)bytes / (float)ByteSizeFormatter.Kilobyte;
    }

    private static float ToMegabytes(long bytes)
    {
        return (float)bytes / (float)ByteSizeFormatter.Megabyte;
    }

    private static float ToGigabytes(long bytes)
    {
        return (float)bytes / (float)ByteSizeFormatter.Gigabyte;
    }

    private static float ToTerabytes(long bytes)
    {
        return (float)bytes / (float)ByteSizeFormatter.Terabyte;
    }

    public static string FormatByteSize(long bytes, bool appendExact)
    {
        string text = null;
        // Counts below 1024, including zero and negatives, return the raw count and never get the
        // exact suffix.
        if (bytes < ByteSizeFormatter.Kilobyte)
        {
            return string.Format(ResourceLookup.GetString(25424), bytes);
        }
        if (bytes < ByteSizeFormatter.Megabyte)
        {
            // For example, 1536 bytes gives 1536 / 1024 = 1.5 as the kilobyte value.
            text = string.Format(ResourceLookup.GetString(25382), ByteSizeFormatter.ToKilobytes(bytes));
        }
        else if (bytes < ByteSizeFormatter.Gigabyte)
        {
            text = string.Format(ResourceLookup.GetString(25402), ByteSizeFormatter.ToMegabytes(bytes));
        }
        else if (bytes < ByteSizeFormatter.Terabyte)
        {
            text = string.Format(ResourceLookup.GetString(25358), ByteSizeFormatter.ToGigabytes(bytes));
        }
        else
        {
            text = string.Format(ResourceLookup.GetString(25346), ByteSizeFormatter.ToTerabytes(bytes));
        }
        if (!appendExact)
        {
            return text;
        }
        // With appendExact set, the exact byte count is appended after the scaled text.
        return text + string.Format(ResourceLookup.GetString(25366), bytes);
    }

    static ByteSizeFormatter()
    {
        ByteSizeFormatter.Kilobyte = 1024L;
        ByteSizeFormatter.Megabyte = ByteSizeFormatter.Kilobyte * 1024L;
        ByteSizeFormatter.Gigabyte = ByteSizeFormatter.Megabyte * 1024L;
        ByteSizeFormatter.Terabyte = ByteSizeFormatter.Gigabyte * 1024L;
    }
}
