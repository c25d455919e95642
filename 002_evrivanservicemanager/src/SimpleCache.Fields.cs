/*
 * Backing dictionary for SimpleCache; its methods lock this instance on every access.
 */
using System.Collections.Generic;

public static partial class SimpleCache
{
    private static Dictionary<string, string> values = new Dictionary<string, string>();
}
