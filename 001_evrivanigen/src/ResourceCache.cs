using System;
using System.Collections.Generic;

public class ResourceCache
{
    #region Variables

    public DiskCache Store;
    private Dictionary<String, EntryRegistry> LastWriteTimeList;
    private ExpiryPolicy Policy;

    #endregion

    public ResourceCache(ExpiryPolicy policy, String folderName, long maxSizeMegabytes)
    {
        Policy = policy;
        Store = new DiskCache(policy, folderName, maxSizeMegabytes);
        LastWriteTimeList = new Dictionary<string, EntryRegistry>();
    }

    #region lastwritetime
    public void Clear()
    {
        Logger.Instance.Info(StringTable.Get(49294));
        try
        {
            lock (LastWriteTimeList)
            {
                LastWriteTimeList.Clear();
            }

            lock (this.Store)
            {
                this.Store.ClearAll();
            }
        }
        catch (Exception Ex)
        {
            Logger.Instance.Warning(StringTable.Get(49301) + Ex.ToString());
        }
    }

    /// <summary>
    /// Removes the item for the given id in the last write reference dictionary
    /// </summary>
    /// <param name="Id"></param>
    private void RemoveKey(string Id)
    {
        try
        {
            lock (LastWriteTimeList)
            {
                if (!LastWriteTimeList.ContainsKey(Id))
                    return;
                LastWriteTimeList.Remove(Id);
            }
        }
        catch (Exception Ex)
        {
            Logger.Instance.Warning(StringTable.Get(49378) + Ex.ToString());
        }
    }

    public void Evict(StorageAccount Item)
    {
        Logger.Instance.InfoFormat(StringTable.Get(49328), Item.NormalizedLocation);
        try
        {
            lock (this.Store)
                this.Store.RemoveEntry(Item);
            string Key = FileSystemHelper.GetParentDirectory(Item.NormalizedLocation);
            string Name = FileSystemHelper.GetFileName(Item.NormalizedLocation);
            this.RemoveKey(Item.NormalizedLocation);
            lock (LastWriteTimeList)
            {
                if (!LastWriteTimeList.ContainsKey(Key))
                    return;
                LastWriteTimeList[Key].Discard(Name);
            }
        }
        catch (Exception ex)
        {
            Logger.Instance.Warning(StringTable.Get(49232) + ex.ToString());
        }
    }

    /// <summary>
    /// Renames an item in the last write reference
    /// </summary>
    /// <param name="SourceItem"></param>
    /// <param name="TargetItem"></param>
    public void Rename(StorageAccount SourceItem, StorageAccount TargetItem)
    {
        Logger.Instance.InfoFormat2(StringTable.Get(49264), SourceItem.NormalizedLocation, TargetItem.NormalizedLocation);
        try
        {
            lock (this.Store)
            {
                this.Store.RemoveEntry(SourceItem);
                this.Store.RemoveEntry(TargetItem);
            }
            string sourceParent = FileSystemHelper.GetParentDirectory(SourceItem.NormalizedLocation);
            string sourceName = FileSystemHelper.GetFileName(SourceItem.NormalizedLocation);
            string targetParent = FileSystemHelper.GetParentDirectory(TargetItem.NormalizedLocation);
            string NewName = FileSystemHelper.GetFileName(TargetItem.NormalizedLocation);
            this.RemoveKey(SourceItem.NormalizedLocation);
            this.RemoveKey(TargetItem.NormalizedLocation);
            lock (LastWriteTimeList)
            {
                if (!LastWriteTimeList.ContainsKey(sourceParent))
                    return;
                CacheEntry entry = LastWriteTimeList[sourceParent].GetChecked(sourceName, Policy);
                if (entry == null)
                    return;
                LastWriteTimeList[sourceParent].Discard(sourceName);
                entry.Key = NewName;
                if (!LastWriteTimeList.ContainsKey(targetParent))
                    LastWriteTimeList.Add(targetParent, new EntryRegistry());
                LastWriteTimeList[targetParent].Store(entry);
            }
        }
        catch (Exception ex)
        {
            Logger.Instance.Warning(StringTable.Get(49196) + ex.ToString());
        }
    }

    /// <summary>
    /// Updates the last write reference with a new item
    /// </summary>
    /// <param name="Item"></param>
    /// <param name="Flags"></param>
    public void AddEntry(StorageAccount Item, uint Flags)
    {
        Logger.Instance.InfoFormat(StringTable.Get(49612), Item.NormalizedLocation);
        try
        {
            lock (this.Store)
                this.Store.RemoveEntry(Item);
            string parentPath = FileSystemHelper.GetParentDirectory(Item.NormalizedLocation);
            string fileName = FileSystemHelper.GetFileName(Item.NormalizedLocation);
            CacheEntry entry = new CacheEntry(fileName, Flags, true);
            lock (LastWriteTimeList)
            {
                if (!LastWriteTimeList.ContainsKey(parentPath))
                    LastWriteTimeList.Add(parentPath, new EntryRegistry());
                LastWriteTimeList[parentPath].Store(entry);
            }
        }
        catch (Exception ex)
        {
            Logger.Instance.Warning(StringTable.Get(49644) + ex.ToString());
        }
    }

    /// <summary>
    /// Sets filetime on the last write reference for a given item
    /// </summary>
    /// <param name="Item"></param>
    /// <param name="Dt"></param>
    public void UpdateEntry(StorageAccount Item, CacheEntry Dt)
    {
        Logger.Instance.Info(string.Format(StringTable.Get(49548), Item.NormalizedLocation, Dt.Size, Dt.Created, Dt.Modified, Dt.Accessed, Dt.Flags));
        try
        {
            string parentPath = FileSystemHelper.GetParentDirectory(Item.NormalizedLocation);
            string fileName = FileSystemHelper.GetFileName(Item.NormalizedLocation);
            lock (this.LastWriteTimeList)
            {
                if (!this.LastWriteTimeList.ContainsKey(parentPath))
                    this.LastWriteTimeList.Add(parentPath, new EntryRegistry());
                CacheEntry entry = this.LastWriteTimeList[parentPath].Find(fileName);
                if (entry == null)
                    entry = new CacheEntry(fileName, Dt.Flags, Dt.IsDurable);
                if (-1L != Dt.Size)
                    entry.Size = Dt.Size;
                if (DateTime.MinValue != Dt.Created)
                    entry.Created = Dt.Created;
                if (DateTime.MinValue != Dt.Modified)
                    entry.Modified = Dt.Modified;
                if (DateTime.MinValue != Dt.Accessed)
                    entry.Accessed = Dt.Accessed;
                if (Dt.Flags != 0U)
                    entry.Flags = Dt.Flags;
                this.LastWriteTimeList[parentPath].Store(entry);
            }
        }
        catch (Exception ex)
        {
            Logger.Instance.Warning(StringTable.Get(49498) + ex.ToString());
        }
    }

    public EntryRegistry GetGroup(StorageAccount Item)
    {
        Logger.Instance.InfoFormat(StringTable.Get(49530), Item.NormalizedLocation);
        try
        {
            lock (LastWriteTimeList)
            {
                if (!LastWriteTimeList.ContainsKey(Item.NormalizedLocation))
                    LastWriteTimeList.Add(Item.NormalizedLocation, new EntryRegistry());
                if (!Policy.IsFresh(LastWriteTimeList[Item.NormalizedLocation].CreatedAt))
                {
                    this.RemoveKey(Item.NormalizedLocation);
                    LastWriteTimeList.Add(Item.NormalizedLocation, new EntryRegistry());
                    Logger.Instance.Info(StringTable.Get(49363) + Item.NormalizedLocation);
                }
                return LastWriteTimeList[Item.NormalizedLocation];
            }
        }
        catch (Exception ex)
        {
            Logger.Instance.Warning(StringTable.Get(49437) + ex.ToString());
        }
        return null;
    }

    /// <summary>
    /// Retrieves the last write reference for a given item
    /// </summary>
    /// <param name="Item"></param>
    /// <returns></returns>
    public CacheEntry FindEntry(StorageAccount Item)
    {
        Logger.Instance.InfoFormat(StringTable.Get(49456), Item.NormalizedLocation);
        try
        {
            string parentPath = FileSystemHelper.GetParentDirectory(Item.NormalizedLocation);
            string fileName = FileSystemHelper.GetFileName(Item.NormalizedLocation);
            lock (this.LastWriteTimeList)
                return this.LastWriteTimeList.ContainsKey(parentPath) ? this.LastWriteTimeList[parentPath].GetChecked(fileName, this.Policy) : null;
        }
        catch (Exception ex)
        {
            Logger.Instance.Warning(StringTable.Get(49873) + ex.ToString());
        }
        return null;
    }
    #endregion
}
