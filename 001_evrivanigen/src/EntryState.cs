/*
 * Tracks an upload made of parts. OnChildFinished records the Length and Label of each finished
 * child request in the owner object under a lock. Once owner reports IsComplete, CompleteUpload
 * sends a BitOps request with the upload id from owner, sets DoneState and raises Completed.
 * Headers come from S3Options and from stored entries whose patterns match the job's name and
 * path.
 */
using System;
using System.Collections.Generic;

public abstract class EntryState : TransferJob
{
    /// <summary>
    /// Finished state: OnChildFinished ignores requests in any other state, and CompleteUpload sets
    /// this state.
    /// </summary>
    private const int DoneState = 5;

    protected bool isActive;
    public long childBytes;
    public string fileName;
    public long Length;
    public long Position;
    /// <summary>
    /// Collects finished parts; OnChildFinished locks on it so that adding a part and checking
    /// IsComplete happen together.
    /// </summary>
    protected Offsets owner;
    protected List<EntryState> children = new List<EntryState>();

    public event TaskCompletedHandler Completed;

    protected EntryState(StorageAccount account) : base(account)
    {
    }

    protected void SetFileNameHeader(string path)
    {
        string extension = FileSystemHelper.GetExtension(path);
        // Only these two extensions, in any letter case, get the file-name header.
        if (!extension.Equals(".extension1", StringComparison.InvariantCultureIgnoreCase)
            && !extension.Equals(".extension2", StringComparison.InvariantCultureIgnoreCase))
        {
            return;
        }
        string name = FileSystemHelper.GetFileName(path);
        if (string.IsNullOrEmpty(name))
        {
            WarnWithStatus("The file name could not be determined.");
            return;
        }
        SetHeader("<header>", string.Format("{0}", UrlBuilder.UrlEncode(name)));
    }

    protected void ApplyUploadHeaders()
    {
        try
        {
            if (Context.Details != null && Context.Details as S3Options != null)
            {
                S3Options options = Context.Details as S3Options;
                if (options.StorageClass != 0)
                {
                    SetHeader("<acl-header>", AclPermissionConverter.ToName(options.StorageClass));
                }
                if ((Context.Details as S3Options).ServerSideEncryption)
                {
                    SetHeader("<encryption-header>", "<encryption-value>");
                }
            }
            PageEntry[] entries = EntryStorage.Load();
            for (int i = 0; i < entries.Length; i++)
            {
                PageEntry entry = entries[i];
                // Patterns and values are lowercased, so matching ignores case; every matching
                // entry applies its header, in the order Load returns them.
                if (new LiteralRegex(entry.NamePattern.ToLower()).IsMatch(Context.Name.ToLower())
                    && new LiteralRegex(entry.PathPattern.ToLower()).IsMatch(Context.Path.ToLower()))
                {
                    ApplyHeader(entry.Info);
                }
            }
        }
        catch (Exception ex)
        {
            // Errors are only logged, so the upload continues with the headers set before the
            // failure.
            Logger.Instance.Warning("Failed to apply headers: " + ex.ToString());
        }
    }

    public long PartSize
    {
        get
        {
            // MaxFileSize is kept while the object needs fewer than 10000 parts of that size;
            // otherwise parts are 536870912 bytes (512 MiB). With 100 MiB parts, 10 GiB gives 102
            // parts and keeps 100 MiB, while 2 TiB gives 20971 parts and gets 512 MiB.
            long parts = BytesTotal / ServerSettings.Instance.MaxFileSize.Value;
            if (parts < 10000L)
            {
                return ServerSettings.Instance.MaxFileSize.Value;
            }
            return 536870912L;
        }
    }

    public bool HasSource
    {
        get
        {
            return !string.IsNullOrEmpty(fileName) && Length > 0L;
        }
    }

    public EntryState[] Children
    {
        get
        {
            lock (children)
            {
                return children.ToArray();
            }
        }
    }

    protected void OnChildFinished(S3RequestBase request)
    {
        if (request.State != DoneState)
        {
            return;
        }
        request.BytesSent = 0L;
        childBytes += request.BytesTotal;
        EntryState entry = request as EntryState;
        // Only a call that finds the set complete goes on to CompleteUpload, which runs outside
        // the lock.
        lock (owner)
        {
            owner.Add(this, entry.Length, entry.Label);
            if (!owner.IsComplete)
            {
                return;
            }
        }
        CompleteUpload();
    }

    protected bool CompleteUpload()
    {
        BitOps request = new BitOps(Context, fileName, owner.UploadId);
        ((S3RequestBase)request).Acl = base.Acl;
        request.inheritAclsEnabled = true;
        request.parentAclsFound = false;
        request.aclsApplied = aclsApplied;
        if (!OperationHelper.Execute(request))
        {
            ErrorCode = request.ErrorCode;
            ErrorMessage = request.ErrorMessage;
            return false;
        }
        // DoneState is set before Completed fires, so handlers and any parent's OnChildFinished
        // see this job as finished.
        State = DoneState;
        if (Completed != null)
        {
            Completed(this);
        }
        return true;
    }

    public override void Stop()
    {
        base.Stop();
        BytesPerSecond = 0L;
        lock (children)
        {
            foreach (EntryState child in children)
            {
                child.Stop();
                child.BytesPerSecond = 0L;
            }
        }
    }
}
