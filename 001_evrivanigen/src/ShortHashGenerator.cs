public static class ShortHashGenerator
{
	public static string ShortHash(string path)
	{
		return HashHelper.ComputeMd5Hex(path).Substring(0, 8);
	}
}
