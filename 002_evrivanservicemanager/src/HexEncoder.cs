/*
 * Encodes bytes as lowercase hex by removing the looked-up separator from the BitConverter output.
 */
using System;

public static class HexEncoder
{
    public static string ToHexString(byte[] data)
    {
        return BitConverter.ToString(data).Replace(ResourceLookup.GetString(25341), string.Empty).ToLower();
    }
}
