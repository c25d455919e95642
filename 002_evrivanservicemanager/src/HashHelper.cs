/// <summary>
/// Returns the first eight characters of HashUtil.ComputeMd5Hex for the value.
/// </summary>
public static class HashHelper
{
    public static string ShortHash(string value)
    {
        return HashUtil.ComputeMd5Hex(value).Substring(0, 8);
    }
}
