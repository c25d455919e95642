using System;

public class HostNameValidator
{
	private static bool IsDigit(char value)
	{
		return value >= '0' && value <= '9';
	}

	private static bool IsLetter(char value)
	{
		return (value >= 'a' && value <= 'z') || (value >= 'A' && value <= 'Z');
	}

	public static bool IsValidHostName(string name)
	{
		if (string.IsNullOrEmpty(name))
		{
			return false;
		}
		if (name.Length < 3 || name.Length > 63)
		{
			return false;
		}
		if (!HostNameValidator.IsLetter(name[0]) && !HostNameValidator.IsDigit(name[0]))
		{
			return false;
		}
		if (name[name.Length - 1] == '-')
		{
			return false;
		}
		if (name.Contains("..") || name.Contains("...."))
		{
			return false;
		}
		bool hasNonNumeric = false;
		int dotCount = 0;
		char[] array = name.ToCharArray();
		for (int num = 0; num < array.Length; num++)
		{
			char c = array[num];
			if (HostNameValidator.IsLetter(c))
			{
				hasNonNumeric = true;
				continue;
			}
			if (HostNameValidator.IsDigit(c))
			{
				continue;
			}
			if (c == '.')
			{
				dotCount++;
			}
			else if (c == '-' || c == '_')
			{
				hasNonNumeric = true;
			}
			else
			{
				return false;
			}
		}
		return hasNonNumeric || dotCount != 3;
	}
}
