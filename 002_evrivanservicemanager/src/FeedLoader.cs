/*
 * Each class overrides Do to run the base Do first, return false if it fails, and return true at
 * once if the request has been stopped. FeedLoader and FeedPager read XML replies into Snapshot
 * and BucketListing records. FeedPager repeats its request page by page, carrying a marker from
 * one reply into the next query and raising PageLoaded after each page. ServiceCheck runs a
 * one-item, one-page FeedPager through PageHandle.Execute and keeps its result. ConnectivityCheck
 * only waits for a response, and VersionFetch reads one text value with fallbacks.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Xml;

public class FeedLoader : StorageRequest
{
  /// <summary>
  /// Returns a fresh array on each call, so callers cannot change the list that Do fills.
  /// </summary>
  public Snapshot[] Buckets
  {
    get
    {
      return buckets.ToArray();
    }
  }

  protected override void AssignStatus()
  {
    Status = ResourceLookup.GetString(32491);
  }

  private List<Snapshot> buckets = new List<Snapshot>();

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
    Snapshot bucket;
    using (var response = ValidateResponse(GetRequest(ResourceLookup.GetString(32500))))
    using (var stream = response.GetResponseStream())
    {
      var document = new XmlDocument();
      document.Load(stream);
      // The list is cleared only after the reply has loaded, so a request or load that throws
      // leaves the previous results in place.
      buckets.Clear();
      XmlNode node = null;
      // If the root has the looked-up wrapper child, parsing starts from that child; otherwise it
      // starts from the root itself.
      if (document.DocumentElement[ResourceLookup.GetString(32496)] != null)
        node = document.DocumentElement[ResourceLookup.GetString(32496)];
      else
        node = document.DocumentElement;
      // If the named child is missing, the indexer returns null and this line throws
      // NullReferenceException.
      XmlNodeList childNodes = node[ResourceLookup.GetString(32473)].ChildNodes;
      foreach (XmlNode bucketNode in childNodes)
      {
        bucket = new Snapshot();
        bucket.Name = bucketNode[ResourceLookup.GetString(26088)].InnerText;
        // DateTime.Parse uses the current culture and throws FormatException on text it cannot
        // read, ending the whole load.
        bucket.Created = DateTime.Parse(bucketNode[ResourceLookup.GetString(32465)].InnerText);
        buckets.Add(bucket);
      }
      stream.Close();
    }
    LogError(string.Format(ResourceLookup.GetString(32418), buckets.Count));
    return true;
  }
}

public class FeedPager : StorageRequest
{
  private StorageRequest.TaskHandler pageLoadedHandler;
  public string marker;
  public string keyPrefix;
  public string delimiter;
  public bool hasMore;

  /// <summary>
  /// Both accessors retry Delegate.Combine or Remove until CompareExchange finds the field still
  /// holding the value read, so concurrent subscribers are not lost.
  /// </summary>
  public event StorageRequest.TaskHandler PageLoaded
  {
    add
    {
      StorageRequest.TaskHandler current;
      StorageRequest.TaskHandler comparand = this.pageLoadedHandler;
      do
      {
        current = comparand;
        comparand = Interlocked.CompareExchange<StorageRequest.TaskHandler>(ref this.pageLoadedHandler, (StorageRequest.TaskHandler) Delegate.Combine(current, value), comparand);
      }
      while (comparand != current);
    }
    remove
    {
      StorageRequest.TaskHandler current;
      StorageRequest.TaskHandler comparand = this.pageLoadedHandler;
      do
      {
        current = comparand;
        comparand = Interlocked.CompareExchange<StorageRequest.TaskHandler>(ref this.pageLoadedHandler, (StorageRequest.TaskHandler) Delegate.Remove(current, value), comparand);
      }
      while (comparand != current);
    }
  }

  public BucketListing[] Pages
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
      // Zero maps to the default of 1000, and negative values pass through unchanged.
      pageSize = value == 0 ? 1000 : value;
    }
  }

  public int MaxPages
  {
    set
    {
      // Zero means no limit, because the loop compares the page count against int.MaxValue.
      maxPages = value == 0 ? int.MaxValue : value;
    }
  }

  private List<BucketListing> pages = new List<BucketListing>();
  private BucketListing currentPage = new BucketListing();
  private int pageSize = 1000;
  private int maxPages = int.MaxValue;

  public FeedPager(StorageConnection connection, string marker, int pageSize, int maxPages, string delimiter)
    : base(new StorageConnection(connection))
  {
    // The connection's Key becomes keyPrefix and is sent as a query parameter, while context.Key
    // is cleared.
    context.Key = null;
    keyPrefix = connection.Key;
    this.marker = marker;
    PageSize = pageSize;
    MaxPages = maxPages;
    this.delimiter = delimiter;
    // When a delimiter is given, the prefix goes through UrlBuilder.EnsureTrailingSlash before any
    // request.
    if (!string.IsNullOrEmpty(delimiter))
      keyPrefix = UrlBuilder.EnsureTrailingSlash(keyPrefix);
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
    // pages and hasMore reset on every run, but marker keeps its last value, so a run after a
    // finished one starts with no marker.
    pages.Clear();
    hasMore = false;
    do
    {
      Status = string.Format(ResourceLookup.GetString(32379), context.Name, keyPrefix, pages.Count + 1);
      LogError(Status);
      // Every pass sets or removes each optional parameter, so a value from an earlier page cannot
      // linger on the next request.
      AddQueryParameterValue(ResourceLookup.GetString(32337), pageSize.ToString());
      if (!string.IsNullOrEmpty(keyPrefix))
        AddQueryParameterValue(ResourceLookup.GetString(32294), keyPrefix);
      else
        RemoveQueryParameter(ResourceLookup.GetString(32294));
      if (!string.IsNullOrEmpty(marker))
        AddQueryParameterValue(ResourceLookup.GetString(32289), marker);
      else
        RemoveQueryParameter(ResourceLookup.GetString(32289));
      if (!string.IsNullOrEmpty(delimiter))
        AddQueryParameterValue(ResourceLookup.GetString(32312), delimiter);
      else
        RemoveQueryParameter(ResourceLookup.GetString(32312));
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
        // The next marker is NextMarker when the reply gives one; otherwise it is the last
        // Contents key. For example, a truncated page ending in key "b/c" with no NextMarker
        // continues from "b/c".
        marker = null;
        if (hasMore)
        {
          marker = currentPage.NextMarker;
          if (string.IsNullOrEmpty(marker))
          {
            var contents = currentPage.Contents;
            if (contents != null && contents.Length > 0)
              marker = contents[contents.Length - 1].Key;
          }
        }
        // Handlers run while CurrentPage still holds the page just parsed, and they are skipped
        // once the request is stopped.
        if (pageLoadedHandler != null)
        {
          if (!isStopped)
            pageLoadedHandler(this);
        }
        stream.Close();
      }
    }
    while (hasMore && !isStopped && pages.Count < maxPages);
    // The count logged is that of the last page only, not a total across pages.
    LogError(string.Format(ResourceLookup.GetString(32270), context.Name, keyPrefix, CurrentPage.Contents.Length));
    return true;
  }

  /// <summary>
  /// Each field is set only when its element exists and has text, so a missing one keeps the value
  /// it had in the new BucketListing. int.Parse and bool.Parse throw on malformed text.
  /// </summary>
  private void ParseHeader(XmlDocument document, ref BucketListing listing)
  {
    XmlNode xmlNode = document.DocumentElement[ResourceLookup.GetString(29169)] == null ? document.DocumentElement : document.DocumentElement[ResourceLookup.GetString(29169)];
    var nameNode = xmlNode[ResourceLookup.GetString(26088)];
    if ((nameNode != null) && !string.IsNullOrEmpty(nameNode.InnerText))
      listing.Name = nameNode.InnerText;
    else
      LogWarning(ResourceLookup.GetString(29148));
    var prefixNode = xmlNode[ResourceLookup.GetString(29117)];
    if ((prefixNode != null) && (!string.IsNullOrEmpty(prefixNode.InnerText)))
      listing.Prefix = prefixNode.InnerText;
    var markerNode = xmlNode[ResourceLookup.GetString(29108)];
    if ((markerNode != null) && (!string.IsNullOrEmpty(markerNode.InnerText)))
      listing.Marker = markerNode.InnerText;
    var maxKeysNode = xmlNode[ResourceLookup.GetString(29067)];
    if ((maxKeysNode != null) && (!string.IsNullOrEmpty(maxKeysNode.InnerText)))
      listing.MaxKeys = int.Parse(maxKeysNode.InnerText);
    var nextMarkerNode = xmlNode[ResourceLookup.GetString(29059)];
    if ((nextMarkerNode != null) && (!string.IsNullOrEmpty(nextMarkerNode.InnerText)))
      listing.NextMarker = nextMarkerNode.InnerText;
    var isTruncatedNode = xmlNode[ResourceLookup.GetString(29081)];
    if (isTruncatedNode != null && !string.IsNullOrEmpty(isTruncatedNode.InnerText))
      listing.IsTruncated = bool.Parse(isTruncatedNode.InnerText);
  }

  /// <summary>
  /// The first pass turns each child of the prefix-group elements into an entry with a trailing
  /// slash. The second pass parses item elements with S3Object.FromXml. A folder item replaces the
  /// first earlier entry with the same key, so a prefix "a/" that is also listed as a folder item
  /// appears once.
  /// </summary>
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
    // The body is never read: success depends only on GetRequest and ValidateResponse completing
    // without throwing.
    using (var response = ValidateResponse(GetRequest(ResourceLookup.GetString(28993))))
      response.Close();
    LogError(string.Format(ResourceLookup.GetString(29021), context.Name));
    return true;
  }
}

public class ServiceCheck : StorageRequest
{
  private bool isAvailable;

  public bool IsAvailable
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
    // The pager asks for one item on one page with no marker, using UrlBuilder.FolderSuffix as
    // delimiter. The outcome goes into IsAvailable, and Do still returns true either way.
    FeedPager pager = new FeedPager(context, null, 1, 1, UrlBuilder.FolderSuffix);
    isAvailable = PageHandle.Execute(pager);
    LogError(string.Format(ResourceLookup.GetString(28928), context.SuffixedPath, (isAvailable ? ResourceLookup.GetString(28900) : ResourceLookup.GetString(28949))));
    return true;
  }
}

public class VersionFetch : StorageRequest
{
  private string region;

  public string Region
  {
    get
    {
      return region;
    }
  }

  protected override void AssignStatus()
  {
    Status = string.Format(ResourceLookup.GetString(28927), context.SuffixedPath);
  }

  public VersionFetch(StorageConnection connection)
    : base(connection)
  {
    // The query parameter is added once here, so every call to Do sends it.
    AddQueryParameter(ResourceLookup.GetString(28868));
    AssignStatus();
  }

  public override bool Do()
  {
    if (!base.Do())
      return false;
    if (isStopped)
      return true;
    // For S3CompatibleProvider accounts a fixed looked-up value is used and no request is made.
    if (context.Account as S3CompatibleProvider != null)
    {
      region = ResourceLookup.GetString(28893);
      return true;
    }
    using (var response = ValidateResponse(GetRequest(ResourceLookup.GetString(32500))))
    using (var stream = response.GetResponseStream())
    {
      var document = new XmlDocument();
      document.Load(stream);
      // The whole text content of the root element is taken as the region.
      region = document.DocumentElement.InnerText;
      stream.Close();
    }
    // An empty reply falls back to one looked-up value, and one specific reply value is replaced
    // by another.
    if (string.IsNullOrEmpty(Region))
      region = ResourceLookup.GetString(28885);
    if (ResourceLookup.GetString(28843) == Region)
    {
      region = ResourceLookup.GetString(28838);
    }
    FailWithStatus(string.Format(ResourceLookup.GetString(28860), context.SuffixedPath));
    return true;
  }
}
