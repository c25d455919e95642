/*
 * Splits TotalBytes into 512 MiB parts and fills in every part not yet present in Parts. With no
 * UploadId, it first runs an XmlStatusRequest to obtain one. With an existing UploadId, it
 * registers the parts already listed by EntryListFetcher so they are skipped. Each missing part
 * becomes a PageFetchTask, enqueued on one shared PageHandle and tracked in Children. Do then
 * polls until Parts reports complete or the task is stopped. Finally shuts that handle down.
 */
using System.Collections.Generic;
using System.Threading;

public class PagedSyncTask : TransferTask {
    protected override void AssignStatus() {

    }

    private StorageConnection source;
    private SortedDictionary<string, string> headers;
    private PageHandle pageHandle;
    private object handleLock = new object();

    /// <summary>
    /// The count is capped at 50. The lock ensures only one handle is created. Later calls change
    /// its MaxConcurrency instead, so Finally's call with 0 sets it to 0, or creates a handle if
    /// none exists, before shutting it down.
    /// </summary>
    private PageHandle GetPageHandle(long count) {
        if(count > 50)
            count = 50;

        lock(handleLock)
        {
            if(pageHandle == null)
                pageHandle = new PageHandle(count);
            else
                pageHandle.MaxConcurrency = count;

            return pageHandle;
        }
    }

    public PagedSyncTask(StorageConnection connection, StorageConnection source, long size, SortedDictionary<string, string> headers) : base(connection) {
        this.source = source;
        AssignStatus();
        TotalBytes = size;
        this.headers = headers;
    }

    public override bool Do() {
        if(base.Do() == false)
            return false;

        if(this.isStopped == true)
            return true;

        long partSize = 1024 * 1024 * 512;

        // For example, 1,288,490,189 bytes gives 2 full parts. The remainder is above zero, so
        // PartCount becomes 3. A size of 0 gives 0 parts and no tasks.
        this.PartCount  = TotalBytes / partSize;

        if(TotalBytes % partSize > 0)
            this.PartCount++;

        this.Parts = new PartRegistry(this.PartCount);

        lock(this.Children)
            this.Children = new List<TransferTask>();

        if(string.IsNullOrEmpty(UploadId))
        {
            XmlStatusRequest request = new XmlStatusRequest(context);
            
            request.Acl = Acl;

            if (this.headers != null)
                request.headerStore = this.headers;

            if(PageHandle.Execute(request) == false)
            {
                ErrorCode = request.ErrorCode;
                ErrorMessage = request.ErrorMessage;
                return false;
            }

            UploadId        = request.UploadId;
            aclsApplied     = request.aclsApplied;
        }
        else
        {
            EntryListFetcher fetcher = new EntryListFetcher(context, UploadId);

            if(PageHandle.Execute(fetcher) == false)
            {
                ErrorCode = fetcher.ErrorCode;
                ErrorMessage = fetcher.ErrorMessage;
                return false;
            }

            // Registering existing entries under the lock makes ContainsPart true for them, so the
            // loop below enqueues only missing parts.
            foreach(EntryListFetcher.ListEntry entry in fetcher.ListedParts)
                lock(this.Parts)
                    this.Parts.TryAddEntry(this, entry.PartNumber, entry.ETag);
        }

        for(int part = 1; part <= this.PartCount; part++)
        {
            if (this.isStopped == true)
                break;
            
            if(this.Parts.ContainsPart(part) == false)
            {
                // Continuing the 3-part example, part 3 starts at 1,073,741,824. Its end is
                // TotalBytes, which the decrement turns into the inclusive 1,288,490,188.
                long startByte       = (part - 1) * partSize;
                long endByte         = part == this.PartCount ? TotalBytes : part * partSize;

                endByte--;
                
                PageFetchTask task   = new PageFetchTask(context, startByte, endByte, part, this.PartCount, source);
            
                task.UploadId        = UploadId;

                ((StorageRequest)task).Completed += OnChildFinished;

                this.GetPageHandle(this.PartCount).Enqueue(task);

                lock(this.Children)
                    this.Children.Add(task);
            }
        }

        // Polls every 100 ms. It returns true both when all parts are complete and when the task
        // was stopped.
        while(this.Parts.IsComplete == false && this.isStopped == false)
            Thread.Sleep(100);
        
        return true;
    }

    public override void Finally() {
        base.Finally();

        this.GetPageHandle(0).Shutdown();
    }
}
