using System.Collections.Generic;

// The string table of the 001 files in the build: every id they look up, with its text.
public static class StringTable
{
    private static readonly Dictionary<int, string> strings = new Dictionary<int, string>
    {
        // request signing (RequestSigner, SigningHelpers)
        { 35303, "cors" },
        { 35599, "policy" },
        { 35700, "location" },
        { 36284, "requestPayment" },
        { 38666, "Authorization" },
        { 43197, "uploadId" },
        { 44743, "partNumber" },
        { 45434, "acl" },
        // upload entry (StoredEntry)
        { 49922, "Could not write the upload entry: " },
        { 49933, "</upload>" },
        { 49953, "bytesDone" },
        { 49956, "error" },
        { 49959, "state" },
        { 49962, "label" },
        { 49966, "position" },
        { 49968, "remoteName" },
        { 49972, "Could not read the upload entry: " },
        { 49978, "localPath" },
        { 49981, "bytesTotal" },
        { 49991, "<bytesTotal>{0}</bytesTotal>" },
        { 49994, "<bytesDone>{0}</bytesDone>" },
        { 50004, "<position>{0}</position>" },
        { 50017, "<label>{0}</label>" },
        { 50032, "<error>{0}</error>" },
        { 50074, ": " },
        { 50077, "<state>{0}</state>" },
        { 50090, "<upload>" },
        { 50094, "<remoteName>{0}</remoteName>" },
        { 50109, "<localPath>{0}</localPath>" },
        // upload queue (CacheManager)
        { 50269, "Could not queue the upload: " },
        { 50322, "item" },
        { 50355, "Could not update the upload progress: " },
        { 50398, "Could not load the upload queue." },
        { 50419, "Could not start the upload monitor." },
        // request signing (RequestSigner, SigningHelpers)
        { 56841, ";" },
        { 56843, "{0}/{1}/s3/aws4_request" },
        { 56851, "AWS4" },
        { 56869, "s3" },
        { 56872, "aws4_request" },
        { 56888, "AWS4-HMAC-SHA256 " },
        { 56899, "versions" },
        { 56912, "{0}{1}" },
        { 56919, "={0}" },
        { 56920, "versioning" },
        { 56929, "\n" },
        { 56959, "&{0}" },
        { 56975, "versionId" },
        { 56976, "logging" },
        { 56983, "delete" },
        { 56985, "uploads" },
        { 56999, "lifecycle" },
        { 57007, "website" },
        { 57012, "notification" },
        { 57057, "tagging" },
        { 57077, "restore" },
        { 57084, "torrent" },
        { 57221, "AWS4-HMAC-SHA256\n" },
        // cache expiry (CachePolicy)
        { 57239, "cachePolicy" },
        { 57248, "enabled" },
        { 57272, "maxAgeSeconds" },
        // request signing (RequestSigner, SigningHelpers)
        { 57290, "Credential={0}/{1}/{2}/s3/aws4_request, " },
        { 57314, "Signature={0}" },
        { 57329, "SignedHeaders={0}, " },
    };

    public static string Get(int id)
    {
        return strings[id];
    }
}
