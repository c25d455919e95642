using System.Net;

public class RenameRequest : StorageRequest {
    private StorageConnection source;

    protected override void AssignStatus() {
        Status = string.Format("Renaming {0} to {1}", source.SuffixedPath, context.SuffixedPath);
    }

    public RenameRequest(StorageConnection source, StorageConnection destination) : base(destination) {
        this.source = source;
        AssignStatus();
    }

    public override bool Do() {
        if(base.Do() == false)
            return false;

        if(this.isStopped == true)
            return true;

        this.SetHeader(AmzCopySourceHeader, source.SuffixedPath);

        using(WebResponse response = this.ValidateResponse(GetRequest(ResourceLookup.GetString(28993))))
            response.Close();

        PingTask delete = new PingTask(source);

        if(PageHandle.Execute(delete) == false)
        {
            ErrorCode = delete.ErrorCode;
            ErrorMessage = delete.ErrorMessage;
            return false;
        }

        this.LogError(string.Format("Renamed {0} to {1}", source.SuffixedPath, context.SuffixedPath));

        return true;
    }
}
