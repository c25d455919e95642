using System.Collections.Generic;
using System.Threading;

public class PagedSyncTask : TransferTask {
    protected override void AssignStatus() {

    }

    private StorageConnection source;
    private SortedDictionary<string, string> headers;
    private PageHandle pageHandle;
    private object handleLock = new object();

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
        BytesRemaining = size;
        this.headers = headers;
    }

    public override bool Do() {
        if(base.Do() == false)
            return false;

        if(this.isStopped == true)
            return true;

        long partSize = 1024 * 1024 * 512;

        this.Offset  = BytesRemaining / partSize;

        if(BytesRemaining % partSize > 0)
            this.Offset++;

        this.Owner = new PartRegistry(this.Offset);

        lock(this.Children)
            this.Children = new List<TransferTask>();

        if(string.IsNullOrEmpty(RemoteName))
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

            RemoteName      = request.RemoteName;
            aclsApplied     = request.aclsApplied;
        }
        else
        {
            EntryListFetcher fetcher = new EntryListFetcher(context, RemoteName);

            if(PageHandle.Execute(fetcher) == false)
            {
                ErrorCode = fetcher.ErrorCode;
                ErrorMessage = fetcher.ErrorMessage;
                return false;
            }

            foreach(EntryListFetcher.ListEntry entry in fetcher.Completed)
                lock(this.Owner)
                    this.Owner.TryAddEntry(this, entry.Id, entry.Name);
        }

        for(int part = 1; part <= this.Offset; part++)
        {
            if (this.isStopped == true)
                break;
            
            if(this.Owner.ContainsOffset(part) == false)
            {
                long startByte       = (part - 1) * partSize;
                long endByte         = part == this.Offset ? BytesRemaining : part * partSize;

                endByte--;
                
                PageFetchTask task   = new PageFetchTask(context, startByte, endByte, part, this.Offset, source);
            
                task.RemoteName      = RemoteName;

                ((StorageRequest)task).Completed += OnChildFinished;

                this.GetPageHandle(this.Offset).Enqueue(task);

                lock(this.Children)
                    this.Children.Add(task);
            }
        }

        while(this.Owner.IsComplete == false && this.isStopped == false)
            Thread.Sleep(100);
        
        return true;
    }

    public override void Finally() {
        base.Finally();

        this.GetPageHandle(0).Shutdown();
    }
}
