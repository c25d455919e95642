/*
 * Sends one request for a single part of UploadId. The request adds the part number as a query
 * parameter, sets a range header built from rangeStart and rangeEnd, and sets another header
 * naming the source path. It then reads the tag from the XML response into ETag.
 */
using System.IO;
using System.Net;
using System.Xml;

public class PageFetchTask : TransferTask {
    private StorageConnection source;
    private long rangeStart;
    private long rangeEnd;

    protected override void AssignStatus() {
        Status = string.Format(ResourceLookup.GetString(30210), this.PartNumber, this.PartCount, source.SuffixedPath, context.SuffixedPath);
    }

    /// <summary>
    /// PagedSyncTask passes a 1-based partIndex and an inclusive byte range. For example, part 1 of
    /// a 512 MiB split covers bytes 0 through 536,870,911.
    /// </summary>
    public PageFetchTask(StorageConnection connection, long rangeStart, long rangeEnd, long partIndex, long partCount, StorageConnection source) : base(connection) {
        this.source      = source;
        this.rangeStart  = rangeStart;
        this.rangeEnd    = rangeEnd;
        this.PartNumber  = partIndex;
        this.PartCount   = partCount;

        AssignStatus();
    }

    public override bool Do() {
        if(base.Do() == false)
            return false;

        if(this.isStopped == true)
            return true;

        // These parameters and headers are added after base.Do, unlike the upload ID in the
        // sibling tasks, which is added before it.
        this.AddQueryParameterValue(ResourceLookup.GetString(29273), this.PartNumber.ToString());

        this.SetHeader(ResourceLookup.GetString(28395), string.Format(ResourceLookup.GetString(18943), this.rangeStart, this.rangeEnd));
        this.AddEncodedQueryParameter(ResourceLookup.GetString(29228), UploadId, context.Account.SupportedSignatureVersion == 1);
        this.SetHeader(ResourceLookup.GetString(28572), source.SuffixedPath);

        using(WebResponse response = this.ValidateResponse(GetRequest(ResourceLookup.GetString(28993))))
        {
            using(Stream responseStream = response.GetResponseStream())
            {
                XmlDocument document = new XmlDocument();

                document.Load(responseStream);

                // Throws if either element is missing, because the indexer returns null before
                // InnerText is read.
                ETag = document[ResourceLookup.GetString(18929)][ResourceLookup.GetString(25030)].InnerText;

                responseStream.Close();
                responseStream.Dispose();
            }

            response.Close();
        }

        this.LogError(string.Format(ResourceLookup.GetString(18880), this.PartNumber, this.PartCount, source.SuffixedPath, context.SuffixedPath));

        return true;
    }
}
