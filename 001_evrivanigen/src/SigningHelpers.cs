/*
 * Produces version 4 authorization values in stages. A canonical request is built from the method,
 * path, query, headers and payload hash, then hashed with SHA-256. That hash goes into a string to
 * sign together with a timestamp and credential scope, and the string is signed with HMAC-SHA256.
 * The signing key is derived from the secret key, date, region and two fixed strings.
 * BuildAuthorizationHeader calls ComputeSignature first and then BuildAuthorization with the same
 * dateTime, region and headers, because the header restates the date, region and signed header
 * names that the signature covers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography;

/// <summary>
/// Provides mechanisms for generating AWS version 4 authentication signatures.
/// </summary>
public static class SigningHelpers
{
    /// <summary>
    /// Builds the canonical query string from the supplied parameters.
    /// </summary>
    /// <param name="queryStringParameters">SortedDictionary of key/value parameters to be used with the request.</param>
    /// <returns>The query string without leading or trailing '&amp;'.</returns>
    public static string BuildQueryString(SortedDictionary<string, string> queryStringParameters)
    {
        StringBuilder queryStringBuilder = new StringBuilder();

        foreach (string parameter in queryStringParameters.Keys)
        {
            string parameterValue = queryStringParameters[parameter];

            // Each name is written through a table format, followed by "=value" only when the
            // value is non-empty.
            queryStringBuilder.AppendFormat(StringTable.Get(56959), parameter);

            if (!string.IsNullOrEmpty(parameterValue))
            {
                queryStringBuilder.AppendFormat("={0}", parameterValue);
            }
        }

        // Trimming removes any '&' left at the start or end of the joined text.
        return queryStringBuilder.ToString().Trim('&');
    }

    private static string BuildCanonicalHeaders(SortedDictionary<string, string> headers)
    {
        StringBuilder headerBuilder = new StringBuilder();

        foreach (string headerKey in headers.Keys)
        {
            // Keys are lowercased here but keep the dictionary's order of the original keys. Every
            // header, the last one included, ends with a newline.
            headerBuilder.AppendFormat("{0}:{1}\n", headerKey.ToLower(), headers[headerKey]);
        }

        return headerBuilder.ToString();
    }

    private static string BuildSignedHeaders(SortedDictionary<string, string> headers)
    {
        StringBuilder headerBuilder = new StringBuilder();

        foreach (string headerKey in headers.Keys)
        {
            // These names must describe the same headers as BuildCanonicalHeaders, since the
            // canonical request contains both and the authorization header repeats this list.
            headerBuilder.Append(headerKey.ToLower() + StringTable.Get(56841));
        }

        // Only a trailing or leading ';' is removed; separators between names stay.
        return headerBuilder.ToString().Trim(';');
    }

    public static string HashString(string text)
    {
        // Hashes the UTF-8 bytes and hex-encodes the digest through HexEncoder. ComputeSignature
        // uses it on the canonical request.
        return HexEncoder.ToHexString(SHA256.Create().ComputeHash(new UTF8Encoding().GetBytes(text)));
    }

    public static string ComputeSha256HexBytes(byte[] data)
    {
        return HexEncoder.ToHexString(SHA256.Create().ComputeHash(data));
    }

    private static string BuildCredentialScope(DateTime dateTime, string region)
    {
        // The scope combines the date stamp and region, the same values that key DeriveSigningKey.
        return string.Format(StringTable.Get(56843), DateFormatter.ToDateStamp(dateTime), region);
    }

    private static byte[] HmacSha256(byte[] key, byte[] data)
    {
        return new HMACSHA256(key).ComputeHash(data);
    }

    private static byte[] DeriveSigningKey(DateTime dateTime, string secretKey, string region)
    {
        string dateStamp = DateFormatter.ToDateStamp(dateTime);
        ASCIIEncoding encoding = new ASCIIEncoding();

        // Each HMAC output becomes the key for the next step. The prefixed secret signs the date
        // stamp, then the region is signed, then two fixed table strings. Changing the date or
        // region gives a different signing key.
        byte[] dateKey = HmacSha256(encoding.GetBytes(StringTable.Get(56851) + secretKey), encoding.GetBytes(dateStamp));
        byte[] regionKey = HmacSha256(dateKey, encoding.GetBytes(region));
        byte[] serviceKey = HmacSha256(regionKey, encoding.GetBytes(StringTable.Get(56869)));
        byte[] signingKey = HmacSha256(serviceKey, encoding.GetBytes(StringTable.Get(56872)));

        return signingKey;
    }

    private static string BuildAuthorization(DateTime dateTime, byte[] signature, string accessKey, string region,
                                             SortedDictionary<string, string> headers)
    {
        string dateStamp = DateFormatter.ToDateStamp(dateTime);
        StringBuilder authorizationBuilder = new StringBuilder();

        authorizationBuilder.Append(StringTable.Get(56888));
        // The credential part carries the access key, date stamp and region, which must match the
        // values the key was derived from.
        authorizationBuilder.AppendFormat(StringTable.Get(57290), accessKey, dateStamp, region);
        authorizationBuilder.AppendFormat(StringTable.Get(57329), BuildSignedHeaders(headers));
        // The signature is hex-encoded here, unlike the Base64 used by RequestSigner.
        authorizationBuilder.AppendFormat(StringTable.Get(57314), HexEncoder.ToHexString(signature));

        return authorizationBuilder.ToString();
    }

    /// <summary>
    /// Returns an AWS Signature Version 4 authorization header.
    /// </summary>
    public static FileTypeEntry BuildAuthorizationHeader(StorageProfile connectionOptions, string region, string httpMethod, string resourcePath,
                                     SortedDictionary<string, string> queryStringParameters, DateTime dateTime,
                                     SortedDictionary<string, string> headers, string payloadHash)
    {
        byte[] signature = ComputeSignature(connectionOptions, region, httpMethod, resourcePath, queryStringParameters, dateTime, headers, payloadHash);
        return new FileTypeEntry(StringTable.Get(38666), BuildAuthorization(dateTime, signature, connectionOptions.AccessKey, region, headers));
    }

    public static byte[] ComputeSignature(StorageProfile connectionOptions, string region, string httpMethod, string resourcePath,
                                          SortedDictionary<string, string> queryStringParameters, DateTime dateTime,
                                          SortedDictionary<string, string> headers, string payloadHash)
    {
        StringBuilder canonicalRequest = new StringBuilder();
        canonicalRequest.Append(httpMethod + StringTable.Get(56929));
        canonicalRequest.Append(UrlBuilder.FolderSuffix + UrlBuilder.UrlEncode(resourcePath) + StringTable.Get(56929));
        // Unlike BuildQueryString, every pair is written as key=value, so an empty value gives
        // "key=". Pairs are joined in sorted key order with no further encoding.
        canonicalRequest.Append(string.Join("&", queryStringParameters.Select(p => p.Key + "=" + p.Value)) + StringTable.Get(56929));
        canonicalRequest.Append(BuildCanonicalHeaders(headers) + StringTable.Get(56929));
        canonicalRequest.Append(BuildSignedHeaders(headers) + StringTable.Get(56929));
        // The payload hash is appended exactly as supplied. HashString or ComputeSha256HexBytes
        // can produce it.
        canonicalRequest.Append(payloadHash);

        StringBuilder stringToSign = new StringBuilder();
        stringToSign.Append(StringTable.Get(57221));
        stringToSign.Append(DateFormatter.ToIsoTimestamp(dateTime) + StringTable.Get(56929));
        stringToSign.Append(BuildCredentialScope(dateTime, region) + StringTable.Get(56929));
        // The canonical request enters the string to sign only as its SHA-256 hex hash.
        stringToSign.Append(HashString(canonicalRequest.ToString()));

        byte[] signingKey = DeriveSigningKey(dateTime, connectionOptions.SecretKey, region);

        // Signs the ASCII bytes of the string to sign with the derived key, giving the 32-byte
        // result that BuildAuthorization hex-encodes.
        return HmacSha256(signingKey, new ASCIIEncoding().GetBytes(stringToSign.ToString()));
    }
}
