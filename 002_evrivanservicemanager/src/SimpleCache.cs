public static partial class SimpleCache
{
    public static string Lookup(string key)
    {
        string value;

        lock (values)
        {
            // A missing key returns null, and so does a key stored with null, so the two cases
            // cannot be told apart.
            value = values.ContainsKey(key) ? values[key] : null;
        }

        return value;
    }
    public static void Store(string key, string value)
    {
        lock (values)
        {
            // Existing keys are overwritten. Unlike FallbackCache, null and empty values are kept.
            if (values.ContainsKey(key)) values[key] = value;
            else values.Add(key, value);
        }
    }
}
