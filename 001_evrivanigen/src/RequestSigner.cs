/*
 * Builds an HMAC-SHA1 authorization value for a request from its method, content MD5, content
 * type, "x-amz" headers and a canonical resource, keyed with the profile's secret key. The
 * canonical resource is assembled in a fixed order: an endpoint suffix for S3CompatibleProvider
 * profiles, the resource prefix, the URL-encoded path, and a filtered set of query parameters.
 * Both dictionaries are sorted, so headers and parameters enter the signed text in key order and
 * the same inputs always give the same signature.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using ICSharpCode.SharpZipLib.Core;

public static class RequestSigner
{
    /// <summary>
    /// The signature covers each of these inputs, so callers must pass the same values the request
    /// carries.
    /// </summary>
    public static FileTypeEntry BuildSignedRequest(StorageProfile connectionOptions,
                                     string resourcePrefix,
                                     string resourcePath,
                                     string httpMethod,
                                     byte[] contentMd5,
                                     string contentType,
                                     SortedDictionary<string, string> sortedHeaders,
                                     SortedDictionary<string, string> queryStringParameters)
    {
        // Concatenate the amz header name/value pairs.
        StringBuilder headerParamValues = new StringBuilder();
        foreach (string headerKey in sortedHeaders.Keys)
        {
            // Only headers whose key begins with "x-amz" enter the signed text, and each one adds
            // a "name:value" line.
            if (headerKey.StartsWith("x-amz"))
            {
                headerParamValues.AppendFormat("{0}:{1}\n", headerKey, sortedHeaders[headerKey]);
            }
        }

        // Build the canonical resource string.
        StringBuilder canonicalResource = new StringBuilder();

        if (connectionOptions is S3CompatibleProvider)
        {
            string apiEndpointPath = (connectionOptions as S3CompatibleProvider).ApiEndpoint;
            string endpointQueryStringParams = null;
            // The endpoint text from the first UrlBuilder.FolderSuffix onward starts the canonical
            // resource. A match at position 0, or no match at all, adds nothing.
            int queryStringStartPos = apiEndpointPath.IndexOf(UrlBuilder.FolderSuffix);

            if (queryStringStartPos > 0)
            {
                endpointQueryStringParams = apiEndpointPath.Substring(queryStringStartPos);
            }

            if (!string.IsNullOrEmpty(endpointQueryStringParams))
            {
                canonicalResource.AppendFormat("{0}", endpointQueryStringParams);
            }
        }

        if (!string.IsNullOrEmpty(resourcePrefix))
        {
            canonicalResource.AppendFormat("/{0}", resourcePrefix);
        }

        // The encoded path is always appended after a '/', even when there is no prefix.
        canonicalResource.AppendFormat("/{0}", UrlBuilder.UrlEncode(resourcePath));

        // Sub-resource parameters that are part of the signed resource.
        List<string> signedParameters = new List<string>(new string[]
        {
            StringTable.Get(45434),
            StringTable.Get(35303),
            StringTable.Get(56983),
            StringTable.Get(56999),
            StringTable.Get(35700),
            StringTable.Get(56976),
            StringTable.Get(57012),
            StringTable.Get(44743),
            StringTable.Get(35599),
            StringTable.Get(36284),
            StringTable.Get(57077),
            StringTable.Get(57057),
            StringTable.Get(57084),
            StringTable.Get(43197),
            StringTable.Get(56985),
            StringTable.Get(56975),
            StringTable.Get(56920),
            StringTable.Get(56899),
            StringTable.Get(57007)
        });
        StringBuilder queryParameters = new StringBuilder();

        using (var queryStringParametersIterator = queryStringParameters.Keys.GetEnumerator())
        {
            while (queryStringParametersIterator.MoveNext())
            {
                var parameterName = queryStringParametersIterator.Current;

                // Only names on the list above are kept. The first one kept gets '?' and later
                // ones get '&', because the builder is empty only until the first is written.
                if (signedParameters.Contains(parameterName))
                {
                    queryParameters.AppendFormat(StringTable.Get(56912),
                        queryParameters.Length > 0 ? '&' : '?',
                        parameterName);

                    // A null or empty value leaves the parameter name without a value part.
                    if (!string.IsNullOrEmpty(queryStringParameters[parameterName]))
                    {
                        queryParameters.AppendFormat(StringTable.Get(56919), queryStringParameters[parameterName]);
                    }
                }
            }
        }

        canonicalResource.Append(queryParameters);

        // Construct the string to be signed.
        StringBuilder stringToSign = new StringBuilder();
        stringToSign.AppendFormat("{0}\n", httpMethod);
        // A null MD5 leaves an empty line, so the lines after it keep their positions.
        stringToSign.AppendFormat("{0}\n", contentMd5 == null ? "" : Convert.ToBase64String(contentMd5));
        stringToSign.AppendFormat("{0}\n", contentType);
        stringToSign.Append(StringTable.Get(56929));
        // Trimming drops the last header's trailing newline before one newline is added back, so
        // with no "x-amz" headers this is a single empty line.
        stringToSign.AppendFormat("{0}\n", headerParamValues.ToString().Trim('\n'));
        stringToSign.Append(canonicalResource);

        Encoding encoding = new UTF8Encoding();
        // Both the key and the signed text are UTF-8 bytes, and the 20-byte HMAC-SHA1 result is
        // Base64-encoded.
        HMACSHA1 signer = new HMACSHA1(encoding.GetBytes(connectionOptions.SecretKey));
        string signature = Convert.ToBase64String(signer.ComputeHash(encoding.GetBytes(stringToSign.ToString().ToCharArray())));

        // The value has the form "AWS accessKey:signature" under a name taken from the table.
        return new FileTypeEntry(StringTable.Get(38666),
                                 string.Format("AWS {0}:{1}",
                                               connectionOptions.AccessKey,
                                               signature));
    }
}
