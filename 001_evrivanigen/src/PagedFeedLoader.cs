/*
 * Lists the entries under the account's path page by page. Each pass in Do sets the query
 * parameters from the current page size, prefix, continuation token and delimiter, fetches and
 * parses one XML page into a PageRecord, and takes the next token from it. Pages build up in a
 * list exposed as Items, the latest one is CurrentRecord, and PageLoaded fires after each page is
 * stored. ParseHeader and ParseEntries read from the same optional wrapper element and fill the
 * record passed by reference. Paging ends when a page is not truncated, the loader is stopped, or
 * the page cap is reached.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Xml;

public class PagedFeedLoader : S3RequestBase
{
    public event S3RequestBase.TaskCompletedHandler PageLoaded;

    public PageRecord[] Items
    {
        get
        {
            return this.pages.ToArray();
        }
    }

    public PageRecord CurrentRecord
    {
        get
        {
            return this.currentRecord;
        }
    }

    public int PageSize
    {
        get
        {
            return this.pageSize;
        }
        set
        {
            // Zero means the default of 1000; any other value, negative ones included, is kept as
            // given.
            this.pageSize = ((value == 0) ? 1000 : value);
        }
    }

    public int MaxResults
    {
        set
        {
            // Caps the number of pages Do fetches, not the number of entries, and zero means no
            // cap. With 1, Do stops after the first page even when it is truncated.
            this.maxResults = ((value == 0) ? int.MaxValue : value);
        }
    }

    protected override void AssignStatus()
    {
        base.Status = string.Empty;
    }

    private List<PageRecord> pages = new List<PageRecord>();

    private PageRecord currentRecord = new PageRecord();

    private int pageSize = 1000;

    private int maxResults = int.MaxValue;

    /// <summary>
    /// The prefix comes from the Path of the passed account, while the copy used as Context has its
    /// Path cleared. A non-empty delimiter makes the prefix end in a trailing slash.
    /// </summary>
    public PagedFeedLoader(StorageAccount account, string marker, int resultsPerPage, int resultMax, string delimiter) : base(new StorageAccount(account))
    {
        this.Context.Path = null;
        this.NextToken = marker;
        this.Prefix = account.Path;
        this.Delimiter = delimiter;
        this.PageSize = resultsPerPage;
        this.MaxResults = resultMax;
        if (!string.IsNullOrEmpty(this.Delimiter))
        {
            this.Prefix = UrlBuilder.EnsureTrailingSlash(this.Prefix);
        }
        this.AssignStatus();
    }

    /// <summary>
    /// Holds the token sent for the next page. After Do it holds the token for the page that would
    /// follow, or null when the last page fetched was not truncated.
    /// </summary>
    public string NextToken;

    public string Prefix;

    public string Delimiter;

    /// <summary>
    /// Set from each page, so it stays true after Do when paging ended on the page cap or a stop
    /// rather than on a final page.
    /// </summary>
    public bool IsTruncated;

    public override bool Do()
    {
        if (!base.Do())
        {
            return false;
        }
        while (!this.Stopped)
        {
            // Each run starts over: earlier pages are dropped, while NextToken is kept so a marker
            // given to the constructor is used for the first request.
            this.pages.Clear();
            this.IsTruncated = false;
            do
            {
                base.Status = string.Format(StringTable.Get(34642), this.Context.Name, this.Prefix, this.pages.Count + 1);
                this.LogError(base.Status);
                // Every pass sets or removes each parameter from the current values. The first
                // request goes without a token when NextToken is empty, and later ones carry the
                // token taken from the page before.
                this.AddQueryParameterValue(StringTable.Get(34572), this.pageSize.ToString());
                if (!string.IsNullOrEmpty(this.Prefix))
                {
                    this.AddQueryParameterValue(StringTable.Get(34565), this.Prefix);
                }
                else
                {
                    this.RemoveQueryParameter(StringTable.Get(34565));
                }
                if (!string.IsNullOrEmpty(this.NextToken))
                {
                    this.AddQueryParameterValue(StringTable.Get(34588), this.NextToken);
                }
                else
                {
                    this.RemoveQueryParameter(StringTable.Get(34588));
                }
                if (!string.IsNullOrEmpty(this.Delimiter))
                {
                    this.AddQueryParameterValue(StringTable.Get(34579), this.Delimiter);
                }
                else
                {
                    this.RemoveQueryParameter(StringTable.Get(34579));
                }
                using (WebResponse webResponse = this.GetValidatedResponse(base.GetRequest(StringTable.Get(34775))))
                {
                    using (Stream responseStream = webResponse.GetResponseStream())
                    {
                        XmlDocument xmlDocument = new XmlDocument();
                        xmlDocument.XmlResolver = null;
                        xmlDocument.Load(responseStream);
                        this.currentRecord = new PageRecord();
                        this.ParseHeader(xmlDocument, ref this.currentRecord);
                        this.ParseEntries(xmlDocument, ref this.currentRecord);
                        this.pages.Add(this.currentRecord);
                        this.IsTruncated = this.currentRecord.f;
                        // Cleared first so that a page that is not truncated ends paging with no
                        // token left over.
                        this.NextToken = null;
                        if (this.IsTruncated)
                        {
                            this.NextToken = this.currentRecord.c;
                            // When a truncated page gives no token, the last entry's oa is used
                            // instead: with entries [x, y] the next request continues from y.oa.
                            if (string.IsNullOrEmpty(this.NextToken))
                            {
                                ChildEntry[] entries = this.currentRecord.g;
                                if (entries != null && entries.Length > 0)
                                {
                                    this.NextToken = entries[entries.Length - 1].oa;
                                }
                            }
                        }
                        // Raised after the page is added to pages, so handlers see it in Items and
                        // CurrentRecord; it is not raised once the loader is stopped.
                        if (this.PageLoaded != null && !this.Stopped)
                        {
                            this.PageLoaded(this);
                        }
                        responseStream.Close();
                    }
                    webResponse.Close();
                }
            }
            while (this.IsTruncated && !this.Stopped && this.pages.Count < this.maxResults);
            // The logged count covers the entries of the last page only, not the total over all
            // pages.
            this.LogError(string.Format(StringTable.Get(34605), this.Context.Name, this.Prefix, this.CurrentRecord.g.Length));
            return true;
        }
        return true;
    }

    private void ParseHeader(XmlDocument document, ref PageRecord results)
    {
        XmlNode xmlNode;
        // Header values are read from a wrapper element when the root has one, otherwise from the
        // root itself; ParseEntries picks its node the same way.
        if (document.DocumentElement[StringTable.Get(35052)] != null)
        {
            xmlNode = document.DocumentElement[StringTable.Get(35052)];
        }
        else
        {
            xmlNode = document.DocumentElement;
        }
        // Each field is set only from a non-empty element, so absent ones keep the record's
        // defaults; only a missing or empty element for a is logged as a warning.
        XmlNode xmlNode2 = xmlNode[StringTable.Get(40131)];
        if (xmlNode2 != null && !string.IsNullOrEmpty(xmlNode2.InnerText))
        {
            results.a = xmlNode2.InnerText;
        }
        else
        {
            this.LogWarning(StringTable.Get(35071));
        }
        XmlNode xmlNode3 = xmlNode[StringTable.Get(34960)];
        if (xmlNode3 != null && !string.IsNullOrEmpty(xmlNode3.InnerText))
        {
            results.b = xmlNode3.InnerText;
        }
        XmlNode xmlNode4 = xmlNode[StringTable.Get(34967)];
        if (xmlNode4 != null && !string.IsNullOrEmpty(xmlNode4.InnerText))
        {
            results.c = xmlNode4.InnerText;
        }
        // int.Parse and bool.Parse throw on text they cannot read, which ends Do with an
        // exception. The boolean read here decides IsTruncated in Do.
        XmlNode xmlNode5 = xmlNode[StringTable.Get(34978)];
        if (xmlNode5 != null && !string.IsNullOrEmpty(xmlNode5.InnerText))
        {
            results.d = int.Parse(xmlNode5.InnerText);
        }
        XmlNode xmlNode6 = xmlNode[StringTable.Get(35002)];
        if (xmlNode6 != null && !string.IsNullOrEmpty(xmlNode6.InnerText))
        {
            results.e = xmlNode6.InnerText;
        }
        XmlNode xmlNode7 = xmlNode[StringTable.Get(34996)];
        if (xmlNode7 != null && !string.IsNullOrEmpty(xmlNode7.InnerText))
        {
            results.f = bool.Parse(xmlNode7.InnerText);
        }
    }

    private void ParseEntries(XmlDocument document, ref PageRecord results)
    {
        List<ChildEntry> list = new List<ChildEntry>();
        XmlNode xmlNode;
        if (document.DocumentElement[StringTable.Get(35052)] != null)
        {
            xmlNode = document.DocumentElement[StringTable.Get(35052)];
        }
        else
        {
            xmlNode = document.DocumentElement;
        }
        // Entries are built in two passes over the node's children. The first takes the children
        // of each matching group element, giving each text a trailing slash. The second takes each
        // matching item element through ChildEntry.a.
        foreach (XmlNode xmlNode2 in xmlNode.ChildNodes)
        {
            if (StringTable.Get(34880) == xmlNode2.Name && xmlNode2.HasChildNodes)
            {
                foreach (XmlNode xmlNode3 in xmlNode2.ChildNodes)
                {
                    list.Add(new ChildEntry(UrlBuilder.EnsureTrailingSlash(xmlNode3.InnerText)));
                }
            }
        }
        foreach (XmlNode xmlNode4 in xmlNode.ChildNodes)
        {
            if (StringTable.Get(34911) == xmlNode4.Name)
            {
                ChildEntry item = ChildEntry.a(xmlNode4);
                // When bj_ is set, the first listed entry that item.e matches is removed before
                // the item is added. The later item then takes its place at the end of the list
                // rather than both staying.
                if (item.bj_)
                {
                    ChildEntry existing = list.Find(new Predicate<ChildEntry>(item.e));
                    if (null != existing)
                    {
                        list.Remove(existing);
                    }
                }
                list.Add(item);
            }
        }
        // Always an array, empty when nothing matched, so the count logged at the end of Do can be
        // read.
        results.g = list.ToArray();
    }
}
