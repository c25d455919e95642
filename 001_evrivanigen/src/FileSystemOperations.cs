/// <summary>
/// Declares the storage operations that a concrete backend must supply. These cover metadata
/// lookup, getting and putting attributes, and creating, downloading, reading, deleting and
/// renaming files. They also cover listing, creating, deleting and renaming directories and
/// checking whether one is empty. Every path argument is a StorageAccount. ReadFile also hands
/// values back through three ref parameters, and GetDirListing takes an existing EntryRegistry and
/// returns one.
/// </summary>
public abstract class FileSystemOperations {
    public abstract CacheEntry GetFileInfo(StorageAccount _path);
    public abstract bool GetWin32Attributes(StorageAccount _path, ref CacheEntry _info);
    public abstract bool PutWin32Attributes(CacheFile _ctx);
    public abstract int CreateFile(StorageAccount _path);
    public abstract bool DownloadFile(StorageAccount _path, string _local);
    public abstract int DeleteFile(StorageAccount _path);
    public abstract int RenameFile(StorageAccount _old, StorageAccount _new);
    public abstract bool ReadFile(StorageAccount _path, long _position, byte[] _buffer, int _bytes_to_read, ref int _bytes_was_read, ref bool do_not_retry_read, ref DownloadSession _response);
    public abstract EntryRegistry GetDirListing(StorageAccount _path, EntryRegistry _dir_listing);
    public abstract int CreateDirectory(StorageAccount _path);
    public abstract int DeleteDirectory(StorageAccount _path);
    public abstract bool RenameDirectory(StorageAccount _old, StorageAccount _new);
    public abstract bool IsDirectoryEmpty(StorageAccount _path);
}
