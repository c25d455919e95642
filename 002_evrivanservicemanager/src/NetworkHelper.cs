/*
 * Reports whether a host string is a literal IPv4 or IPv6 address. It prefixes the string with
 * looked-up text, parses the result as a Uri and checks the host type.
 */
using System;

public static class NetworkHelper
{
    public static bool IsIpAddress(string host)
    {
        bool result;
        try
        {
            if (string.IsNullOrEmpty(host))
            {
                result = false;
            }
            else
            {
                switch (new Uri(ResourceLookup.GetString(25323) + host).HostNameType)
                {
                    default:
                        return false;
                    case UriHostNameType.IPv4:
                        break;
                    case UriHostNameType.IPv6:
                        break;
                }
                result = true;
            }
        }
        catch
        {
            // Any exception, such as a malformed Uri, gives false.
            result = false;
        }
        return result;
    }
}
