using System;
using System.Collections.Generic;

public class ResourceCache
{
    #region Variables

    public DiskCache Store;
    private Dictionary<String, EntryRegistry> LastWriteTimeList;
    private ExpiryPolicy Driver;

    #endregion

    public ResourceCache(ExpiryPolicy _driver, String connectorId, long Handle)
    {
        Driver = _driver;
        Store = new DiskCache(_driver, connectorId, Handle);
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
            string connectorFromConnectorId = FileSystemHelper.GetParentDirectory(SourceItem.NormalizedLocation);
            string CleanIdFromId2 = FileSystemHelper.GetFileName(SourceItem.NormalizedLocation);
            string ConnectorFromConnectorId2 = FileSystemHelper.GetParentDirectory(TargetItem.NormalizedLocation);
            string NewName = FileSystemHelper.GetFileName(TargetItem.NormalizedLocation);
            this.RemoveKey(SourceItem.NormalizedLocation);
            this.RemoveKey(TargetItem.NormalizedLocation);
            lock (LastWriteTimeList)
            {
                if (!LastWriteTimeList.ContainsKey(connectorFromConnectorId))
                    return;
                CacheEntry dateTimeByName = LastWriteTimeList[connectorFromConnectorId].GetChecked(CleanIdFromId2, Driver);
                if (dateTimeByName == null)
                    return;
                LastWriteTimeList[connectorFromConnectorId].Discard(CleanIdFromId2);
                dateTimeByName.Key = NewName;
                if (!LastWriteTimeList.ContainsKey(ConnectorFromConnectorId2))
                    LastWriteTimeList.Add(ConnectorFromConnectorId2, new EntryRegistry());
                LastWriteTimeList[ConnectorFromConnectorId2].Store(dateTimeByName);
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
            string connectorFromConnectorId = FileSystemHelper.GetParentDirectory(Item.NormalizedLocation);
            string cleanIdFromId = FileSystemHelper.GetFileName(Item.NormalizedLocation);
            CacheEntry SourceDt = new CacheEntry(cleanIdFromId, Flags, true);
            lock (LastWriteTimeList)
            {
                if (!LastWriteTimeList.ContainsKey(connectorFromConnectorId))
                    LastWriteTimeList.Add(connectorFromConnectorId, new EntryRegistry());
                LastWriteTimeList[connectorFromConnectorId].Store(SourceDt);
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
        Logger.Instance.Info(string.Format(StringTable.Get(49548), (object)Item.NormalizedLocation, (object)Dt.Size, (object)Dt.Created, (object)Dt.Modified, (object)Dt.Accessed, (object)Dt.Flags));
        try
        {
            string connectorFromConnectorId = FileSystemHelper.GetParentDirectory(Item.NormalizedLocation);
            string cleanIdFromId = FileSystemHelper.GetFileName(Item.NormalizedLocation);
            lock (this.LastWriteTimeList)
            {
                if (!this.LastWriteTimeList.ContainsKey(connectorFromConnectorId))
                    this.LastWriteTimeList.Add(connectorFromConnectorId, new EntryRegistry());
                CacheEntry dateTimeByName = this.LastWriteTimeList[connectorFromConnectorId].Find(cleanIdFromId);
                if (dateTimeByName == null)
                    dateTimeByName = new CacheEntry(cleanIdFromId, Dt.Flags, Dt.IsDurable);
                if (-1L != Dt.Size)
                    dateTimeByName.Size = Dt.Size;
                if (DateTime.MinValue != Dt.Created)
                    dateTimeByName.Created = Dt.Created;
                if (DateTime.MinValue != Dt.Modified)
                    dateTimeByName.Modified = Dt.Modified;
                if (DateTime.MinValue != Dt.Accessed)
                    dateTimeByName.Accessed = Dt.Accessed;
                if (Dt.Flags != 0U)
                    dateTimeByName.Flags = Dt.Flags;
                this.LastWriteTimeList[connectorFromConnectorId].Store(dateTimeByName);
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
                if (!Driver.IsFresh(LastWriteTimeList[Item.NormalizedLocation].CreatedAt))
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
        return (EntryRegistry)null;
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
            string connectorFromConnectorId = FileSystemHelper.GetParentDirectory(Item.NormalizedLocation);
            string cleanIdFromId = FileSystemHelper.GetFileName(Item.NormalizedLocation);
            lock (this.LastWriteTimeList)
                return this.LastWriteTimeList.ContainsKey(connectorFromConnectorId) ? this.LastWriteTimeList[connectorFromConnectorId].GetChecked(cleanIdFromId, this.Driver) : (CacheEntry)null;
        }
        catch (Exception ex)
        {
            Logger.Instance.Warning(StringTable.Get(49873) + ex.ToString());
        }
        return (CacheEntry)null;
    }
    #endregion
}
