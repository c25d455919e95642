/*
 * Builds request URLs for a storage endpoint from three resource-defined format strings.
 * ServiceUrlFormat takes scheme, host and key; the other two formats also take the bucket.
 * BuildUrl picks the scheme from the UseHttps setting, while BuildUrlWithScheme takes it as an
 * argument. The host may be replaced per bucket through FallbackCache. Keys are encoded byte by
 * byte by UrlEncodePath.
 */
using System;
using System.Text;

public sealed class UrlBuilder
{
    /// <summary>
    /// These strings are read from resources once, when the type is first used.
    /// </summary>
    public static readonly string   VirtualHostUrlFormat = ResourceLookup.GetString(26427);
    public static readonly string   PathStyleUrlFormat   = ResourceLookup.GetString(26377);
    public static readonly string   ServiceUrlFormat     = ResourceLookup.GetString(26391);
    public static readonly string   FolderSuffix         = ResourceLookup.GetString(26345);
    public static readonly string   PathDelimiter        = ResourceLookup.GetString(26343);
    public static readonly string   PathSeparatorToken   = ResourceLookup.GetString(26341);

    public static string        BuildUrl(StorageProfile profile, string endpoint, string bucket, string key, bool option)
    {
        string  scheme = AppConfig.Current.UseHttps.BoolValue ? Uri.UriSchemeHttps : Uri.UriSchemeHttp;

        return BuildUrlWithScheme(profile, scheme, endpoint, bucket, key, option);
    }
    public static string        BuildUrlWithScheme(StorageProfile profile, string scheme, string endpoint, string bucket, string key, bool option)
    {
        // Without a bucket, the encoded key is formatted straight after the endpoint.
        if (string.IsNullOrEmpty(bucket)) return string.Format(ServiceUrlFormat, scheme, endpoint, UrlEncode(key));

        // Any upper-case letter forces the path-style format on the plain endpoint and skips the
        // cached host. For example, "MyBucket" lowers to "mybucket", so the two differ.
        bool        hasUpperCase          = bucket.ToLower() != bucket;
        if (hasUpperCase)
        {
            return string.Format(PathStyleUrlFormat, scheme, endpoint, bucket, UrlEncode(key));
        }

        // A cached host for this bucket replaces the endpoint. With no entry, or an empty one,
        // host equals endpoint.
        string  host = FallbackCache.GetValueOrDefault(bucket, endpoint);

        // A host that is an IP address, or a profile without virtual-hosted support, puts the
        // bucket in the path.
        if (NetworkHelper.IsIpAddress(host) || profile.VirtualHostedPathStyleSupported == false)
        {
            return string.Format(PathStyleUrlFormat, scheme, host, bucket, UrlEncode(key));
        }

        // When no cached host applies, the virtual-host format is used.
        if (endpoint == host)
        {
            return string.Format(VirtualHostUrlFormat, scheme, host, bucket, UrlEncode(key));
        }
        // A cached host that differs from the endpoint is formatted with the key only, without the
        // bucket.
        return string.Format(ServiceUrlFormat, scheme, host, UrlEncode(key));
    }

    public static string    EnsureTrailingSlash(string path)
    {
        // Null or empty input is returned unchanged, never as the suffix alone.
        if (string.IsNullOrEmpty(path)) return path;

        if (path.EndsWith(FolderSuffix) == true)  return path;

        return path + FolderSuffix;
    }
    public static string    UrlEncode(string value)
    {
        // Slashes are kept, so in "a/b c" the separator stays while the space is escaped.
        return UrlEncodePath(value, false);
    }
    public static string    UrlEncodePath(string value, bool encodeSlash)
    {
        if (string.IsNullOrEmpty(value)) return value;

        StringBuilder       result     = new StringBuilder();
        UTF8Encoding        encoding   = new UTF8Encoding();
        // The loop works on UTF-8 bytes, so a two-byte character such as "é" produces two escapes.
        byte[]              bytes      = encoding.GetBytes(value);

        for (int i = 0; i < bytes.Length; i++)
        {
            byte            c = bytes[i];

            // Letters, digits, underscore, hyphen, tilde and period pass through unchanged.
            if ((c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || c == '_' || c == '-' || c == '~' || c == '.')
            {
                result.Append((char)c);
            }
            else if (c == '/')
            {
                // With encodeSlash set, the slash is replaced by a resource-defined token instead
                // of staying literal.
                if (encodeSlash) result.Append(ResourceLookup.GetString(26407));
                else result.Append((char)c);
            }
            else
            {
                // Every other byte is written through a resource format string given the byte's
                // value.
                result.AppendFormat(ResourceLookup.GetString(26403), c);
            }
        }

        return result.ToString();
    }
}
