/*
 * Reads the region of the account's location into Region. The constructor adds a query parameter
 * with no value. Do either sets a fixed region without any request when the credentials are not an
 * S3CompatibleProfile, or fetches an XML document and takes the root element's text.
 */
using System.IO;
using System.Net;
using System.Xml;

public class ResultReader : S3RequestBase
{
    public string Region
    {
        get
        {
            return this.region;
        }
    }

    protected override void AssignStatus()
    {
        base.Status = string.Format(StringTable.Get(35294), this.Context.FullPath);
    }

    public ResultReader(StorageAccount account) : base(account)
    {
        this.AddQueryParameter(StringTable.Get(35303));
        this.AssignStatus();
    }

    public override bool Do()
    {
        if (!base.Do())
        {
            return false;
        }
        while (!this.Stopped)
        {
            if (this.Context.Credentials as S3CompatibleProfile == null)
            {
                this.region = StringTable.Get(35312);
                return true;
            }
            using (WebResponse webResponse = this.GetValidatedResponse(base.GetRequest(StringTable.Get(34775))))
            {
                using (Stream responseStream = webResponse.GetResponseStream())
                {
                    XmlDocument xmlDocument = new XmlDocument();
                    xmlDocument.XmlResolver = null;
                    xmlDocument.Load(responseStream);
                    this.region = xmlDocument.DocumentElement.InnerText;
                    responseStream.Close();
                }
                webResponse.Close();
            }
            // An empty reply is replaced by one fixed table string, and a reply equal to a second
            // one is swapped for a third. These checks run in this order, so the swap also sees
            // the replaced empty value.
            if (string.IsNullOrEmpty(this.Region))
            {
                this.region = StringTable.Get(35208);
            }
            if (StringTable.Get(35202) == this.Region)
            {
                this.region = StringTable.Get(35205);
            }
            this.FailWithStatus(string.Format(StringTable.Get(35231), this.Context.FullPath));
            return true;
        }
        return true;
    }

    private string region;
}
