using System.Net;
using System.Text;

public class ConnectionProbe : TransferTask {
    protected override void AssignStatus() {
        Status = string.Format(ResourceLookup.GetString(30331), context.SuffixedPath);
    }


    public ConnectionProbe(StorageConnection connection, string remoteName) : base(connection) {
        RemoteName = remoteName;
        AssignStatus();
    }

    public override bool Do() {
        string signingHeader    = ResourceLookup.GetString(29228);
        string name             = RemoteName;
        bool legacySignature    = context.Account.SupportedSignatureVersion == 1;

        this.AddEncodedQueryParameter(signingHeader, name, legacySignature);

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
