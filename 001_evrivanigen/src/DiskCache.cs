/*
 * Keeps byte pages for each storage account as files on disk, so repeated reads can be served
 * without fetching again. Each account gets a folder named by the MD5 hex of its normalized
 * location, and each page file is named by its decimal start offset. ReadPage first drops an
 * account folder whose last-write time the expiry policy rejects, then looks for an exact page and
 * falls back to any page covering the requested range. WritePage stores a page and then calls
 * Prune, which deletes the oldest files until the total size is back under the megabyte limit.
 */
using System;
using System.Collections.Generic;
using System.IO;

public class DiskCache
{
    private ExpiryPolicy expiryPolicy;
    private string folderName;
    private long maxSizeMegabytes;
    private int lastPruneTick;

    /// <summary>
    /// The getter creates the folder if it is absent, so any caller that touches CacheRoot may
    /// create directories as a side effect.
    /// </summary>
    private string CacheRoot
    {
        get
        {
            string path = Path.Combine(ServerSettings.Instance.DataDirectory, folderName);
            path = Path.Combine(path, StringTable.Get(57202));
            if (!FileSystemHelper.DirectoryExists(path))
            {
                FileSystemHelper.CreateDirectoryPath(path);
            }
            return path;
        }
    }

    private string GetAccountDirectory(StorageAccount account)
    {
        return Path.Combine(CacheRoot, HashHelper.ComputeMd5Hex(account.NormalizedLocation));
    }

    public string PagePath(StorageAccount account, long offset)
    {
        return Path.Combine(GetAccountDirectory(account), offset.ToString());
    }

    private bool HasAccountDirectory(StorageAccount account)
    {
        return FileSystemHelper.DirectoryExists(GetAccountDirectory(account));
    }

    /// <summary>
    /// A page counts as a hit only if its file is at least as long as the requested length, so a
    /// shorter page written at the same offset is treated as a miss.
    /// </summary>
    private bool HasPage(StorageAccount account, long offset, long length)
    {
        if (!HasAccountDirectory(account))
        {
            return false;
        }
        string path = PagePath(account, offset);
        if (!FileSystemHelper.FileExists(path))
        {
            return false;
        }
        return new FileInfo(path).Length >= length;
    }

    /// <summary>
    /// Scans every file in the account folder and skips names that do not parse as a number. The
    /// first page whose range covers the request wins, e.g. file "0" of 4096 bytes covers offset
    /// 1000 with count 500 (0 &lt;= 1000 and 4096 &gt;= 1500), giving pageOffset 1000.
    /// </summary>
    private bool FindContainingPage(StorageAccount account, long offset, int count, out string pagePath, out long pageOffset)
    {
        pagePath = null;
        pageOffset = -1L;
        if (!HasAccountDirectory(account))
        {
            return false;
        }
        string[] files = Directory.GetFiles(GetAccountDirectory(account));
        for (int i = 0; i < files.Length; i++)
        {
            string file = files[i];
            long start;
            if (!long.TryParse(FileSystemHelper.GetFileName(file), out start) || start > offset)
            {
                continue;
            }
            long length = new FileInfo(file).Length;
            if (start + length < offset + count)
            {
                continue;
            }
            pagePath = PagePath(account, start);
            pageOffset = offset - start;
            return true;
        }
        return false;
    }

    public int ReadPage(StorageAccount account, long offset, int count, ref byte[] buffer)
    {
        try
        {
            // The whole account folder is deleted, not just one page, so every page of an expired
            // account misses after this.
            if (HasAccountDirectory(account))
            {
                string directory = GetAccountDirectory(account);
                DateTime lastWrite = FileSystemHelper.GetLastWriteTime(directory);
                if (!expiryPolicy.IsFresh(lastWrite))
                {
                    Directory.Delete(directory, true);
                }
            }
            if (HasPage(account, offset, count))
            {
                using (FileStream stream = File.OpenRead(PagePath(account, offset)))
                {
                    return stream.Read(buffer, 0, count);
                }
            }
            string pagePath;
            long pageOffset;
            // Returns 0 both on a miss and on any exception, so callers cannot tell an empty read
            // apart from a failure.
            if (!FindContainingPage(account, offset, count, out pagePath, out pageOffset))
            {
                return 0;
            }
            using (FileStream stream = File.OpenRead(pagePath))
            {
                stream.Seek(pageOffset, SeekOrigin.Begin);
                return stream.Read(buffer, 0, count);
            }
        }
        catch (Exception ex)
        {
            Logger.Instance.Error(StringTable.Get(57094) + ex.ToString());
        }
        return 0;
    }

    public void WritePage(StorageAccount account, long offset, byte[] data)
    {
        try
        {
            if (!HasAccountDirectory(account))
            {
                FileSystemHelper.CreateDirectoryPath(GetAccountDirectory(account));
            }
            File.WriteAllBytes(PagePath(account, offset), data);
            Prune();
        }
        catch (Exception ex)
        {
            Logger.Instance.Error(StringTable.Get(57120) + ex.ToString());
        }
    }

    public void RemoveEntry(StorageAccount account)
    {
        try
        {
            if (HasAccountDirectory(account))
            {
                Directory.Delete(GetAccountDirectory(account), true);
            }
        }
        catch (Exception ex)
        {
            Logger.Instance.Error(StringTable.Get(49352) + ex.ToString());
        }
    }

    public void ClearAll()
    {
        try
        {
            if (FileSystemHelper.DirectoryExists(CacheRoot))
            {
                Directory.Delete(CacheRoot, true);
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Eviction runs at most once per 20000 ms of Environment.TickCount, but lastPruneTick is only
    /// updated after an eviction pass, so calls that find the cache under the limit do not restart
    /// that wait.
    /// </summary>
    public void Prune()
    {
        if (Environment.TickCount - lastPruneTick < 20000)
        {
            return;
        }
        Dictionary<string, long> sizes = CollectFileSizes();
        long total = 0L;
        foreach (string key in sizes.Keys)
        {
            total += sizes[key];
        }
        // For example, maxSizeMegabytes of 100 gives a limit of 104857600 bytes.
        long limit = maxSizeMegabytes * 1024L * 1024L;
        if (total < limit)
        {
            return;
        }
        Dictionary<string, DateTime> times = new Dictionary<string, DateTime>();
        foreach (string key in sizes.Keys)
        {
            times.Add(key, FileSystemHelper.GetLastWriteTime(key));
        }
        List<KeyValuePair<string, DateTime>> list = new List<KeyValuePair<string, DateTime>>(times);
        // Files are sorted by ascending last-write time, so the least recently written pages are
        // deleted first.
        list.Sort((left, right) => left.Value.CompareTo(right.Value));
        foreach (KeyValuePair<string, DateTime> item in list)
        {
            FileSystemHelper.DeleteFile(item.Key);
            string directory = FileSystemHelper.GetParentDirectory(item.Key);
            string[] entries = Directory.GetFileSystemEntries(directory);
            // An account folder left empty by the deletion is removed too, so later
            // HasAccountDirectory checks see the account as absent.
            if (entries == null || entries.Length < 1)
            {
                Directory.Delete(directory);
            }
            total -= sizes[item.Key];
            if (total < limit)
            {
                break;
            }
        }
        lastPruneTick = Environment.TickCount;
    }

    /// <summary>
    /// Only looks one level deep, at files directly inside each account folder, and keys the result
    /// by full path, which Prune then uses to delete files.
    /// </summary>
    private Dictionary<string, long> CollectFileSizes()
    {
        Dictionary<string, long> result = new Dictionary<string, long>();
        string[] directories = Directory.GetDirectories(CacheRoot);
        for (int i = 0; i < directories.Length; i++)
        {
            string[] files = Directory.GetFiles(directories[i]);
            for (int j = 0; j < files.Length; j++)
            {
                string file = files[j];
                result.Add(file, FileSystemHelper.GetFileSize(file));
            }
        }
        return result;
    }
}
