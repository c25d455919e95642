using System;
using System.Collections.Generic;

public class NullSafeComparer : IComparer<string>
{
    public int Compare(string x, string y)
    {
        // Null and empty count as equal and sort before every non-empty string.
        if (string.IsNullOrEmpty(x) && string.IsNullOrEmpty(y))
        {
            return 0;
        }
        if (string.IsNullOrEmpty(x) && !string.IsNullOrEmpty(y))
        {
            return -1;
        }
        if (!string.IsNullOrEmpty(x) && string.IsNullOrEmpty(y))
        {
            return 1;
        }
        if (x == y)
        {
            return 0;
        }
        // Compares by UTF-16 code unit, not culture; a prefix sorts first, so "ab" precedes "abc".
        int length = Math.Max(x.Length, y.Length);
        for (int i = 0; i < length; i++)
        {
            if (i >= x.Length)
            {
                return -1;
            }
            if (i >= y.Length)
            {
                return 1;
            }
            if (x[i] > y[i])
            {
                return 1;
            }
            if (y[i] > x[i])
            {
                return -1;
            }
        }
        return 0;
    }
}
