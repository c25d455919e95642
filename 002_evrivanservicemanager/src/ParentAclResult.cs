using System.IO;
using System.Net;
using System.Xml;

public class ParentAclResult : StorageRequest {
    protected override void AssignStatus() {
        Status = string.Format("Reading the ACL of {0}", context.SuffixedPath);
    }

    public ParentAclResult(StorageConnection connection) : base(connection) {
        AddQueryParameter("acl");
        AssignStatus();
    }

    public override bool Do() {
        if(base.Do() == false)
            return false;

        if(this.isStopped == true)
            return true;

        using(WebResponse response = this.ValidateResponse(GetRequest(ResourceLookup.GetString(32500))))
        {
            using(Stream responseStream = response.GetResponseStream())
            {
                XmlDocument document = new XmlDocument();
                document.XmlResolver = null;
                document.Load(responseStream);

                Acl = AccessControlPolicy.FromXmlDocument(document);

                responseStream.Close();
            }

            response.Close();
        }

        this.LogError(string.Format("Read the ACL of {0}", context.SuffixedPath));

        return true;
    }
}
