using System.Net;

public class PutAttributesRequest : TransferTask {
    private FileTypeEntry[] attributes;

    protected override void AssignStatus() {
        Status = string.Format("Storing the attributes of {0}", context.SuffixedPath);
    }

    public PutAttributesRequest(StorageConnection connection, FileTypeEntry[] attributes) : base(connection) {
        this.attributes = attributes;
        AssignStatus();
    }

    public override bool Do() {
        if(base.Do() == false)
            return false;

        if(this.isStopped == true)
            return true;

        // copy the object onto itself with the attributes as its metadata; a copy keeps no other header, so it gets those of an upload again
        this.SetHeader(AmzCopySourceHeader, context.SuffixedPath);
        this.SetHeader(AmzMetadataDirectiveHeader, "REPLACE");
        this.SetHeader(ResourceLookup.GetString(27673), MimeTypes.GetMimeType(context.Key));
        inheritParentAcls = true;
        ApplyUploadHeaders();
        SetContentDisposition(context.Key);

        foreach(FileTypeEntry attribute in attributes)
            this.AddHeaderPair(attribute);

        using(WebResponse response = this.ValidateResponse(GetRequest(ResourceLookup.GetString(28993))))
            response.Close();

        this.LogError(string.Format("Stored the attributes of {0}", context.SuffixedPath));

        return true;
    }
}
