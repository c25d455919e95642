/*
 * Keeps a process-wide string map whose lookups fall back to the caller's default, and every
 * access locks the shared dictionary. SetValue never stores an empty value, so a missing key and
 * an empty value read the same way. UrlBuilder reads this map by bucket name to pick a host.
 */
using System.Collections.Generic;

public static partial class FallbackCache
{
    public static string GetValueOrDefault(string key, string defaultValue)
    {
        string value;

        lock (values)
        {
            if (values.ContainsKey(key) == false) return defaultValue;

            value = values[key];
            // A stored null or empty value also yields the default.
            if (string.IsNullOrEmpty(value)) return defaultValue;

            return value;
        }
    }
    public static void SetValue(string key, string value)
    {
        lock (values)
        {
            // A null or empty key is ignored rather than stored.
            if (string.IsNullOrEmpty(key)) return;

            // A null or empty value removes the key, so the key goes back to returning the
            // caller's default.
            if (string.IsNullOrEmpty(value))
            {
                values.Remove(key);
                return;
            }

            if (values.ContainsKey(key)) values[key] = value;
            else values.Add(key, value);
        }
    }
}
