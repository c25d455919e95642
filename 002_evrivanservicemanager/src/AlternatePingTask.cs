public class AlternatePingTask : PingTask {
    public AlternatePingTask(StorageConnection connection) : base(new StorageConnection(connection)) {
        // Key is forced to end with a slash; the rest of the ping is inherited.
        context.Key = UrlBuilder.EnsureTrailingSlash(context.Key);
    }
}
