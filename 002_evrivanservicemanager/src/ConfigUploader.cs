/*
 * Sends one request that carries UploadId as a query parameter and a generated body listing every
 * part number with its tag from partETags. It then reads one value from the XML response. The body
 * is built once as UTF-8 bytes. Those same bytes are hashed for signing, give the content length
 * and are written to the request stream, so all three agree. The value found in the response is
 * placed into the message handed to FailWithStatus.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

public class ConfigUploader : TransferTask {
    protected override void AssignStatus() {
        Status = string.Format(ResourceLookup.GetString(30694), context.Name, context.Key);
    }

    /// <summary>
    /// Keyed by part number. Because the dictionary is sorted, BuildBody emits parts in ascending
    /// key order whatever order they were added in.
    /// </summary>
    private SortedDictionary<long, string> partETags;

    public ConfigUploader(StorageConnection connection, string uploadId, SortedDictionary<long, string> partETags) : base(connection) {
        UploadId = uploadId;
        this.partETags = partETags;
    }

    public override bool Do() {
        HttpWebRequest request = null;
        XmlNode resultNode = null;

        // The query parameter is added before base.Do runs. The last argument asks for encoding
        // only when the account's signature version is 1.
        this.AddEncodedQueryParameter(ResourceLookup.GetString(29228), UploadId, context.Account.SupportedSignatureVersion == 1);

        if(base.Do() == false)
            return false;

        if(this.isStopped == true)
            return true;

        // Encoded once so that the SHA-256 hash, ContentLength and the written bytes all describe
        // the same byte array.
        byte[] body = System.Text.Encoding.UTF8.GetBytes(this.BuildBody());

        request = GetRequest(ResourceLookup.GetString(29849), SigningHelpers.ComputeSha256HexBytes(body));
        request.ContentLength = body.Length;

        using(Stream requestStream = request.GetRequestStream())
        {
            requestStream.Write(body, 0, body.Length);
            requestStream.Close();
            requestStream.Dispose();
        }

        string eTag = null;

        using(WebResponse response = this.ValidateResponse(request))
        {
            using(Stream responseStream = response.GetResponseStream())
            {
                XmlDocument document = new XmlDocument();

                document.Load(responseStream);

                // If either the expected root element or its child is missing, eTag stays null,
                // and string.Format renders it as empty text in the message below.
                resultNode = document[ResourceLookup.GetString(30659)];
                
                if(resultNode != null)
                {
                    XmlNode eTagNode = resultNode[ResourceLookup.GetString(25030)];

                    if(eTagNode != null)
                        eTag = eTagNode.InnerText;
                }

                responseStream.Close();
                responseStream.Dispose();
            }

            response.Close();
        }

        this.FailWithStatus(string.Format(ResourceLookup.GetString(30629), context.Name, context.Key, eTag));

        return true;
    }

    /// <summary>
    /// Appends an opening fragment, then one formatted fragment per entry filled with its key and
    /// value, then a closing fragment. For {1:"a", 2:"b"} that gives opening, fragment(1,"a"),
    /// fragment(2,"b"), closing. An empty dictionary yields only the opening and closing fragments.
    /// </summary>
    private string BuildBody() {
        StringBuilder sb = new StringBuilder();

        sb.Append(ResourceLookup.GetString(30561));
        foreach(int part in partETags.Keys)
            sb.AppendFormat(ResourceLookup.GetString(30535), part, partETags[part]);
        sb.Append(ResourceLookup.GetString(30477));

        return sb.ToString();
    }
}
