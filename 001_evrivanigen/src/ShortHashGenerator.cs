public static class ShortHashGenerator
{
	public static string ShortHash(string path)
	{
		return HashHelper.f(path).Substring(0, 8);
	}
}
