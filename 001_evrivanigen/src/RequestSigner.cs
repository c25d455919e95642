using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using ICSharpCode.SharpZipLib.Core;

public static class RequestSigner
{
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
            if (headerKey.StartsWith("x-amz"))
            {
                headerParamValues.AppendFormat("{0}:{1}\n", headerKey, sortedHeaders[headerKey]);
            }
        }

        // Build the canonical resource string.
        StringBuilder queryStringBuilder = new StringBuilder();

        if (connectionOptions is S3CompatibleProvider)
        {
            string apiEndpointPath = (connectionOptions as S3CompatibleProvider).ApiEndpoint;
            string endpointQueryStringParams = null;
            int queryStringStartPos = apiEndpointPath.IndexOf(UrlBuilder.FolderSuffix);

            if (queryStringStartPos > 0)
            {
                endpointQueryStringParams = apiEndpointPath.Substring(queryStringStartPos);
            }

            if (!string.IsNullOrEmpty(endpointQueryStringParams))
            {
                queryStringBuilder.AppendFormat("{0}", endpointQueryStringParams);
            }
        }

        if (!string.IsNullOrEmpty(resourcePrefix))
        {
            queryStringBuilder.AppendFormat("/{0}", resourcePrefix);
        }

        queryStringBuilder.AppendFormat("/{0}", UrlBuilder.UrlEncode(resourcePath));

        // Sub-resource parameters that are part of the signed resource.
        List<string> signedParameters = new List<string>(new string[]
        {
            StringTable.a(45434),
            StringTable.a(35303),
            StringTable.a(56983),
            StringTable.a(56999),
            StringTable.a(35700),
            StringTable.a(56976),
            StringTable.a(57012),
            StringTable.a(44743),
            StringTable.a(35599),
            StringTable.a(36284),
            StringTable.a(57077),
            StringTable.a(57057),
            StringTable.a(57084),
            StringTable.a(43197),
            StringTable.a(56985),
            StringTable.a(56975),
            StringTable.a(56920),
            StringTable.a(56899),
            StringTable.a(57007)
        });
        StringBuilder queryParameters = new StringBuilder();

        using (var queryStringParametersIterator = queryStringParameters.Keys.GetEnumerator())
        {
            while (queryStringParametersIterator.MoveNext())
            {
                var parameterName = queryStringParametersIterator.Current;

                if (signedParameters.Contains(parameterName))
                {
                    queryParameters.AppendFormat(StringTable.a(56912),
                        queryParameters.Length > 0 ? '&' : '?',
                        parameterName);

                    if (!string.IsNullOrEmpty(queryStringParameters[parameterName]))
                    {
                        queryParameters.AppendFormat(StringTable.a(56919), queryStringParameters[parameterName]);
                    }
                }
            }
        }

        queryStringBuilder.Append(queryParameters);

        // Construct the string to be signed.
        StringBuilder resourceBuilder = new StringBuilder();
        resourceBuilder.AppendFormat("{0}\n", httpMethod);
        resourceBuilder.AppendFormat("{0}\n", contentMd5 == null ? "" : Convert.ToBase64String(contentMd5));
        resourceBuilder.AppendFormat("{0}\n", contentType);
        resourceBuilder.Append(StringTable.a(56929));
        resourceBuilder.AppendFormat("{0}\n", headerParamValues.ToString().Trim('\n'));
        resourceBuilder.Append(queryStringBuilder);

        Encoding encoding = new UTF8Encoding();
        HMACSHA1 signer = new HMACSHA1(encoding.GetBytes(connectionOptions.SecretKey));
        string signature = Convert.ToBase64String(signer.ComputeHash(encoding.GetBytes(resourceBuilder.ToString().ToCharArray())));

        return new FileTypeEntry(StringTable.a(38666),
                                 string.Format("AWS {0}:{1}",
                                               connectionOptions.AccessKey,
                                               signature));
    }
}
