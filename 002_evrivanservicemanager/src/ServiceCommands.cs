using System;

// The service's handlers of the pipe commands RemoteLogger hands on; each answers through RemoteLogger's reply helpers.
public static class ServiceCommands
{
    // No licence or registration key is made or accepted here: the licence handlers answer "not registered".
    private const string NotRegistered = "not registered";

    public static void SendStatus()
    {
        RemoteLogger.SendDriverStatus(MountConfig.GetDriverStatus());
    }
    public static void ApplyStatus(string text)
    {
        RemoteLogger.LogFlagWithText(false, NotRegistered);
    }
    public static void BeginUpdate()
    {
        RemoteLogger.LogFlagWithText(false, NotRegistered);
    }
    public static void EndUpdate()
    {
        RemoteLogger.LogFlag(false);
    }
    public static void BeginRefresh()
    {
        RemoteLogger.LogNumber(0);
    }
    public static void EndRefresh(string fields)
    {
        RemoteLogger.LogFlagWithText(false, NotRegistered);
    }
    public static void ListBuckets(StorageConnection connection)
    {
        FeedLoader loader = new FeedLoader(connection);
        PageHandle.Execute(loader);
        RemoteLogger.SendBucketList(loader);
    }
    public static void CheckBucket(StorageConnection connection)
    {
        ServiceCheck check = new ServiceCheck(connection);
        PageHandle.Execute(check);
        RemoteLogger.SendBucketAccess(check);
    }
    public static void CreateBucket(StorageConnection connection)
    {
        ConnectivityCheck check = new ConnectivityCheck(connection);
        PageHandle.Execute(check);
        RemoteLogger.SendBucketCreated(check);
    }
    public static void AddMount(MountConfig config)
    {
        EntryCache.Add(config);
        config.Start();
    }
    public static void UpdateMount(MountConfig config)
    {
        MountConfig existing = EntryCache.Find(config.accountId);
        existing.Stop();
        EntryCache.Update(config);
        existing.Start();
    }
    public static void RemoveMount(string accountId)
    {
        EntryCache.Find(accountId).Stop();
        EntryCache.Remove(accountId);
    }
    public static void Mount(string accountId)
    {
        EntryCache.Find(accountId).Start();
    }
    public static void Unmount(string accountId)
    {
        EntryCache.Find(accountId).Stop();
    }
    public static void SendUploads()
    {
        foreach (MountConfig config in EntryCache.Entries)
        {
            RemoteLogger.SendUploadList(config.accountId, config.UploadQueue.Store.ReadAllItemTexts());
        }
    }
    public static void ApplySettings(string settings)
    {
        AppConfig.Current.Deserialize(settings);
        AppConfig.Current.WriteToDisk();
    }
    public static void ApplyCacheSettings(string settings)
    {
        ApplySettings(settings);
    }
    public static void ApplyProxySettings(string settings)
    {
        ApplySettings(settings);
    }
    public static void ApplyLogSettings(string settings)
    {
        ApplySettings(settings);
    }
    public static void ApplyLicense(string key)
    {
        RemoteLogger.LogFlagWithText(false, NotRegistered);
    }
}
