/*
 * Holds the shared dictionary that FallbackCache's methods lock and read.
 */
using System.Collections.Generic;

public static partial class FallbackCache
{
    private static Dictionary<string, string> values = new Dictionary<string, string>();
}
