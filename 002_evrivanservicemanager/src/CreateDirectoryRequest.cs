public class CreateDirectoryRequest : CreateFileRequest {
    public CreateDirectoryRequest(StorageConnection connection) : base(new StorageConnection(connection)) {
        context.Key = UrlBuilder.EnsureTrailingSlash(context.Key);
    }
}
