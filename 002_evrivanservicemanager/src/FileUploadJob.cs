using System;
using System.Collections.Generic;
using System.Net;
using System.Xml;
using System.IO;

public class FilePartUpload : TransferTask
{
    private const long MaxObjectSize = 5368709120L;

    private FileStream fileStream;
    private long position;

    protected override void AssignStatus()
    {
        if (!IsComplete)
            Status = String.Format(ResourceLookup.GetString(29497), BucketName, context.SuffixedPath);
        else
            Status = String.Format(ResourceLookup.GetString(29442), Size, Offset, BucketName, context.SuffixedPath);
    }

    public FilePartUpload(StorageConnection owner, String localPath)
        : base(owner)
    {
        BucketName = localPath;
        try
        {
            BytesRemaining = PathUtil.GetFileSize(localPath);
        }
        catch
        {
        }
        AssignStatus();
    }

    public FilePartUpload(StorageConnection owner, String localPath, long pos, long length)
        : base(owner)
    {
        BucketName = localPath;
        this.position = pos;
        BytesRemaining = length;
        AssignStatus();
    }

    public override bool Do()
    {
        bool ok = base.Do();
        if (!ok)
        {
            return false;
        }
        if (isStopped)
        {
            return true;
        }

        inheritParentAcls = !IsComplete;
        if (!IsComplete)
        {
            BytesRemaining = PathUtil.GetFileSize(BucketName);
        }
        if (BytesRemaining >= MaxObjectSize)
        {
            ErrorCode = ResourceLookup.GetString(29437);
            ErrorMessage = ResourceLookup.GetString(29389);
            LogWarning(string.Format(ResourceLookup.GetString(29323), BucketName));
            return false;
        }

        if (-1 == BytesRemaining && !IsComplete)
        {
            BytesRemaining = this.fileStream.Length;
        }

        if (IsComplete)
        {
            AddQueryParameterValue(ResourceLookup.GetString(29273), Size.ToString());
            AddEncodedQueryParameter(ResourceLookup.GetString(29228), RemoteName, 1 == context.Account.SupportedSignatureVersion);
        }
        if (!IsComplete)
        {
            ResetState();
            ChunkSize(BucketName);
        }

        string remoteHash = ResourceLookup.GetString(32045);

        if (BytesRemaining > 0)
        {
            if (AppConfig.Current.VerifyMd5)
            {
                IsCancelled = true;
                try
                {
                    using (FileStream stream = PathUtil.OpenReadStream(BucketName))
                    {
                        stream.Position = this.position;
                        ContentDigest = ComputeMd5(stream, BytesRemaining);
                        stream.Close();
                        stream.Dispose();
                    }
                    if (ContentDigest == null || ContentDigest.Length != 16)
                        throw new Exception(ResourceLookup.GetString(29221));
                    if (!IsComplete && ContentDigest != null)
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
                    IsCancelled = false;
                }
            }
            if (isStopped)
                return true;

            if (1 == context.Account.SupportedSignatureVersion)
            {
                IsCancelled = true;
                try
                {
                    using (FileStream stream = PathUtil.OpenReadStream(BucketName))
                    {
                        stream.Position = this.position;
                        remoteHash = HexEncoder.ToHexString(ComputeSha256(stream, BytesRemaining));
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
                    IsCancelled = false;
                }
            }

            if (isStopped)
                return true;
        }

        try
        {
            if (!IsComplete)
            {
                SetHeader(ResourceLookup.GetString(27673), MimeTypes.GetMimeType(context.Key));
            }

            HttpWebRequest request = GetRequest(ResourceLookup.GetString(28993), remoteHash);
            request.Timeout = -1;
            request.ContentLength = BytesRemaining;
            using (FileStream stream = PathUtil.OpenReadStream(BucketName))
            {
                stream.Position = this.position;

                using (ByteSource po = new ByteSource(request.GetRequestStream(), (long)BufferSize))
                {
                    if (!IsComplete)
                    {
                        if (stream.CanSeek)
                        {
                            if (stream.Length != BytesRemaining)
                            {
                                throw new TransferBase.OperationException();
                            }
                        }
                    }
                    CopyStreams(stream, po);
                    po.Close();
                    po.Dispose();
                }
                stream.Close();
                stream.Dispose();
            }

            if (isStopped)
            {
                return true;
            }

            using (WebResponse response = ValidateResponse(request))
            {
                LocalPath = response.Headers[ResourceLookup.GetString(25030)];
                response.Close();
            }
        }
        catch (TransferBase.OperationException)
        {
            BytesRemaining = -1; // force another try
            ErrorCode = ResourceLookup.GetString(29437);
            ErrorMessage = ResourceLookup.GetString(30142);
            throw;
        }

        LogError(string.Format(ResourceLookup.GetString(30052), (IsComplete ? string.Format(ResourceLookup.GetString(30017), Size, Offset) : ""), BucketName, context.SuffixedPath));
        return true;
    }
}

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

    public ChunkReader(StorageConnection owner,
                             long from,
                             int howMany,
                             byte[] buffer,
                             DownloadSession session)
        : base(owner)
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
        bool ok = base.Do();
        if (!ok)
        {
            return false;
        }
        if (isStopped)
        {
            return true;
        }

        if (this.session == null)
        {
            // open a ranged GET from the position on; the session keeps its stream for the next sequential reads
            HttpWebRequest request = GetRequest(ResourceLookup.GetString(32500));
            request.AddRange(this.from);
            this.session = DownloadSession.Open(ValidateResponse(request).GetResponseStream(), BufferSize);
        }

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

            if (read <= 0 || this.bytesRead >= this.count)
                break;
        }

        return true;
    }
}

public class PartRegistry
{
    private long remaining;
    private SortedDictionary<long, string> entries = new SortedDictionary<long, string>();

    public PartRegistry(long bunchesNeeded)
    {
        lock (entries)
        {
            remaining = bunchesNeeded;
        }
    }

    public SortedDictionary<long, string> Entries
    {
        get { lock (entries) { return entries; } }
    }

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

    public bool ContainsOffset(long partNumber)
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

    public bool IsComplete
    {
        get { return this.remaining <= 0; }
    }
}

public class FileUploadJob : TransferTask
{
    protected override void AssignStatus()
    {
        Status = String.Format(ResourceLookup.GetString(29497), BucketName, context.SuffixedPath);
    }

    public FileUploadJob(StorageConnection owner, String localPath)
        : base(owner)
    {
        BucketName = localPath;
        try
        {
            this.BytesRemaining = new FileInfo(BucketName).Length;
        }
        catch (Exception ex)
        {
            LogWarning(ResourceLookup.GetString(29943) + ex.ToString());
        }
        AssignStatus();
    }

    public override bool Do()
    {
        bool ok = base.Do();
        if (!ok)
        {
            return false;
        }
        if (isStopped)
        {
            return true;
        }

        long bunchSize = PartSize;

        this.Offset = this.BytesRemaining / bunchSize;
        if (this.BytesRemaining % bunchSize > 0)
        {
            this.Offset++;
        }

        this.Owner = new PartRegistry(this.Offset);
        lock (Children)
            this.Children = new List<TransferTask>();

        if (string.IsNullOrEmpty(RemoteName))
        {
            XmlStatusRequest cbo = new XmlStatusRequest(context);
            cbo.Acl = Acl;
            cbo.BucketName = BucketName;
            if (!PageHandle.Execute(cbo))
            {
                ErrorCode = cbo.ErrorCode;
                ErrorMessage = cbo.ErrorMessage;
                return false;
            }

            RemoteName = cbo.RemoteName;
            aclsApplied = cbo.aclsApplied;
        }
        else
        {
            EntryListFetcher cpo = new EntryListFetcher(context, RemoteName);
            try
            {
                if (!PageHandle.Execute(cpo))
                {
                    if (MatchesRemoteSize(cpo.ErrorCode))
                        return true;

                    ErrorCode = cpo.ErrorCode;
                    ErrorMessage = cpo.ErrorMessage;
                    return false;
                }
            }
            catch (Exception ex)
            {
                LogWarning(ex.ToString());
                return MatchesRemoteSize(cpo.ErrorCode);
            }

            ChildBytes = 0;
            foreach (EntryListFetcher.ListEntry part in cpo.Completed)
            {
                lock (this.Owner)
                    this.Owner.TryAddEntry(this, part.Id, part.Name);
                ChildBytes += part.Size;
            }
        }

        for (int pageNumber = 1; pageNumber <= this.Offset; pageNumber++)
        {
            if (isStopped)
            {
                break;
            }

            if (this.Owner.ContainsOffset(pageNumber))
            {
                continue;
            }

            long pageStart = (pageNumber - 1) * bunchSize;
            long pageFileLen = (pageNumber == this.Offset) ?
                (this.BytesRemaining - (pageNumber - 1) * bunchSize) : bunchSize;

            FilePartUpload tCurrentPage = new FilePartUpload(context, BucketName, pageStart, pageFileLen);
            tCurrentPage.Size = pageNumber;
            tCurrentPage.RemoteName = RemoteName;
            tCurrentPage.Offset = this.Offset;
            ((StorageRequest)tCurrentPage).Completed += new StorageRequest.TaskHandler(OnChildFinished);

            CodeTable.Scheduler.Pending.Enqueue(tCurrentPage);

            lock (Children)
                Children.Add(tCurrentPage);
        }

        if (this.Owner.IsComplete)
            return Reset();

        return true;
    }

    public override void Finally()
    {
        base.Finally();
        this.State = TransferTask.JobStatus.Done;
    }

    private bool MatchesRemoteSize(string errorCode)
    {
        if (ResourceLookup.GetString(29904) != errorCode)
            return false;

        HeaderFetchTask head = new HeaderFetchTask(context);
        if (!PageHandle.Execute(head))
            return false;

        return head.BytesRemaining == BytesRemaining;
    }
}

public class XmlStatusRequest : TransferTask
{
    protected override void AssignStatus()
    {
        Status = String.Format(ResourceLookup.GetString(29861), context.SuffixedPath);
    }

    public XmlStatusRequest(StorageConnection owner)
        : base(owner)
    {
        AssignStatus();
    }

    public override bool Do()
    {
        bool ok = base.Do();
        if (!ok)
        {
            return false;
        }
        if (isStopped)
        {
            return true;
        }

        inheritParentAcls = true;

        AddQueryParameter(ResourceLookup.GetString(29825));
        ResetState();
        SetHeader(ResourceLookup.GetString(27673), MimeTypes.GetMimeType(context.Key));
        ChunkSize(context.Key);

        using (WebResponse response = ValidateResponse(GetRequest(ResourceLookup.GetString(29849))))
        {
            using (Stream stream = response.GetResponseStream())
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(stream);
                XmlNode root = doc[ResourceLookup.GetString(29842)];
                if (root != null)
                {
                    RemoteName = root[ResourceLookup.GetString(29812)].InnerText;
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
