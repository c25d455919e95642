/*
 * Regex subclass built from a wildcard pattern. The pattern is regex-escaped, two escaped tokens
 * are swapped for looked-up regex fragments, and looked-up text is added at both ends.
 */
using System;
using System.Text.RegularExpressions;

public class WildcardRegex : Regex
{
    public WildcardRegex(string pattern) : base(WildcardRegex.ToWildcardPattern(pattern))
    {
    }

    public WildcardRegex(string pattern, RegexOptions options) : base(WildcardRegex.ToWildcardPattern(pattern), options)
    {
    }

    public static string ToWildcardPattern(string pattern)
    {
        return ResourceLookup.GetString(24863) + Regex.Escape(pattern).Replace(ResourceLookup.GetString(24861), ResourceLookup.GetString(24856)).Replace(ResourceLookup.GetString(24855), ResourceLookup.GetString(24850)) + ResourceLookup.GetString(24848);
    }
}
