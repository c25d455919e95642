/*
 * Stores byte ranges of content as files on disk. Each connection gets one folder, named by the
 * MD5 hex of its PrefixedPath, and each file in it is named by the decimal offset where its bytes
 * begin. Write saves a chunk and then calls Trim, which deletes the oldest-written files until the
 * total drops below the megabyte limit. Read first deletes the whole folder if the policy finds it
 * stale. It then tries a file starting exactly at the offset, and otherwise scans for a file whose
 * range covers the request. Read, Write and RemoveKey log their exceptions and return normally, so
 * a failed Read reports zero bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;

public class PageCache
{
   private CachePolicy policy;
   private string folderName;
   private long maxSizeMegabytes;
   private int lastTrimTicks;

   public PageCache(CachePolicy policy, string folderName, long maxSizeMegabytes)
   {
      this.policy = policy;
      this.folderName = folderName;
      this.maxSizeMegabytes = maxSizeMegabytes;
   }

   /// <summary>
   /// Creates the folder whenever it is absent, so every access returns a directory that exists at
   /// that moment.
   /// </summary>
   private string CacheRoot
   {
      get
      {
         string path = Path.Combine(AppConfig.Current.DataDirectory, this.folderName);
         path = Path.Combine(path, ResourceLookup.GetString(9819));
         if (!PathUtil.DirectoryExists(path))
         {
            PathUtil.EnsureDirectoryExists(path);
         }

         return path;
      }
   }

   private string GetKeyDirectory(StorageConnection connection)
   {
      return Path.Combine(this.CacheRoot, HashUtil.ComputeMd5Hex(connection.PrefixedPath));
   }

   public string GetEntryPath(StorageConnection connection, long offset)
   {
      return Path.Combine(this.GetKeyDirectory(connection), offset.ToString());
   }

   private bool HasKeyDirectory(StorageConnection connection)
   {
      return PathUtil.DirectoryExists(this.GetKeyDirectory(connection));
   }

   private bool HasFullEntry(StorageConnection connection, long offset, long length)
   {
      if (!this.HasKeyDirectory(connection))
      {
         return false;
      }

      string path = this.GetEntryPath(connection, offset);
      if (!PathUtil.FileExists(path))
      {
         return false;
      }

      // A file at least as long as the request counts as a full hit, so a 4096-byte file serves a
      // 1000-byte read at its own offset.
      return new FileInfo(path).Length >= length;
   }

   private bool FindCoveringEntry(StorageConnection connection, long offset, int length, out string path, out long position)
   {
      path = null;
      position = -1L;
      if (!this.HasKeyDirectory(connection))
      {
         return false;
      }

      string[] files = Directory.GetFiles(this.GetKeyDirectory(connection));
      for (int i = 0; i < files.Length; i++)
      {
         string file = files[i];
         long start;
         // Skips files whose names do not parse as numbers and files that start after the
         // requested offset.
         if (!long.TryParse(PathUtil.GetFileName(file), out start) || start > offset)
         {
            continue;
         }

         long size = new FileInfo(file).Length;
         // A file must reach the end of the request. A file named 1000 holding 500 bytes covers
         // offset 1200 with length 300, because 1500 is not below 1500, and gives position 200.
         // The same request with length 301 fails. The first match in listing order wins.
         if (start + size < offset + length)
         {
            continue;
         }

         path = this.GetEntryPath(connection, start);
         position = offset - start;
         return true;
      }

      return false;
   }

   public int Read(StorageConnection connection, long offset, int length, ref byte[] buffer)
   {
      try
      {
         if (this.HasKeyDirectory(connection))
         {
            string directory = this.GetKeyDirectory(connection);
            DateTime modified = PathUtil.GetLastWriteTime(directory);
            // Freshness is judged by the folder's last write time, and a stale folder is removed
            // before any lookup.
            if (!this.policy.IsFresh(modified))
            {
               Directory.Delete(directory, true);
            }
         }

         if (this.HasFullEntry(connection, offset, length))
         {
            using (FileStream fileStream = File.OpenRead(this.GetEntryPath(connection, offset)))
            {
               // Fills the caller's buffer from index 0, so it must hold at least length bytes;
               // fewer bytes may come back.
               return fileStream.Read(buffer, 0, length);
            }
         }

         string path;
         long position;
         if (!this.FindCoveringEntry(connection, offset, length, out path, out position))
         {
            return 0;
         }

         using (FileStream fileStream = File.OpenRead(path))
         {
            fileStream.Seek(position, SeekOrigin.Begin);
            return fileStream.Read(buffer, 0, length);
         }
      }
      catch (Exception ex)
      {
         FileLogger.Instance.Error(ResourceLookup.GetString(9767) + ex.ToString());
      }

      return 0;
   }

   public void Write(StorageConnection connection, long offset, byte[] data)
   {
      try
      {
         if (!this.HasKeyDirectory(connection))
         {
            PathUtil.EnsureDirectoryExists(this.GetKeyDirectory(connection));
         }

         // A chunk written again at the same offset replaces the earlier file.
         File.WriteAllBytes(this.GetEntryPath(connection, offset), data);
         this.Trim();
      }
      catch (Exception ex)
      {
         FileLogger.Instance.Error(ResourceLookup.GetString(9741) + ex.ToString());
      }
   }

   public void RemoveKey(StorageConnection connection)
   {
      try
      {
         if (this.HasKeyDirectory(connection))
         {
            Directory.Delete(this.GetKeyDirectory(connection), true);
         }
      }
      catch (Exception ex)
      {
         FileLogger.Instance.Error(ResourceLookup.GetString(9749) + ex.ToString());
      }
   }

   public void Clear()
   {
      try
      {
         if (PathUtil.DirectoryExists(this.CacheRoot))
         {
            Directory.Delete(this.CacheRoot, true);
         }
      }
      catch
      {
      }
   }

   public void Trim()
   {
      // Environment.TickCount counts milliseconds, so a trim runs at most once per 20 seconds.
      if (Environment.TickCount - this.lastTrimTicks < 20000)
      {
         return;
      }

      Dictionary<string, long> sizes = this.GetFileSizes();
      long total = 0L;
      foreach (string file in sizes.Keys)
      {
         total += sizes[file];
      }

      // With maxSizeMegabytes set to 100, the limit is 104,857,600 bytes.
      long limit = this.maxSizeMegabytes * 1024L * 1024L;
      // Returning here leaves lastTrimTicks unchanged, so the next Write measures the cache again.
      if (total < limit)
      {
         return;
      }

      Dictionary<string, DateTime> times = new Dictionary<string, DateTime>();
      foreach (string file in sizes.Keys)
      {
         times.Add(file, PathUtil.GetLastWriteTime(file));
      }

      List<KeyValuePair<string, DateTime>> ordered = new List<KeyValuePair<string, DateTime>>(times);
      // Oldest write times come first, so the least recently written chunks are deleted first.
      ordered.Sort(CompareByDate);
      foreach (KeyValuePair<string, DateTime> entry in ordered)
      {
         PathUtil.DeleteFile(entry.Key);
         string directory = PathUtil.GetParentDirectory(entry.Key);
         string[] remaining = Directory.GetFileSystemEntries(directory);
         // Removing an emptied folder makes HasKeyDirectory report false for that connection.
         if (remaining == null || remaining.Length < 1)
         {
            Directory.Delete(directory);
         }

         total -= sizes[entry.Key];
         if (total < limit)
         {
            break;
         }
      }

      this.lastTrimTicks = Environment.TickCount;
   }

   private Dictionary<string, long> GetFileSizes()
   {
      Dictionary<string, long> sizes = new Dictionary<string, long>();
      // Counts only files one level below the root, that is, inside the per-connection folders.
      string[] directories = Directory.GetDirectories(this.CacheRoot);
      for (int i = 0; i < directories.Length; i++)
      {
         string[] files = Directory.GetFiles(directories[i]);
         for (int j = 0; j < files.Length; j++)
         {
            string file = files[j];
            sizes.Add(file, PathUtil.GetFileSize(file));
         }
      }

      return sizes;
   }

   private static int CompareByDate(KeyValuePair<string, DateTime> first, KeyValuePair<string, DateTime> second)
   {
      return first.Value.CompareTo(second.Value);
   }
}
