using System;
using System.Text.RegularExpressions;

public class LiteralRegex : Regex
{
	public LiteralRegex(string pattern)
		: base(LiteralRegex.BuildPattern(pattern))
	{
	}

	public LiteralRegex(string pattern, RegexOptions options)
		: base(LiteralRegex.BuildPattern(pattern), options)
	{
	}

	public static string BuildPattern(string pattern)
	{
		return "^" + Regex.Escape(pattern).Replace("\\*", ".*").Replace("\\?", ".")
			.Replace("\\p\\a\\t\\h", "path") + "$";
	}
}
