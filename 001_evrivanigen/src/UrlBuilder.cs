/*
 * Builds storage request URLs from a provider, endpoint, bucket name and object key, choosing
 * among format strings that the static constructor loads once. BuildUrl picks the scheme from a
 * server setting and passes everything to BuildHostUrl, which escapes the key through UrlEncode.
 * EncodeUrlComponent walks the UTF-8 bytes, copying unreserved ones and writing the rest through a
 * table format string.
 */
using System;
using System.Text;

public sealed class UrlBuilder
{
    public static readonly string VirtualHostUrlFormat;
    public static readonly string PathStyleUrlFormat;
    public static readonly string ServiceUrlFormat;
    public static readonly string TrailingSlash;
    public static readonly string Separator;
    public static readonly string DefaultValue;

    public static string BuildUrl(StorageProvider provider, string endpoint, string bucketName, string key, bool option)
    {
        return BuildHostUrl(provider, ServerSettings.Instance.EnableLogging.BoolValue ? Uri.UriSchemeHttps : Uri.UriSchemeHttp, endpoint, bucketName, key, option);
    }

    public static string BuildHostUrl(StorageProvider provider, string scheme, string endpoint, string bucketName, string key, bool option)
    {
        if (string.IsNullOrEmpty(bucketName))
        {
            return string.Format(ServiceUrlFormat, scheme, endpoint, UrlEncode(key));
        }

        // A bucket name with any uppercase letter goes path-style against the raw endpoint,
        // skipping the host lookup. For example, "MyBucket" takes this branch, while "mybucket"
        // falls through.
        if (bucketName.ToLower() != bucketName)
        {
            return string.Format(PathStyleUrlFormat, scheme, endpoint, bucketName, UrlEncode(key));
        }

        string host = Hashing.GetBucketHost(bucketName, endpoint);

        // Path style is also used when the derived host is an IP address or the provider lacks
        // virtual-hosted support.
        if (IpAddressChecker.IsIpAddress(host) || !provider.VirtualHostedPathStyleSupported)
        {
            return string.Format(PathStyleUrlFormat, scheme, host, bucketName, UrlEncode(key));
        }

        // A host equal to the endpoint gets the bucket name passed to the virtual-host format. A
        // differing host uses the service format, which takes no bucket argument.
        if (endpoint == host)
        {
            return string.Format(VirtualHostUrlFormat, scheme, host, bucketName, UrlEncode(key));
        }

        return string.Format(ServiceUrlFormat, scheme, host, UrlEncode(key));
    }

    public static string EnsureTrailingSlash(string path)
    {
        // Null or empty paths come back unchanged instead of gaining only the suffix.
        if (string.IsNullOrEmpty(path) || path.EndsWith(TrailingSlash))
        {
            return path;
        }

        return path + TrailingSlash;
    }

    public static string UrlEncode(string value)
    {
        return EncodeUrlComponent(value, false);
    }

    public static string EncodeUrlComponent(string value, bool encodeSlash)
    {
        if (string.IsNullOrEmpty(value))
        {
            return value;
        }
        Uri.EscapeUriString(value);

        StringBuilder result = new StringBuilder();

        UTF8Encoding encoding = new UTF8Encoding();

        byte current;
        // Working on UTF-8 bytes means a non-ASCII character produces one formatted piece per
        // byte; for example, 'é' gives two.
        byte[] bytes = encoding.GetBytes(value);
        int index = 0;

        while (index < bytes.Length)
        {
            current = bytes[index];

            // Bytes for a–z, A–Z, 0–9, '-', '.', '_' and '~' are copied as characters. For "a b",
            // both letters stay and only the space byte 32 is formatted.
            if (((current >= 97) && (current <= 122)) || ((current >= 65) && (current <= 90)) || ((current >= 48) && (current <= 57)) || ((current == 45) || (current == 46)) || (current == 95) || (current == 126))
            {
                result.Append((char)current);
            }
            else
                if (current == 47)
            {
                // Byte 47 is '/'. It is kept literally for UrlEncode, or replaced by a table
                // string when encodeSlash is true.
                if (encodeSlash)
                {
                    result.Append(StringTable.Get(40454));
                }
                else
                {
                    result.Append('/');
                }
            }
            else
            {
                result.AppendFormat(StringTable.Get(40474), current);
            }

            index++;
        }

        return result.ToString();
    }

    /// <summary>
    /// This runs before any static member is read, so every format field is set before BuildHostUrl
    /// or EnsureTrailingSlash uses it.
    /// </summary>
    static UrlBuilder()
    {
        VirtualHostUrlFormat = StringTable.Get(40466);
        DefaultValue = StringTable.Get(40484);
        TrailingSlash = StringTable.Get(40487);
        Separator = StringTable.Get(40505);
        ServiceUrlFormat = StringTable.Get(40507);
        PathStyleUrlFormat = StringTable.Get(40905);
    }
}
