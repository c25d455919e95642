using System;

public static class HexConverter
{
	public static string ToLowerHex(byte[] bytes)
	{
		return BitConverter.ToString(bytes).Replace("-", string.Empty).ToLower();
	}
}
