/*
 * Collects every part recorded under UploadId by paging through XML listings. Each page reports
 * whether it is truncated and, if so, a marker. The marker is sent as a query parameter on the
 * next request until a page is not truncated. Matching child elements become ListEntry objects,
 * which accumulate in entries and are exposed as a copied array.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Xml;

public class EntryListFetcher : TransferTask {
    /// <summary>
    /// Returns a new array on each call, so callers cannot alter the internal list.
    /// </summary>
    public ListEntry[] ListedParts {
        get {
            return entries.ToArray();
        }
    }

    protected override void AssignStatus() {
        Status = string.Format(ResourceLookup.GetString(30480), UploadId);
    }

    private List<ListEntry> entries = new List<ListEntry>();

    public EntryListFetcher(StorageConnection connection, string uploadId) : base(connection) {
        UploadId = uploadId;
        AssignStatus();
    }

    public override bool Do() {
        this.AddEncodedQueryParameter(ResourceLookup.GetString(29228), UploadId, context.Account.SupportedSignatureVersion == 1);

        if(base.Do() == false)
            return false;

        if(this.isStopped == true)
            return true;

        bool truncated  = false;
        string marker   = null;

        do
        {
            // Skipped on the first pass, when truncated is still false. On later passes the marker
            // from the previous page is sent.
            if(truncated == true && string.IsNullOrEmpty(marker) == false)
                this.AddQueryParameterValue(ResourceLookup.GetString(30408), marker);

            using(WebResponse response = this.ValidateResponse(GetRequest(ResourceLookup.GetString(32500))))
            {
                using(Stream responseStream = response.GetResponseStream())
                {
                    XmlDocument document = new XmlDocument();

                    document.Load(responseStream);
                    
                    // If the text is not a valid boolean, TryParse leaves truncated false, and the
                    // loop ends after this page.
                    bool.TryParse(document.DocumentElement[ResourceLookup.GetString(29081)].InnerText, out truncated);

                    if(truncated == true)
                        marker = document.DocumentElement[ResourceLookup.GetString(30423)].InnerText;

                    // Only children whose name equals one resource string are read. The int,
                    // DateTime and long parses throw on malformed text, which ends Do.
                    foreach(XmlNode node in document.DocumentElement.ChildNodes)
                    {
                        if(ResourceLookup.GetString(30368) == node.Name)
                        {
                            ListEntry entry = new ListEntry();

                            entry.ETag         = node[ResourceLookup.GetString(25030)].InnerText;
                            entry.PartNumber   = int.Parse(node[ResourceLookup.GetString(30397)].InnerText);
                            entry.LastModified = DateTime.Parse(node[ResourceLookup.GetString(30384)].InnerText);
                            entry.Size         = long.Parse(node[ResourceLookup.GetString(30341)].InnerText);

                            entries.Add(entry);
                        }
                    }

                    responseStream.Close();
                    responseStream.Dispose();
                }

                response.Close();
            }
        }
        while(truncated == true);

        this.LogError(string.Format(ResourceLookup.GetString(30366), entries.Count, UploadId));

        return true;
    }

    public class ListEntry {
        public int PartNumber;
        public string ETag;
        public long Size;

        /// <summary>
        /// MinValue marks an entry whose time was never set.
        /// </summary>
        public DateTime LastModified = DateTime.MinValue;
    }
}
