/*
 * Sends one request for the target path and keeps only response metadata. The body is never read.
 * TotalBytes is set from the content length, LastModified is parsed from one header when present,
 * and every response header is copied into ResponseHeaders as a key/value pair.
 */
using System;
using System.Collections.Generic;
using System.Net;

public class HeaderFetchTask : StorageRequest {

    protected override void AssignStatus() {
        Status = string.Format(ResourceLookup.GetString(18865), context.SuffixedPath);
    }

    private DateTime lastModified;

    private List<FileTypeEntry> headerEntries = new List<FileTypeEntry>();

    public HeaderFetchTask(StorageConnection connection) : base(connection) {
        AssignStatus();
    }

    public DateTime LastModified {
        get {
            return lastModified;
        }
    }

    public FileTypeEntry[] ResponseHeaders {
        get {
            return headerEntries.ToArray();
        }
    }

    public override bool Do() {
        if(base.Do() == false)
            return false;

        if(this.isStopped == true)
            return true;
        
        // Reset before the request, so a stopped or failed run does not keep a size from a
        // previous run.
        TotalBytes = -1;

        lastModified = DateTime.MinValue;

        using(WebResponse response = this.ValidateResponse(GetRequest(ResourceLookup.GetString(18837))))
        {
            TotalBytes = response.ContentLength;

            // If the header is absent, lastModified stays DateTime.MinValue from the line above. A
            // present but unparsable value makes DateTime.Parse throw.
            if(response.Headers[ResourceLookup.GetString(28488)] != null)
                this.lastModified = DateTime.Parse(response.Headers[ResourceLookup.GetString(28488)]);

            // Headers accumulate across calls, because headerEntries is never cleared.
            foreach(string key in response.Headers.Keys)
                this.headerEntries.Add(new FileTypeEntry(key, response.Headers[key]));

            response.Close();
        }
        
        this.LogError(ResourceLookup.GetString(18798));

        return true;
    }
}
