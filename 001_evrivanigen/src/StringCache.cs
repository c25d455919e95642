/*
 * Keeps one process-wide string map. Get and Set lock on the dictionary itself, so calls from
 * several threads never touch it at the same time.
 */
using System.Collections.Generic;
using System.Threading;

public static class StringCache
{
    static Dictionary<string, string> cache = new Dictionary<string, string>();

    public static string Get(string key)
    {
        string value; Monitor.Enter(cache);
        try
        {
            // A missing key returns null rather than throwing. A stored null value looks the same.
            value = (cache.ContainsKey(key)) ? cache[key] : null;
        }
        finally
        {
            Monitor.Exit(cache);
        }
        return value;
    }

    public static void Set(string key, string value)
    {
        Monitor.Enter(cache);
        try
        {
            if (cache.ContainsKey(key))
            {
                cache[key] = value;
            }
            else
            {
                cache.Add(key, value);
            }
        }
        finally
        {
            Monitor.Exit(cache);
        }
    }
}
