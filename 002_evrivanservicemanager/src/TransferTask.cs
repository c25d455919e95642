/*
 * Extends the transfer base for multipart uploads: a parent task holds an upload id, a registry of
 * finished parts and a list of child part tasks. When a child finishes, OnChildFinished credits
 * its size, records its part number and ETag in the registry under a lock, and once the registry
 * is complete runs CompleteUpload. That runs a ConfigUploader with the part entries and ACL
 * settings, marks the task Done and raises Completed. Upload headers come from S3 options and from
 * config entries whose wildcards match the context name and key, and Stop is passed down to every
 * child.
 */
using System;
using System.Collections.Generic;
using System.Text;

public abstract class TransferTask : TransferBase {

    #region VARIABLES
    protected bool IsHashing;
    /// <summary>
    /// Sum of TotalBytes of children that finished in the Done state.
    /// </summary>
    public long ChildBytes;
    public string UploadId;
    public long PartNumber;
    public long PartCount;
    /// <summary>
    /// OnChildFinished locks on this, so it must be set before any child finishes.
    /// </summary>
    protected PartRegistry Parts;
    protected List<TransferTask> Children = new List<TransferTask>();
    #endregion

    protected TransferTask(StorageConnection connection) : base(connection) {
    }

    /// <summary>
    /// Hides the base event; only CompleteUpload raises this one, and handlers attached through a
    /// StorageRequest-typed reference subscribe to the base event instead.
    /// </summary>
    public new event TaskHandler Completed;

    public static class JobStatus {
        public const int Done = 5;
    }

    #region FUNCTIONS

    /// <summary>
    /// Sets the header only for the two extensions looked up here; an empty file name logs a
    /// warning and sets nothing, otherwise the name is URL-encoded into the formatted value.
    /// </summary>
    protected void SetContentDisposition(string path) {
        string extension = PathUtil.GetFileExtension(path);

        if (!extension.Equals(ResourceLookup.GetString(28720), StringComparison.InvariantCultureIgnoreCase)
            && !extension.Equals(ResourceLookup.GetString(28685), StringComparison.InvariantCultureIgnoreCase))
            return;

        string fileName = PathUtil.GetFileName(path);

        if (string.IsNullOrEmpty(fileName)) {
            WarnWithStatus(ResourceLookup.GetString(28678));
            return;
        }

        SetHeader(ResourceLookup.GetString(27797), string.Format(ResourceLookup.GetString(29682), UrlBuilder.UrlEncode(fileName)));
    }

    /// <summary>
    /// Any exception is logged as a warning and swallowed. A StorageClass of 0 adds no header;
    /// config entries are matched case-insensitively by lowercasing both sides, and each matching
    /// entry adds its header.
    /// </summary>
    protected void ApplyUploadHeaders() {
        try {
            if (context.Extras != null && context.Extras as S3Options != null) {
                S3Options options = context.Extras as S3Options;

                if (options.StorageClass != 0)
                    SetHeader(ResourceLookup.GetString(27733), ObjectPermissionConverter.ToStorageClassName(options.StorageClass));

                if (options.ServerSideEncryption)
                    SetHeader(ResourceLookup.GetString(28650), ResourceLookup.GetString(28623));
            }

            ConfigEntry[] items = ConfigStore.Load();

            for (int i = 0; i < items.Length; i++)
            {
                ConfigEntry item = items[i];

                if (!new WildcardRegex(item.NamePattern.ToLower()).IsMatch(context.Name.ToLower()))
                    continue;

                if (!new WildcardRegex(item.KeyPattern.ToLower()).IsMatch(context.Key.ToLower()))
                    continue;

                AddHeaderPair(item.HeaderEntry);
            }
        } catch (Exception ex) {
            FileLogger.Instance.Warn(ResourceLookup.GetString(29657) + ex.ToString());
        }
    }

    /// <summary>
    /// With PartSize 5,242,880, a 107,374,182,400-byte file gives 20480 parts, which is at least
    /// 10000, so 536870912 is returned instead.
    /// </summary>
    public long PartSize {
        get {
            long parts = TotalBytes / global::AppConfig.Current.PartSize;

            if (parts < 10000)
                return global::AppConfig.Current.PartSize;

            return 536870912;
        }
    }

    public bool IsPart {
        // Needs both an upload id and a positive part number.
        get { return !string.IsNullOrEmpty(UploadId) && PartNumber > 0; }
    }

    public TransferTask[] ChildrenSnapshot {
        get {
            // Copies under the lock so callers can iterate without holding it.
            lock (Children) {
                return Children.ToArray();
            }
        }
    }

    protected void OnChildFinished(StorageRequest request) {
        // Children that end in any state other than Done are ignored.
        if (request.State != JobStatus.Done)
            return;

        // Moves the child's progress into ChildBytes by zeroing its BytesTransferred and adding
        // its TotalBytes.
        request.BytesTransferred = 0;
        ChildBytes += request.TotalBytes;

        TransferTask child = request as TransferTask;

        lock (Parts) {
            Parts.TryAddEntry(this, child.PartNumber, child.ETag);

            // Returns while still holding the lock; CompleteUpload runs only after the lock is
            // released.
            if (!Parts.IsComplete)
                return;
        }

        CompleteUpload();
    }

    /// <summary>
    /// On failure the uploader's error is copied onto this task and false is returned, leaving
    /// State unchanged.
    /// </summary>
    protected bool CompleteUpload() {
        ConfigUploader uploader = new ConfigUploader(context, UploadId, Parts.Entries);
        uploader.Acl = Acl;
        uploader.inheritParentAcls = true;
        uploader.parentAclsObtained = false;
        uploader.aclsApplied = aclsApplied;

        if (!PageHandle.Execute(uploader)) {
            ErrorCode = uploader.ErrorCode;
            ErrorMessage = uploader.ErrorMessage;
            return false;
        }

        State = JobStatus.Done;

        if (Completed != null)
            Completed(this);

        return true;
    }

    /// <summary>
    /// Zeroes this task's speed, then stops each child and zeroes its speed while holding the
    /// Children lock.
    /// </summary>
    public override void Stop() {
        base.Stop();
        BytesPerSecond = 0;

        lock (Children) {
            foreach (TransferTask child in Children) {
                child.Stop();
                child.BytesPerSecond = 0;
            }
        }
    }
    #endregion
}
