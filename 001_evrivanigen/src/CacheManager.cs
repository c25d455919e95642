using System;
using System.Collections.Generic;
using System.Threading;

public class CacheManager
{
    public delegate void ItemHandler(CacheFile info);

    public event ItemHandler ItemChanged;

    private Thread monitorThread;
    private string accountId;
    public ItemFileStore Store;
    private List<CacheFile> items = new List<CacheFile>();

    public CacheManager(string id)
    {
        accountId = id;
        Store = new ItemFileStore(accountId);
        try
        {
            Load();
        }
        catch (Exception e)
        {
            FileLogger.Instance.Warn(StringTable.Get(50398));
            CrashReporter.WriteCrashReport(e);
        }
        try
        {
            monitorThread = new Thread(MonitorLoop);
            monitorThread.IsBackground = true;
            monitorThread.Start();
        }
        catch (Exception ex)
        {
            FileLogger.Instance.Error(StringTable.Get(50419));
            CrashReporter.WriteCrashReport(ex);
        }
    }

    public void AddItem(CacheFile item)
    {
        if (item == null)
            throw new ArgumentNullException(StringTable.Get(50322));
        lock (items)
        {
            items.Add(item);
        }
        Store.SaveItem(item);
    }

    public CacheFile FindItem(StorageConnection connection)
    {
        lock (items)
        {
            foreach (CacheFile item in items)
            {
                if (item.Request == connection)
                    return item;
            }
            return null;
        }
    }

    private void DropItem(CacheFile item)
    {
        if (item == null)
            return;
        if (item.HasUpload && !item.IsQueued && ItemChanged != null)
        {
            ItemChanged(item);
        }
        lock (items)
        {
            items.Remove(item);
        }
        Store.RemoveItem(item);
    }

    public void Load()
    {
        StoredEntry[] records = Store.LoadItems();
        for (int i = 0; i < records.Length; i++)
        {
            StoredEntry record = records[i];
            CacheFile item = new CacheFile(record.Identity, record.LocalPath, 128u);
            item.IsModified = true;
            item.UploadId = record.UploadId;
            item.Label = record.Label;
            item.Entry = record.Entry;
            AddItem(item);
        }
    }

    public void RemoveByKey(StorageConnection connection)
    {
        RemoveItem(FindItem(connection));
    }

    public void RemoveItem(CacheFile item)
    {
        if (item == null)
            return;
        if (item.HasUpload)
        {
            item.Upload.Stop();
            if (!string.IsNullOrEmpty(item.Upload.UploadId))
            {
                PageHandle.Execute(new ConnectionProbe(item.Request, item.Upload.UploadId));
            }
        }
        item.DeleteFile();
        DropItem(item);
    }

    public void StopAll()
    {
        lock (items)
        {
            foreach (CacheFile item in items)
            {
                if (item.HasUpload)
                {
                    item.Upload.Stop();
                }
                Store.SaveItem(item);
            }
        }
    }

    public void ResumeAll()
    {
        List<CacheFile> pending = new List<CacheFile>();
        lock (items)
        {
            foreach (CacheFile item in items)
            {
                if (item.HasUpload)
                {
                    int state = item.Upload.State;
                    if (state == 7 || state == 6)
                    {
                        pending.Add(item);
                    }
                }
            }
        }
        foreach (CacheFile item in pending)
        {
            ((StorageRequest)item.Upload).Reset();
            CodeTable.Scheduler.Pending.Enqueue(item.Upload);
        }
    }

    public void RemoveAll()
    {
        lock (items)
        {
            CacheFile[] copy = new CacheFile[items.Count];
            items.CopyTo(copy);
            for (int i = 0; i < copy.Length; i++)
            {
                RemoveItem(copy[i]);
            }
        }
    }

    public void RetryFailed()
    {
        List<CacheFile> failed = new List<CacheFile>();
        lock (items)
        {
            foreach (CacheFile item in items)
            {
                if (item.HasUpload && item.Upload.State == 6)
                {
                    failed.Add(item);
                }
            }
        }
        foreach (CacheFile item in failed)
        {
            item.Upload = null;
            DropItem(item);
            AddItem(item);
        }
    }

    public void RemoveFailed()
    {
        List<CacheFile> failed = new List<CacheFile>();
        lock (items)
        {
            foreach (CacheFile item in items)
            {
                if (item.HasUpload && item.Upload.State == 6)
                {
                    failed.Add(item);
                }
            }
        }
        foreach (CacheFile item in failed)
        {
            RemoveItem(item);
        }
    }

    private void MonitorLoop()
    {
        while (true)
        {
            Thread.Sleep(1000);
            try
            {
                lock (items)
                {
                    foreach (CacheFile item in items)
                    {
                        if (Environment.TickCount - item.LastAccessTick < 3000)
                            continue;
                        if (!item.IsModified)
                            continue;
                        if (item.HasUpload)
                        {
                            try
                            {
                                if (item.Upload is FileUploadJob && item.Upload.ChildrenSnapshot != null)
                                {
                                    item.Upload.BytesPerSecond = 0L;
                                    item.Upload.BytesTransferred = item.Upload.ChildBytes;
                                    TransferTask[] children = item.Upload.ChildrenSnapshot;
                                    for (int i = 0; i < children.Length; i++)
                                    {
                                        FilePartUpload child = (FilePartUpload)children[i];
                                        item.Upload.BytesTransferred += child.BytesTransferred;
                                        item.Upload.BytesPerSecond += child.BytesPerSecond;
                                    }
                                }
                                Store.SaveItem(item);
                            }
                            catch (Exception e)
                            {
                                FileLogger.Instance.Error(StringTable.Get(50355) + e.ToString());
                            }
                            continue;
                        }
                        try
                        {
                            if (item.ExceedsLimit)
                            {
                                item.Upload = new FileUploadJob(item.Request, item.FilePath);
                                item.Upload.UploadId = item.UploadId;
                                item.Upload.Completed += new StorageRequest.TaskHandler(OnTaskCompleted);
                            }
                            else
                            {
                                item.Upload = new FilePartUpload(item.Request, item.FilePath);
                                ((StorageRequest)item.Upload).Completed += new StorageRequest.TaskHandler(OnTaskCompleted);
                            }
                            CodeTable.Scheduler.Pending.Enqueue(item.Upload);
                            Store.SaveItem(item);
                        }
                        catch (Exception ex)
                        {
                            FileLogger.Instance.Error(StringTable.Get(50269) + ex.ToString());
                        }
                    }
                }
                RemoteLogger.SendUploadList(accountId, Store.ReadAllItemTexts());
            }
            catch (Exception e)
            {
                CrashReporter.WriteCrashReport(e);
            }
        }
    }

    private void OnTaskCompleted(StorageRequest task)
    {
        CacheFile item = FindItem(task.context);
        if (item == null)
            return;
        if (task.State == 6 || task.State == 7)
        {
            task.BytesPerSecond = 0L;
            Store.SaveItem(item);
            return;
        }
        DropItem(item);
        item.Release();
    }
}
