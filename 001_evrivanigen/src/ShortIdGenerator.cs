using System;

public static class ShortIdGenerator
{
	public static string NewShortId()
	{
		return Guid.NewGuid().ToString().Substring(0, 8);
	}
}
