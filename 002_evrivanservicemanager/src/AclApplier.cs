using System.IO;
using System.Net;
using System.Text;

public class AclApplier : StorageRequest {
    protected override void AssignStatus() {
        Status = string.Format("Applying the ACL to {0}", context.SuffixedPath);
    }

    public AclApplier(StorageConnection connection, AccessControlPolicy acl) : base(connection) {
        Acl = acl;
        AddQueryParameter("acl");
        AssignStatus();
    }

    public override bool Do() {
        if(base.Do() == false)
            return false;

        if(this.isStopped == true)
            return true;

        byte[] body = Encoding.UTF8.GetBytes(Acl.ToXml());

        HttpWebRequest request = GetRequest(ResourceLookup.GetString(28993), SigningHelpers.ComputeSha256HexBytes(body));
        request.ContentLength = body.Length;

        using(Stream requestStream = request.GetRequestStream())
        {
            requestStream.Write(body, 0, body.Length);
            requestStream.Close();
        }

        using(WebResponse response = this.ValidateResponse(request))
            response.Close();

        this.LogError(string.Format("Applied the ACL to {0}", context.SuffixedPath));

        return true;
    }
}
