using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Xml;

public class FeedLoader : StorageRequest
{
  public new Snapshot[] Completed
  {
    get
    {
      return snapshots.ToArray();
    }
  }

  protected override void AssignStatus()
  {
    Status = ResourceLookup.GetString(32491);
  }

  private List<Snapshot> snapshots = new List<Snapshot>();

  public FeedLoader(StorageConnection connection)
    : base(new StorageConnection(connection))
  {
    context.Name = null;
    context.Key = null;
    AssignStatus();
  }

  public override bool Do()
  {
    if (!base.Do())
      return false;
    if (isStopped)
      return true;
    Snapshot fileVersion;
    using (var response = ValidateResponse(GetRequest(ResourceLookup.GetString(32500))))
    using (var stream = response.GetResponseStream())
    {
      var document = new XmlDocument();
      document.Load(stream);
      snapshots.Clear();
      XmlNode node = null;
      if (document.DocumentElement[ResourceLookup.GetString(32496)] != null)
        node = document.DocumentElement[ResourceLookup.GetString(32496)];
      else
        node = document.DocumentElement;
      XmlNodeList childNodes = node[ResourceLookup.GetString(32473)].ChildNodes;
      foreach (XmlNode node2 in childNodes)
      {
        fileVersion = new Snapshot();
        fileVersion.Content = node2[ResourceLookup.GetString(26088)].InnerText;
        fileVersion.Created = DateTime.Parse(node2[ResourceLookup.GetString(32465)].InnerText);
        snapshots.Add(fileVersion);
      }
      stream.Close();
    }
    LogError(string.Format(ResourceLookup.GetString(32418), snapshots.Count));
    return true;
  }
}

public class FeedPager : StorageRequest
{
  private StorageRequest.TaskHandler completedHandler;
  public string nextUrl;
  public string accountName;
  public string apiKey;
  public bool hasMore;

  public event StorageRequest.TaskHandler PageLoaded
  {
    add
    {
      StorageRequest.TaskHandler current;
      StorageRequest.TaskHandler comparand = this.completedHandler;
      do
      {
        current = comparand;
        comparand = Interlocked.CompareExchange<StorageRequest.TaskHandler>(ref this.completedHandler, (StorageRequest.TaskHandler) Delegate.Combine(current, value), comparand);
      }
      while (comparand != current);
    }
    remove
    {
      StorageRequest.TaskHandler current;
      StorageRequest.TaskHandler comparand = this.completedHandler;
      do
      {
        current = comparand;
        comparand = Interlocked.CompareExchange<StorageRequest.TaskHandler>(ref this.completedHandler, (StorageRequest.TaskHandler) Delegate.Remove(current, value), comparand);
      }
      while (comparand != current);
    }
  }

  public new BucketListing[] Completed
  {
    get
    {
      return pages.ToArray();
    }
  }

  public BucketListing CurrentPage
  {
    get
    {
      return currentPage;
    }
  }

  public int PageSize
  {
    get
    {
      return pageSize;
    }
    set
    {
      pageSize = value == 0 ? 1000 : value;
    }
  }

  public int MaxItems
  {
    set
    {
      maxItems = value == 0 ? int.MaxValue : value;
    }
  }

  private List<BucketListing> pages = new List<BucketListing>();
  private BucketListing currentPage = new BucketListing();
  private int pageSize = 1000;
  private int maxItems = int.MaxValue;

  public FeedPager(StorageConnection connection, string marker, int pageLimit, int itemLimit, string delimiter)
    : base(new StorageConnection(connection))
  {
    context.Key = null;
    accountName = connection.Key;
    nextUrl = marker;
    PageSize = pageLimit;
    MaxItems = itemLimit;
    apiKey = delimiter;
    if (!string.IsNullOrEmpty(apiKey))
      accountName = UrlBuilder.EnsureTrailingSlash(accountName);
    AssignStatus();
  }

  protected override void AssignStatus()
  {
    Status = string.Empty;
  }

  public override bool Do()
  {
    if (!base.Do())
      return false;
    if (isStopped)
      return true;
    pages.Clear();
    hasMore = false;
    do
    {
      Status = string.Format(ResourceLookup.GetString(32379), context.Name, accountName, pages.Count + 1);
      LogError(Status);
      AddSigningHeaderValue(ResourceLookup.GetString(32337), pageSize.ToString());
      if (!string.IsNullOrEmpty(accountName))
        AddSigningHeaderValue(ResourceLookup.GetString(32294), accountName);
      else
        RemoveSigningHeader(ResourceLookup.GetString(32294));
      if (!string.IsNullOrEmpty(nextUrl))
        AddSigningHeaderValue(ResourceLookup.GetString(32289), nextUrl);
      else
        RemoveSigningHeader(ResourceLookup.GetString(32289));
      if (!string.IsNullOrEmpty(apiKey))
        AddSigningHeaderValue(ResourceLookup.GetString(32312), apiKey);
      else
        RemoveSigningHeader(ResourceLookup.GetString(32312));
      using (var response = ValidateResponse(GetRequest(ResourceLookup.GetString(32500))))
      using (var stream = response.GetResponseStream())
      {
        var document = new XmlDocument();
        document.Load(stream);
        currentPage = new BucketListing();
        ParseHeader(document, ref currentPage);
        ParseContents(document, ref currentPage);
        pages.Add(currentPage);
        hasMore = currentPage.IsTruncated;
        nextUrl = null;
        if (hasMore)
        {
          nextUrl = currentPage.NextMarker;
          if (string.IsNullOrEmpty(nextUrl))
          {
            var contents = currentPage.Contents;
            if (contents != null && contents.Length > 0)
              nextUrl = contents[contents.Length - 1].Key;
          }
        }
        if (completedHandler != null)
        {
          if (!isStopped)
            completedHandler(this);
        }
        stream.Close();
      }
    }
    while (hasMore && !isStopped && pages.Count < maxItems);
    LogError(string.Format(ResourceLookup.GetString(32270), context.Name, accountName, CurrentPage.Contents.Length));
    return true;
  }

  private void ParseHeader(XmlDocument document, ref BucketListing listing)
  {
    XmlNode xmlNode = document.DocumentElement[ResourceLookup.GetString(29169)] == null ? document.DocumentElement : document.DocumentElement[ResourceLookup.GetString(29169)];
    var node2 = xmlNode[ResourceLookup.GetString(26088)];
    if ((node2 != null) && !string.IsNullOrEmpty(node2.InnerText))
      listing.Name = node2.InnerText;
    else
      LogWarning(ResourceLookup.GetString(29148));
    var node3 = xmlNode[ResourceLookup.GetString(29117)];
    if ((node3 != null) && (!string.IsNullOrEmpty(node3.InnerText)))
      listing.Prefix = node3.InnerText;
    var node4 = xmlNode[ResourceLookup.GetString(29108)];
    if ((node4 != null) && (!string.IsNullOrEmpty(node4.InnerText)))
      listing.Marker = node4.InnerText;
    var node5 = xmlNode[ResourceLookup.GetString(29067)];
    if ((node5 != null) && (!string.IsNullOrEmpty(node5.InnerText)))
      listing.MaxKeys = int.Parse(node5.InnerText);
    var node6 = xmlNode[ResourceLookup.GetString(29059)];
    if ((node6 != null) && (!string.IsNullOrEmpty(node6.InnerText)))
      listing.NextMarker = node6.InnerText;
    var node7 = xmlNode[ResourceLookup.GetString(29081)];
    if (node7 != null && !string.IsNullOrEmpty(node7.InnerText))
      listing.IsTruncated = bool.Parse(node7.InnerText);
  }

  private void ParseContents(XmlDocument document, ref BucketListing listing)
  {
    var list = new System.Collections.Generic.List<S3Object>();
    XmlNode xmlNode = document.DocumentElement[ResourceLookup.GetString(29169)] != null ? document.DocumentElement[ResourceLookup.GetString(29169)] : document.DocumentElement;
    foreach (XmlNode node in xmlNode.ChildNodes)
    {
      if (ResourceLookup.GetString(29037) == node.Name && node.HasChildNodes)
      {
        foreach (XmlNode prefix in node.ChildNodes)
          list.Add(new S3Object(UrlBuilder.EnsureTrailingSlash(prefix.InnerText)));
      }
    }
    foreach (XmlNode node in xmlNode.ChildNodes)
    {
      if (ResourceLookup.GetString(29052) == node.Name)
      {
        S3Object item = S3Object.FromXml(node);
        if (item.IsFolder)
        {
          var existing = list.Find(item.HasSameKey);
          if (null != existing)
            list.Remove(existing);
        }
        list.Add(item);
      }
    }
    listing.Contents = list.ToArray();
  }
}

public class ConnectivityCheck : StorageRequest
{
  protected override void AssignStatus()
  {
    Status = string.Format(ResourceLookup.GetString(29045), context.Name);
  }

  public ConnectivityCheck(StorageConnection connection)
    : base(connection)
  {
    AssignStatus();
  }

  public override bool Do()
  {
    if (!base.Do())
      return false;
    if (isStopped)
      return true;
    using (var response = ValidateResponse(GetRequest(ResourceLookup.GetString(28993))))
      response.Close();
    LogError(string.Format(ResourceLookup.GetString(29021), context.Name));
    return true;
  }
}

public class ServiceCheck : StorageRequest
{
  private bool isAvailable;

  public new bool Completed
  {
    get
    {
      return isAvailable;
    }
  }

  protected override void AssignStatus()
  {
    Status = string.Format(ResourceLookup.GetString(28978), context.SuffixedPath);
  }

  public ServiceCheck(StorageConnection connection)
    : base(connection)
  {
    AssignStatus();
  }

  public override bool Do()
  {
    if (!base.Do())
      return false;
    if (isStopped)
      return true;
    FeedPager pager = new FeedPager(context, null, 1, 1, UrlBuilder.FolderSuffix);
    isAvailable = PageHandle.Execute(pager);
    LogError(string.Format(ResourceLookup.GetString(28928), context.SuffixedPath, (isAvailable ? ResourceLookup.GetString(28900) : ResourceLookup.GetString(28949))));
    return true;
  }
}

public class VersionFetch : StorageRequest
{
  private string version;

  public new string Completed
  {
    get
    {
      return version;
    }
  }

  protected override void AssignStatus()
  {
    Status = string.Format(ResourceLookup.GetString(28927), context.SuffixedPath);
  }

  public VersionFetch(StorageConnection connection)
    : base(connection)
  {
    AddSigningHeader(ResourceLookup.GetString(28868));
    AssignStatus();
  }

  public override bool Do()
  {
    if (!base.Do())
      return false;
    if (isStopped)
      return true;
    if (context.Account as S3CompatibleProvider != null)
    {
      version = ResourceLookup.GetString(28893);
      return true;
    }
    using (var response = ValidateResponse(GetRequest(ResourceLookup.GetString(32500))))
    using (var stream = response.GetResponseStream())
    {
      var document = new XmlDocument();
      document.Load(stream);
      version = document.DocumentElement.InnerText;
      stream.Close();
    }
    if (string.IsNullOrEmpty(Completed))
      version = ResourceLookup.GetString(28885);
    if (ResourceLookup.GetString(28843) == Completed)
    {
      version = ResourceLookup.GetString(28838);
    }
    FailWithStatus(string.Format(ResourceLookup.GetString(28860), context.SuffixedPath));
    return true;
  }
}
