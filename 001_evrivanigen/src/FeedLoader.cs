/*
 * Fetches one listing document over a request built from a copy of the account with its name and
 * path cleared. Each child of the list element becomes a FeedItem holding a parsed creation time
 * and a name. Do replaces the collected items on each run and logs how many were read, and Items
 * hands out a new array on each call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Xml;

public class FeedLoader : S3RequestBase
{
    public FeedItem[] Items
    {
        get
        {
            return this.items.ToArray();
        }
    }

    protected override void AssignStatus()
    {
        base.Status = StringTable.Get(34754);
    }

    private List<FeedItem> items = new List<FeedItem>();

    /// <summary>
    /// Name and Path are cleared on the new StorageAccount built from the argument, not on the
    /// argument itself.
    /// </summary>
    public FeedLoader(StorageAccount account) : base(new StorageAccount(account))
    {
        this.Context.Name = null;
        this.Context.Path = null;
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
            using (WebResponse webResponse = this.GetValidatedResponse(base.GetRequest(StringTable.Get(34775))))
            {
                using (Stream responseStream = webResponse.GetResponseStream())
                {
                    XmlDocument xmlDocument = new XmlDocument();
                    xmlDocument.XmlResolver = null;
                    xmlDocument.Load(responseStream);
                    this.items.Clear();
                    XmlNode listNode;
                    // The list sits under an optional wrapper element, and without one the root is
                    // used. A missing list element or an unparsable date throws out of Do.
                    if (xmlDocument.DocumentElement[StringTable.Get(34795)] != null)
                    {
                        listNode = xmlDocument.DocumentElement[StringTable.Get(34795)];
                    }
                    else
                    {
                        listNode = xmlDocument.DocumentElement;
                    }
                    foreach (XmlNode xmlNode in listNode[StringTable.Get(34804)].ChildNodes)
                    {
                        this.items.Add(new FeedItem
                        {
                            Created = DateTime.Parse(xmlNode[StringTable.Get(34700)].InnerText),
                            Name = xmlNode[StringTable.Get(40131)].InnerText
                        });
                    }
                    responseStream.Close();
                }
                webResponse.Close();
            }
            this.LogError(string.Format(StringTable.Get(34713), this.items.Count));
            return true;
        }
        return true;
    }
}
