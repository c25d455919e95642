using System.Net;

public class CreateFileRequest : StorageRequest {
    protected override void AssignStatus() {
        Status = string.Format("Creating {0}", context.SuffixedPath);
    }

    public CreateFileRequest(StorageConnection connection) : base(connection) {
        AssignStatus();
    }

    public override bool Do() {
        if(base.Do() == false)
            return false;

        if(this.isStopped == true)
            return true;

        using(WebResponse response = this.ValidateResponse(GetRequest(ResourceLookup.GetString(28993))))
            response.Close();

        this.LogError(string.Format("Created {0}", context.SuffixedPath));

        return true;
    }
}
