public static class HashHelper
{
    public static string ShortHash(string value)
    {
        return bu.f(value).Substring(0, 8);
    }
}
