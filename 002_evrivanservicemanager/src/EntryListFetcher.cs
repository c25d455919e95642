using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Xml;

public class EntryListFetcher : TransferTask {
    public ListEntry[] Completed {
        get {
            return entries.ToArray();
        }
    }

    protected override void AssignStatus() {
        Status = string.Format(ResourceLookup.GetString(30480), RemoteName);
    }

    private List<ListEntry> entries = new List<ListEntry>();

    public EntryListFetcher(StorageConnection connection, string remoteName) : base(connection) {
        RemoteName = remoteName;
        AssignStatus();
    }

    public override bool Do() {
        string signingHeader = ResourceLookup.GetString(29228);
        string name = RemoteName;
        bool legacySignature = context.Account.SupportedSignatureVersion == 1;

        this.AddEncodedQueryParameter(signingHeader, name, legacySignature);

        if(base.Do() == false)
            return false;

        if(this.isStopped == true)
            return true;

        bool truncated  = false;
        string marker   = null;

        do
        {
            if(truncated == true && string.IsNullOrEmpty(marker) == false)
                this.AddQueryParameterValue(ResourceLookup.GetString(30408), marker);

            using(WebResponse response = this.ValidateResponse(GetRequest(ResourceLookup.GetString(32500))))
            {
                using(Stream responseStream = response.GetResponseStream())
                {
                    XmlDocument document = new XmlDocument();

                    document.Load(responseStream);
                    
                    bool.TryParse(document.DocumentElement[ResourceLookup.GetString(29081)].InnerText, out truncated);

                    if(truncated == true)
                        marker = document.DocumentElement[ResourceLookup.GetString(30423)].InnerText;

                    foreach(XmlNode node in document.DocumentElement.ChildNodes)
                    {
                        if(ResourceLookup.GetString(30368) == node.Name)
                        {
                            ListEntry entry = new ListEntry();

                            entry.Name      = node[ResourceLookup.GetString(25030)].InnerText;
                            entry.Id        = int.Parse(node[ResourceLookup.GetString(30397)].InnerText);
                            entry.Timestamp = DateTime.Parse(node[ResourceLookup.GetString(30384)].InnerText);
                            entry.Size      = long.Parse(node[ResourceLookup.GetString(30341)].InnerText);

                            entries.Add(entry);
                        }
                    }

                    responseStream.Close();
                    responseStream.Dispose();
                }

                response.Close();
            }
        }
        while(truncated == true);

        this.LogError(string.Format(ResourceLookup.GetString(30366), entries.Count, RemoteName));

        return true;
    }

    public class ListEntry {
        public int Id;
        public string Name;
        public long Size;

        public DateTime Timestamp = DateTime.MinValue;
    }
}
