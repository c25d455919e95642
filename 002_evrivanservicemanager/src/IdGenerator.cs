/*
 * Returns the first eight hex digits of a new random GUID.
 */
using System;

public static class IdGenerator
{
    public static string NewShortId()
    {
        return Guid.NewGuid().ToString().Substring(0, 8);
    }
}
