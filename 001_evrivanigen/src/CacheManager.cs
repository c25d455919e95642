using System;
using System.Collections.Generic;
using System.Threading;

public class CacheManager
{
    public delegate void ItemHandler(CacheFile info);

    public event ItemHandler ItemChanged;

    private Thread monitorThread;
    private string storePath;
    public ItemFileStore Store;
    private List<CacheFile> items = new List<CacheFile>();

    public CacheManager(string path)
    {
        storePath = path;
        Store = new ItemFileStore(storePath);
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

    public CacheFile FindItem(StorageConnection account)
    {
        lock (items)
        {
            foreach (CacheFile item in items)
            {
                if (item.Request == account)
                    return item;
            }
            return null;
        }
    }

    private void DropItem(CacheFile item)
    {
        if (item == null)
            return;
        if (item.HasNode && !item.IsFile && ItemChanged != null)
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
            CacheFile item = new CacheFile(record.Identity, record.Name, 128u);
            item.IsBusy = true;
            item.Name = record.Status;
            item.Label = record.Note;
            item.Entry = record.Payload;
            AddItem(item);
        }
    }

    public void RemoveByKey(StorageConnection account)
    {
        RemoveItem(FindItem(account));
    }

    public void RemoveItem(CacheFile item)
    {
        if (item == null)
            return;
        if (item.HasNode)
        {
            TransferTask state = item.Node;
            state.Stop();
            if (!string.IsNullOrEmpty(item.Node.RemoteName))
            {
                PageHandle.Execute(new ConnectionProbe(item.Request, item.Node.RemoteName));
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
                if (item.HasNode)
                {
                    item.Node.Stop();
                }
                Store.SaveItem(item);
            }
        }
    }

    public void CheckEnabled()
    {
        List<CacheFile> pending = new List<CacheFile>();
        lock (items)
        {
            foreach (CacheFile item in items)
            {
                if (item.HasNode)
                {
                    int state = ((StorageRequest)item.Node).State;
                    if (state == 7 || state == 6)
                    {
                        pending.Add(item);
                    }
                }
            }
        }
        foreach (CacheFile item in pending)
        {
            ((StorageRequest)item.Node).Reset();
            CodeTable.Scheduler.Pending.Enqueue(item.Node);
        }
    }

    public void CopyItems()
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

    public void RetireAll()
    {
        List<CacheFile> failed = new List<CacheFile>();
        lock (items)
        {
            foreach (CacheFile item in items)
            {
                if (item.HasNode && ((StorageRequest)item.Node).State == 6)
                {
                    failed.Add(item);
                }
            }
        }
        foreach (CacheFile item in failed)
        {
            item.Node = null;
            DropItem(item);
            AddItem(item);
        }
    }

    public void Restart()
    {
        List<CacheFile> failed = new List<CacheFile>();
        lock (items)
        {
            foreach (CacheFile item in items)
            {
                if (item.HasNode && ((StorageRequest)item.Node).State == 6)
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
                        if (!item.IsBusy)
                            continue;
                        if (item.HasNode)
                        {
                            try
                            {
                                if (item.Node is FileUploadJob && item.Node.ChildrenSnapshot != null)
                                {
                                    item.Node.BytesDone = 0L;
                                    item.Node.BytesTotal = ((FileUploadJob)item.Node).ChildBytes;
                                    TransferTask[] children = item.Node.ChildrenSnapshot;
                                    for (int i = 0; i < children.Length; i++)
                                    {
                                        FilePartUpload child = (FilePartUpload)children[i];
                                        item.Node.BytesTotal += child.BytesTotal;
                                        item.Node.BytesDone += child.BytesDone;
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
                                item.Node = new FileUploadJob(item.Request, item.FilePath);
                                item.Node.RemoteName = item.Name;
                                item.Node.Completed += new StorageRequest.TaskHandler(OnTaskCompleted);
                            }
                            else
                            {
                                item.Node = new FilePartUpload(item.Request, item.FilePath);
                                ((StorageRequest)item.Node).Completed += new StorageRequest.TaskHandler(OnTaskCompleted);
                            }
                            CodeTable.Scheduler.Pending.Enqueue(item.Node);
                            Store.SaveItem(item);
                        }
                        catch (Exception ex)
                        {
                            FileLogger.Instance.Error(StringTable.Get(50269) + ex.ToString());
                        }
                    }
                }
                RemoteLogger.LogLines(storePath, Store.ReadAllItemTexts());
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
            (task as TransferBase).BytesDone = 0L;
            Store.SaveItem(item);
            return;
        }
        DropItem(item);
        item.Release();
    }
}
