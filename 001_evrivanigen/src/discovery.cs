using System;
using System.Collections.Generic;
using System.Threading;

public class ItemManager
{
    public delegate void ItemEventHandler(CacheFile info);

    public event ItemEventHandler ItemChanged;

    private Thread monitorThread;
    private string storePath;
    public FileBackedStore Store;
    private List<CacheFile> items = new List<CacheFile>();

    public ItemManager(string path)
    {
        storePath = path;
        Store = new FileBackedStore(storePath);
        try
        {
            Load();
        }
        catch (Exception e)
        {
            Logger.Instance.Warning(StringTable.a(50398));
            ErrorReporter.WriteErrorReport(e);
        }
        try
        {
            monitorThread = new Thread(MonitorLoop);
            monitorThread.IsBackground = true;
            monitorThread.Start();
        }
        catch (Exception ex)
        {
            Logger.Instance.Error(StringTable.a(50419));
            ErrorReporter.WriteErrorReport(ex);
        }
    }

    public void Add(CacheFile item)
    {
        if (item == null)
            throw new ArgumentNullException(StringTable.a(50322));
        lock (items)
        {
            items.Add(item);
        }
        Store.Save(item);
    }

    public CacheFile Find(StorageAccount account)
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

    private void RemoveItem(CacheFile item)
    {
        if (item == null)
            return;
        if (item.HasStatus && !item.IsFailed && ItemChanged != null)
        {
            ItemChanged(item);
        }
        lock (items)
        {
            items.Remove(item);
        }
        Store.Remove(item);
    }

    public void Load()
    {
        SavedState[] records = Store.LoadAll();
        for (int i = 0; i < records.Length; i++)
        {
            SavedState record = records[i];
            CacheFile item = new CacheFile(record.Identity, record.Title, 128u);
            item.IsFrozen = true;
            item.Identity = record.Status;
            item.Label = record.Note;
            item.Entry = record.Payload;
            Add(item);
        }
    }

    public void Remove(StorageAccount account)
    {
        Deactivate(Find(account));
    }

    public void Deactivate(CacheFile item)
    {
        if (item == null)
            return;
        if (item.HasStatus)
        {
            EntryState state = item.State;
            state.Stop();
            if (!string.IsNullOrEmpty(item.State.fileName))
            {
                OperationHelper.c(new ConstantProvider(item.Request, item.State.fileName));
            }
        }
        item.RemoveFile();
        RemoveItem(item);
    }

    public void StopAll()
    {
        lock (items)
        {
            foreach (CacheFile item in items)
            {
                if (item.HasStatus)
                {
                    item.State.Stop();
                }
                Store.Save(item);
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
                if (item.HasStatus)
                {
                    int state = ((S3RequestBase)item.State).State;
                    if (state == 7 || state == 6)
                    {
                        pending.Add(item);
                    }
                }
            }
        }
        foreach (CacheFile item in pending)
        {
            ((S3RequestBase)item.State).ResetState();
            w.a.j_.g(item.State);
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
                Deactivate(copy[i]);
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
                if (item.HasStatus && ((S3RequestBase)item.State).State == 6)
                {
                    failed.Add(item);
                }
            }
        }
        foreach (CacheFile item in failed)
        {
            item.State = null;
            RemoveItem(item);
            Add(item);
        }
    }

    public void Restart()
    {
        List<CacheFile> failed = new List<CacheFile>();
        lock (items)
        {
            foreach (CacheFile item in items)
            {
                if (item.HasStatus && ((S3RequestBase)item.State).State == 6)
                {
                    failed.Add(item);
                }
            }
        }
        foreach (CacheFile item in failed)
        {
            Deactivate(item);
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
                        if (Environment.TickCount - item.LastActivity < 3000)
                            continue;
                        if (!item.IsFrozen)
                            continue;
                        if (item.HasStatus)
                        {
                            try
                            {
                                if (item.State is RemoteTask && item.State.Children != null)
                                {
                                    item.State.BytesReceived = 0L;
                                    item.State.BytesSent = ((RemoteTask)item.State).bytesTotal;
                                    EntryState[] children = item.State.Children;
                                    for (int i = 0; i < children.Length; i++)
                                    {
                                        LocalTask child = (LocalTask)children[i];
                                        item.State.BytesSent += child.BytesSent;
                                        item.State.BytesReceived += child.BytesReceived;
                                    }
                                }
                                Store.Save(item);
                            }
                            catch (Exception e)
                            {
                                Logger.Instance.Error(StringTable.a(50355) + e.ToString());
                            }
                            continue;
                        }
                        try
                        {
                            if (item.IsWithinLimit)
                            {
                                item.State = new RemoteTask(item.Request, item.FilePath);
                                item.State.fileName = item.Identity;
                                item.State.Items += new S3RequestBase.TaskCompletedHandler(OnTaskCompleted);
                            }
                            else
                            {
                                item.State = new LocalTask(item.Request, item.FilePath);
                                ((S3RequestBase)item.State).Items += new S3RequestBase.TaskCompletedHandler(OnTaskCompleted);
                            }
                            w.a.j_.g(item.State);
                            Store.Save(item);
                        }
                        catch (Exception ex)
                        {
                            Logger.Instance.Error(StringTable.a(50269) + ex.ToString());
                        }
                    }
                }
                cg.p(storePath, Store.ReadAllContents());
            }
            catch (Exception e)
            {
                ErrorReporter.WriteErrorReport(e);
            }
        }
    }

    private void OnTaskCompleted(S3RequestBase task)
    {
        CacheFile item = Find(task.Context);
        if (item == null)
            return;
        if (task.State == 6 || task.State == 7)
        {
            (task as TransferJob).BytesReceived = 0L;
            Store.Save(item);
            return;
        }
        RemoveItem(item);
        item.Reset();
    }
}
