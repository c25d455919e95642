using System.Collections.Generic;

// The program's string table: every id the code looks up, with its text.
public static class ResourceLookup
{
    private static readonly Dictionary<int, string> strings = new Dictionary<int, string>
    {
        { 25315, ".." },
        { 25342, ".-" },
    };

    public static string GetString(int id)
    {
        return strings[id];
    }
}
