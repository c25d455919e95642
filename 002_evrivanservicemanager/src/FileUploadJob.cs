/*
 * Uploads a local file in numbered parts, and reads download data in chunks, over HTTP requests
 * built by the base classes. FileUploadJob works out how many parts the file needs. It then either
 * starts a new session through XmlStatusRequest or lists the parts already stored under an
 * existing UploadId. It queues one FilePartUpload for each missing part on the shared scheduler.
 * PartRegistry records each stored part number with its tag and counts down until none is missing.
 * ChunkReader fills a caller's buffer from a ranged download stream that later readers can reuse
 * through a DownloadSession.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Xml;
using System.IO;

/// <summary>
/// Sends a whole file, or one byte range of it, in a single request. Before sending, it can compute
/// an MD5 digest and a SHA-256 payload hash over exactly the bytes to be sent, rereading the file
/// for each pass.
/// </summary>
public class FilePartUpload : TransferTask
{
    /// <summary>
    /// Requests of this size or larger are refused before any reading; the value is 5 × 1024³
    /// bytes, so a file of exactly 5 GiB is rejected too.
    /// </summary>
    private const long MaxObjectSize = 5368709120L;

    private FileStream fileStream;
    /// <summary>
    /// File offset where the bytes to send begin; it stays zero for a whole-file upload, and every
    /// stream opened in Do seeks here first.
    /// </summary>
    private long position;

    /// <summary>
    /// The part format also carries the part number and the part count.
    /// </summary>
    protected override void AssignStatus()
    {
        if (!IsPart)
            Status = String.Format(ResourceLookup.GetString(29497), LocalPath, context.SuffixedPath);
        else
            Status = String.Format(ResourceLookup.GetString(29442), PartNumber, PartCount, LocalPath, context.SuffixedPath);
    }

    public FilePartUpload(StorageConnection connection, String localPath)
        : base(connection)
    {
        LocalPath = localPath;
        try
        {
            // A failed size lookup is ignored here, because Do reads the size again for whole-file
            // uploads before using it.
            TotalBytes = PathUtil.GetFileSize(localPath);
        }
        catch
        {
        }
        AssignStatus();
    }

    /// <summary>
    /// pos and length come from FileUploadJob; for example, part 3 of a 25-byte file with 10-byte
    /// parts gets pos 20 and length 5.
    /// </summary>
    public FilePartUpload(StorageConnection connection, String localPath, long pos, long length)
        : base(connection)
    {
        LocalPath = localPath;
        this.position = pos;
        TotalBytes = length;
        AssignStatus();
    }

    /// <summary>
    /// Returns false when the base check fails or the size limit is hit. It throws after setting an
    /// error code when hashing fails or the file length changed. It returns true once the response
    /// is validated, or early when stopped between steps.
    /// </summary>
    public override bool Do()
    {
        if (!base.Do())
        {
            return false;
        }
        if (isStopped)
        {
            return true;
        }

        // Only a whole-file upload inherits parent ACLs and gets the upload headers and content
        // disposition.
        inheritParentAcls = !IsPart;
        if (!IsPart)
        {
            TotalBytes = PathUtil.GetFileSize(LocalPath);
        }
        // For a part, TotalBytes is only that part's length, so the limit applies per part.
        if (TotalBytes >= MaxObjectSize)
        {
            ErrorCode = ResourceLookup.GetString(29437);
            ErrorMessage = ResourceLookup.GetString(29389);
            LogWarning(string.Format(ResourceLookup.GetString(29323), LocalPath));
            return false;
        }

        if (-1 == TotalBytes && !IsPart)
        {
            TotalBytes = this.fileStream.Length;
        }

        // The encoding flag for UploadId follows whether the account signs with version 1.
        if (IsPart)
        {
            AddQueryParameterValue(ResourceLookup.GetString(29273), PartNumber.ToString());
            AddEncodedQueryParameter(ResourceLookup.GetString(29228), UploadId, 1 == context.Account.SupportedSignatureVersion);
        }
        if (!IsPart)
        {
            ApplyUploadHeaders();
            SetContentDisposition(LocalPath);
        }

        // Default payload hash, used whenever the SHA-256 pass below is skipped, such as for an
        // empty body or another signature version.
        string payloadHash = ResourceLookup.GetString(32045);

        // An empty body skips both hashing passes, so a zero-length upload sends no MD5 header.
        if (TotalBytes > 0)
        {
            if (AppConfig.Current.VerifyMd5)
            {
                IsHashing = true;
                try
                {
                    using (FileStream stream = PathUtil.OpenReadStream(LocalPath))
                    {
                        // Seeking to this part's offset makes the digest cover exactly the
                        // TotalBytes bytes that will be sent.
                        stream.Position = this.position;
                        ContentDigest = ComputeMd5(stream, TotalBytes);
                        stream.Close();
                        stream.Dispose();
                    }
                    // Any digest other than 16 bytes counts as a failure; the catch records the
                    // hashing error code and rethrows.
                    if (ContentDigest == null || ContentDigest.Length != 16)
                        throw new Exception(ResourceLookup.GetString(29221));
                    // Only whole-file uploads send the MD5 as a header; for a part the digest
                    // stays in ContentDigest.
                    if (!IsPart && ContentDigest != null)
                        SetHeader(FileTypeEntry.Md5HexHeader, HexEncoder.ToHexString(ContentDigest));
                }
                catch (Exception ex)
                {
                    ErrorCode = ResourceLookup.GetString(29192);
                    ErrorMessage = ResourceLookup.GetString(29211) + ex.ToString();
                    throw;
                }
                finally
                {
                    IsHashing = false;
                }
            }
            if (isStopped)
                return true;

            // The SHA-256 hex of the body goes to GetRequest only for signature version 1.
            if (1 == context.Account.SupportedSignatureVersion)
            {
                IsHashing = true;
                try
                {
                    using (FileStream stream = PathUtil.OpenReadStream(LocalPath))
                    {
                        stream.Position = this.position;
                        payloadHash = HexEncoder.ToHexString(ComputeSha256(stream, TotalBytes));
                        stream.Close();
                        stream.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    ErrorCode = ResourceLookup.GetString(29192);
                    ErrorMessage = ResourceLookup.GetString(30159) + ex.ToString();
                    throw;
                }
                finally
                {
                    IsHashing = false;
                }
            }

            if (isStopped)
                return true;
        }

        try
        {
            if (!IsPart)
            {
                SetHeader(ResourceLookup.GetString(27673), MimeTypes.GetMimeType(context.Key));
            }

            HttpWebRequest request = GetRequest(ResourceLookup.GetString(28993), payloadHash);
            // -1 disables the timeout, so a long body is not cut off mid-transfer.
            request.Timeout = -1;
            request.ContentLength = TotalBytes;
            using (FileStream stream = PathUtil.OpenReadStream(LocalPath))
            {
                stream.Position = this.position;

                using (ByteSource requestStream = new ByteSource(request.GetRequestStream(), MaxBytesPerSecond))
                {
                    if (!IsPart)
                    {
                        // For a whole file, a length different from the size checked earlier means
                        // the file changed, so the upload aborts through OperationException.
                        if (stream.CanSeek)
                        {
                            if (stream.Length != TotalBytes)
                            {
                                throw new TransferBase.OperationException();
                            }
                        }
                    }
                    CopyStreams(stream, requestStream);
                    requestStream.Close();
                    requestStream.Dispose();
                }
                stream.Close();
                stream.Dispose();
            }

            // A stop during copying returns before the response is read, so ETag stays unset.
            if (isStopped)
            {
                return true;
            }

            using (WebResponse response = ValidateResponse(request))
            {
                ETag = response.Headers[ResourceLookup.GetString(25030)];
                response.Close();
            }
        }
        catch (TransferBase.OperationException)
        {
            // -1 marks the size as unknown, so a retry rereads it.
            TotalBytes = -1; // force another try
            ErrorCode = ResourceLookup.GetString(29437);
            ErrorMessage = ResourceLookup.GetString(30142);
            throw;
        }

        // The part text is empty for a whole-file upload.
        LogError(string.Format(ResourceLookup.GetString(30052), (IsPart ? string.Format(ResourceLookup.GetString(30017), PartNumber, PartCount) : ""), LocalPath, context.SuffixedPath));
        return true;
    }
}

/// <summary>
/// Reads up to count bytes into a caller-supplied buffer. BytesRead tells how many arrived, and
/// Session can be handed to the next reader so that sequential chunks share one open response.
/// </summary>
public class ChunkReader : TransferBase
{
    private long from;
    private int count;
    private byte[] buffer;
    private int bytesRead;
    private DownloadSession session;

    protected override void AssignStatus()
    {
        // Do nothing
    }

    public ChunkReader(StorageConnection connection,
                             long from,
                             int howMany,
                             byte[] buffer,
                             DownloadSession session)
        : base(connection)
    {
        this.from = from;
        this.count = howMany;
        this.buffer = buffer;
        this.session = session;

        AssignStatus();
    }

    public int BytesRead
    {
        get { return this.bytesRead; }
    }

    public DownloadSession Session
    {
        get { return this.session; }
    }

    public override bool Do()
    {
        if (!base.Do())
        {
            return false;
        }
        if (isStopped)
        {
            return true;
        }

        // With an existing session, reading continues wherever that stream already is, and from is
        // ignored.
        if (this.session == null)
        {
            // open a ranged GET from the position on; the session keeps its stream for the next sequential reads
            HttpWebRequest request = GetRequest(ResourceLookup.GetString(32500));
            request.AddRange(this.from);
            this.session = DownloadSession.Open(ValidateResponse(request).GetResponseStream(), MaxBytesPerSecond);
        }

        // Read may return fewer bytes than asked, so the loop keeps filling at offset bytesRead;
        // with count 100, reads of 60 and then 40 end with BytesRead 100.
        this.bytesRead = 0;
        while (true)
        {
            int howMany = this.count - this.bytesRead;
            int read;

            // Lock on the parent session's I/O, not our own
            lock (this.session.SyncRoot)
            {
                read = this.session.Source.Read(this.buffer, this.bytesRead, howMany);
            }
            this.bytesRead += read;

            // A zero read means end of stream, so the last chunk can end with BytesRead below
            // count.
            if (read <= 0 || this.bytesRead >= this.count)
                break;
        }

        return true;
    }
}

/// <summary>
/// Records stored parts by part number and is shared between the job and its part uploads; every
/// access locks the dictionary itself.
/// </summary>
public class PartRegistry
{
    /// <summary>
    /// Starts at the part count and drops by one for each new part number, never for a duplicate.
    /// </summary>
    private long remaining;
    /// <summary>
    /// Sorted, so the entries come out in ascending part order.
    /// </summary>
    private SortedDictionary<long, string> entries = new SortedDictionary<long, string>();

    public PartRegistry(long partCount)
    {
        lock (entries)
        {
            remaining = partCount;
        }
    }

    /// <summary>
    /// Returns the live dictionary, not a copy.
    /// </summary>
    public SortedDictionary<long, string> Entries
    {
        get { lock (entries) { return entries; } }
    }

    /// <summary>
    /// A duplicate part number keeps the first tag and only logs a warning through owner, so the
    /// count of missing parts stays correct.
    /// </summary>
    public void TryAddEntry(StorageRequest owner, long partNumber, string tag)
    {
        lock (entries)
        {
            if (!entries.ContainsKey(partNumber))
            {
                this.remaining--;
                entries.Add(partNumber, tag);
            }
            else
            {
                owner.LogWarning(String.Format(ResourceLookup.GetString(30001), partNumber, tag));
            }
        }
    }

    public bool ContainsPart(long partNumber)
    {
        lock (entries)
        {
            foreach (long thisPartNumber in entries.Keys)
            {
                if (thisPartNumber == partNumber)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Becomes true once as many distinct parts as the count have been added, and at once when the
    /// count is zero.
    /// </summary>
    public bool IsComplete
    {
        get { return this.remaining <= 0; }
    }
}

/// <summary>
/// Drives the upload of one local file in parts. It completes the upload itself only when no part
/// is left to send.
/// </summary>
public class FileUploadJob : TransferTask
{
    protected override void AssignStatus()
    {
        Status = String.Format(ResourceLookup.GetString(29497), LocalPath, context.SuffixedPath);
    }

    public FileUploadJob(StorageConnection connection, String localPath)
        : base(connection)
    {
        LocalPath = localPath;
        try
        {
            this.TotalBytes = new FileInfo(LocalPath).Length;
        }
        catch (Exception ex)
        {
            LogWarning(ResourceLookup.GetString(29943) + ex.ToString());
        }
        AssignStatus();
    }

    public override bool Do()
    {
        if (!base.Do())
        {
            return false;
        }
        if (isStopped)
        {
            return true;
        }

        long partSize = PartSize;

        // Ceiling division: 25 bytes with 10-byte parts gives 2 full parts plus 1 for the
        // remainder, so PartCount is 3; an empty file gives 0.
        this.PartCount = this.TotalBytes / partSize;
        if (this.TotalBytes % partSize > 0)
        {
            this.PartCount++;
        }

        // Each run starts a fresh registry, so parts are counted again from what the server lists.
        this.Parts = new PartRegistry(this.PartCount);
        lock (Children)
            this.Children = new List<TransferTask>();

        if (string.IsNullOrEmpty(UploadId))
        {
            XmlStatusRequest request = new XmlStatusRequest(context);
            request.Acl = Acl;
            request.LocalPath = LocalPath;
            if (!PageHandle.Execute(request))
            {
                ErrorCode = request.ErrorCode;
                ErrorMessage = request.ErrorMessage;
                return false;
            }

            UploadId = request.UploadId;
            aclsApplied = request.aclsApplied;
        }
        else
        {
            EntryListFetcher fetcher = new EntryListFetcher(context, UploadId);
            try
            {
                if (!PageHandle.Execute(fetcher))
                {
                    // A matching error code, together with a remote object whose size equals the
                    // local file, is taken as an upload that already finished.
                    if (MatchesRemoteSize(fetcher.ErrorCode))
                        return true;

                    ErrorCode = fetcher.ErrorCode;
                    ErrorMessage = fetcher.ErrorMessage;
                    return false;
                }
            }
            catch (Exception ex)
            {
                LogWarning(ex.ToString());
                return MatchesRemoteSize(fetcher.ErrorCode);
            }

            // Rebuilt from the listed part sizes, so progress includes bytes uploaded earlier.
            ChildBytes = 0;
            foreach (EntryListFetcher.ListEntry part in fetcher.ListedParts)
            {
                lock (this.Parts)
                    this.Parts.TryAddEntry(this, part.PartNumber, part.ETag);
                ChildBytes += part.Size;
            }
        }

        // A stop request breaks out of the loop and leaves the remaining parts unqueued.
        for (int pageNumber = 1; pageNumber <= this.PartCount; pageNumber++)
        {
            if (isStopped)
            {
                break;
            }

            if (this.Parts.ContainsPart(pageNumber))
            {
                continue;
            }

            // Every part except the last is partSize long, and the last takes the remainder.
            long pageStart = (pageNumber - 1) * partSize;
            long pageFileLen = (pageNumber == this.PartCount) ?
                (this.TotalBytes - (pageNumber - 1) * partSize) : partSize;

            // OnChildFinished is subscribed before the part is enqueued, so its completion is not
            // missed.
            FilePartUpload tCurrentPage = new FilePartUpload(context, LocalPath, pageStart, pageFileLen);
            tCurrentPage.PartNumber = pageNumber;
            tCurrentPage.UploadId = UploadId;
            tCurrentPage.PartCount = this.PartCount;
            ((StorageRequest)tCurrentPage).Completed += new StorageRequest.TaskHandler(OnChildFinished);

            CodeTable.Scheduler.Pending.Enqueue(tCurrentPage);

            lock (Children)
                Children.Add(tCurrentPage);
        }

        // The upload is completed directly only when every part was already listed or the file is
        // empty; otherwise parts are still queued when true is returned.
        if (this.Parts.IsComplete)
            return CompleteUpload();

        return true;
    }

    /// <summary>
    /// Marks the job done after the base cleanup, whatever Do returned.
    /// </summary>
    public override void Finally()
    {
        base.Finally();
        this.State = TransferTask.JobStatus.Done;
    }

    /// <summary>
    /// True only for one specific error code when a header request succeeds and reports a size
    /// equal to TotalBytes.
    /// </summary>
    private bool MatchesRemoteSize(string errorCode)
    {
        if (ResourceLookup.GetString(29904) != errorCode)
            return false;

        HeaderFetchTask head = new HeaderFetchTask(context);
        if (!PageHandle.Execute(head))
            return false;

        return head.TotalBytes == TotalBytes;
    }
}

/// <summary>
/// Opens a new upload session for context.Key and parses its UploadId from the XML reply;
/// FileUploadJob copies UploadId and aclsApplied from it after Execute.
/// </summary>
public class XmlStatusRequest : TransferTask
{
    protected override void AssignStatus()
    {
        Status = String.Format(ResourceLookup.GetString(29861), context.SuffixedPath);
    }

    public XmlStatusRequest(StorageConnection connection)
        : base(connection)
    {
        AssignStatus();
    }

    public override bool Do()
    {
        if (!base.Do())
        {
            return false;
        }
        if (isStopped)
        {
            return true;
        }

        // ACL inheritance is switched on only for this request and turned off before returning.
        inheritParentAcls = true;

        AddQueryParameter(ResourceLookup.GetString(29825));
        ApplyUploadHeaders();
        SetHeader(ResourceLookup.GetString(27673), MimeTypes.GetMimeType(context.Key));
        SetContentDisposition(context.Key);

        using (WebResponse response = ValidateResponse(GetRequest(ResourceLookup.GetString(29849))))
        {
            using (Stream stream = response.GetResponseStream())
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver, the parser does not fetch external resources that the document
                // refers to.
                doc.XmlResolver = null;
                doc.Load(stream);
                // A missing root element throws, so the caller gets no UploadId.
                XmlNode root = doc[ResourceLookup.GetString(29842)];
                if (root != null)
                {
                    UploadId = root[ResourceLookup.GetString(29812)].InnerText;
                }
                else
                {
                    throw new Exception(ResourceLookup.GetString(29773));
                }
                stream.Close();
                stream.Dispose();
            }
            response.Close();
        }
        LogError(String.Format(ResourceLookup.GetString(29750), context.SuffixedPath));

        inheritParentAcls = false;
        return true;
    }
}
