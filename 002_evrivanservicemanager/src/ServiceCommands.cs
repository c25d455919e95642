using System;

// The service's handlers of the pipe commands RemoteLogger hands on; each answers through RemoteLogger's reply helpers.
public static class ServiceCommands
{
    // No licence or registration key is made or accepted here: the licence handlers answer "not registered".
    private const string NotRegistered = "not registered";

    public static void SendStatus()
    {
        RemoteLogger.LogText(MountConfig.GetDriverStatus());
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
    public static void ApplyProfile(StorageConnection connection)
    {
        FeedLoader loader = new FeedLoader(connection);
        PageHandle.Execute(loader);
        RemoteLogger.SendRecord(loader);
    }
    public static void ApplyConnection(StorageConnection connection)
    {
        ServiceCheck check = new ServiceCheck(connection);
        PageHandle.Execute(check);
        RemoteLogger.LogState(check);
    }
    public static void RemoveProfile(StorageConnection connection)
    {
        ConnectivityCheck check = new ConnectivityCheck(connection);
        PageHandle.Execute(check);
        RemoteLogger.LogNotice(check);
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
    public static void SendMounts()
    {
        foreach (MountConfig config in EntryCache.Entries)
        {
            RemoteLogger.LogLines(config.accountId, config.UploadQueue.Store.ReadAllItemTexts());
        }
    }
    public static void ApplySettings(string settings)
    {
        ((SettingsBase)AppConfig.Current).Deserialize(settings);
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
