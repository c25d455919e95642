/*
 * Checks whether a string is acceptable as a hostname by testing its length, its first and last
 * characters, two forbidden substrings, and each character in turn, allowing only ASCII letters,
 * digits, dots, hyphens and underscores.
 */
using System;

public class HostnameValidator
{
    private static bool IsDigit(char ch)
    {
        return '0' <= ch && ch <= '9';
    }

    private static bool IsLetter(char ch)
    {
        if ('a' > ch || ch > 'z')
        {
            if ('A' > ch || ch > 'Z')
            {
                return false;
            }
            return true;
        }
        return true;
    }

    public static bool IsValidHostname(string hostname)
    {
        // Null, empty, or a length outside 3 to 63 falls through to the final false, so "ab" fails
        // this test and "abc" passes it.
        if (!string.IsNullOrEmpty(hostname) && hostname.Length >= 3 && hostname.Length <= 63)
        {
            if (!HostnameValidator.IsLetter(hostname[0]) && !HostnameValidator.IsDigit(hostname[0]))
            {
                return false;
            }
            if (hostname[hostname.Length - 1] == '-')
            {
                return false;
            }
            if (hostname.Contains(ResourceLookup.GetString(25315)) || hostname.Contains(ResourceLookup.GetString(25342)))
            {
                return false;
            }
            // hasNonNumeric records any letter, hyphen or underscore, dots are counted separately,
            // and any other character rejects the string at once.
            bool hasNonNumeric = false;
            int dotCount = 0;
            char[] array = hostname.ToCharArray();
            for (int i = 0; i < array.Length; i++)
            {
                char c = array[i];
                if (HostnameValidator.IsLetter(c))
                {
                    hasNonNumeric = true;
                }
                else if (!HostnameValidator.IsDigit(c) && '.' != c)
                {
                    if ('-' != c && '_' != c)
                    {
                        return false;
                    }
                    hasNonNumeric = true;
                }
                else if ('.' == c)
                {
                    dotCount++;
                }
            }
            if (!hasNonNumeric && dotCount == 3)
            {
                return false;
            }
            return true;
        }
        return false;
    }
}
