/// <summary>
/// Abstract set of storage operations on StorageConnection paths: looking up files and directories,
/// listing, creating, deleting and renaming them, reading byte ranges into a caller buffer, and
/// loading and storing attributes. Some operations return an int status code and others a bool.
/// ReadFile reports bytes read, retry advice and a reusable DownloadSession through ref parameters.
/// </summary>
public abstract class FileSystemBase
{
    public abstract CacheEntry GetFileInfo(StorageConnection _path);
    public abstract bool GetWin32Attributes(StorageConnection _path, ref CacheEntry _info);
    public abstract bool PutWin32Attributes(CacheFile _ctx);
    public abstract int CreateFile(StorageConnection _path);
    public abstract bool DownloadFile(StorageConnection _path, string _local);
    public abstract int DeleteFile(StorageConnection _path);
    public abstract int RenameFile(StorageConnection _old, StorageConnection _new);
    public abstract bool ReadFile(StorageConnection _path, long _position, byte[] _buffer, int _bytes_to_read, ref int _bytes_was_read,
        ref bool do_not_retry_read, ref DownloadSession _response);
    public abstract EntryStore GetDirListing(StorageConnection _path, EntryStore _dir_listing);
    public abstract int CreateDirectory(StorageConnection _path);
    public abstract int DeleteDirectory(StorageConnection _path);
    public abstract bool RenameDirectory(StorageConnection _old, StorageConnection _new);
    public abstract bool IsDirectoryEmpty(StorageConnection _path);
}
