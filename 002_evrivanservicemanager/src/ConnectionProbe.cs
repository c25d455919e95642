/*
 * Sends one request with UploadId as an encoded query parameter and checks the reply with
 * ValidateResponse. The response body is closed without being read, then a message with the target
 * path is logged.
 */
using System.Net;
using System.Text;

public class ConnectionProbe : TransferTask {
    protected override void AssignStatus() {
        Status = string.Format(ResourceLookup.GetString(30331), context.SuffixedPath);
    }


    public ConnectionProbe(StorageConnection connection, string uploadId) : base(connection) {
        UploadId = uploadId;
        AssignStatus();
    }

    public override bool Do() {
        this.AddEncodedQueryParameter(ResourceLookup.GetString(29228), UploadId, context.Account.SupportedSignatureVersion == 1);

        if(base.Do() == false)
            return false;

        if(this.isStopped == true)
            return true;
        
        using(WebResponse response = this.ValidateResponse(GetRequest(ResourceLookup.GetString(30297))))
            response.Close();

        this.LogError(string.Format(ResourceLookup.GetString(30288), context.SuffixedPath));

        return true;
    }
}
