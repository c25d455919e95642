/*
 * Keeps each CacheFile as one text file in a named folder under the server's default path, and
 * reads the whole folder back. The constructor finds or creates the folder once. Save writes a
 * file's SavedState as XML, and Remove deletes the file. LoadAll reads every matching file through
 * ReadAllContents and parses it. All four public operations hold the same syncRoot lock.
 */
using System;
using System.Collections.Generic;
using System.IO;

public class FileBackedStore
{
    private string directory;

    /// <summary>
    /// The path is the default path, then a fixed subfolder, then the given name, and the folder is
    /// created when absent so later writes have somewhere to go.
    /// </summary>
    private string GetStoreDirectory(string name)
    {
        string path = Path.Combine(Path.Combine(ServerSettings.GetDefaultPath(), StringTable.Get(50277)), name);
        if (!FileSystemHelper.DirectoryExists(path))
        {
            FileSystemHelper.CreateDirectoryPath(path);
        }
        return path;
    }

    private string GetFilePath(CacheFile file)
    {
        // The name comes only from the Label plus a fixed suffix, so CacheFiles with the same
        // Label map to one path.
        return Path.Combine(this.directory, file.Label + StringTable.Get(50299));
    }

    private string GetTempFilePath(CacheFile file)
    {
        return (this.GetFilePath(file) + StringTable.Get(50288));
    }

    public FileBackedStore(string name)
    {
        this.directory = this.GetStoreDirectory(name);
    }

    public void Save(CacheFile file)
    {
        try
        {
            lock (this.syncRoot)
            {
                // The final path is touched only by the move, after the whole text has been
                // written to the temporary path. Any failure is logged and not rethrown.
                File.WriteAllText(this.GetTempFilePath(file), new SavedState(file).ToXml());
                FileSystemHelper.MoveFile(this.GetTempFilePath(file), this.GetFilePath(file));
            }
        }
        catch (Exception exception)
        {
            Logger.Instance.Error(StringTable.Get(50293) + exception);
        }
    }

    public void Remove(CacheFile file)
    {
        try
        {
            lock (this.syncRoot)
            {
                if (File.Exists(this.GetFilePath(file)))
                {
                    File.Delete(this.GetFilePath(file));
                }
            }
        }
        catch (Exception exception)
        {
            Logger.Instance.Error(StringTable.Get(50193) + exception);
        }
    }

    public SavedState[] LoadAll()
    {
        lock (this.syncRoot)
        {
            List<SavedState> list = new List<SavedState>();
            // The nested lock is on the same thread, and Monitor locks are reentrant, so it does
            // not block. Entries that fail to parse are logged and dropped, so the result can be
            // shorter than the file count.
            string[] strArray = this.ReadAllContents();
            for (int i = 0; i < strArray.Length; i++)
            {
                string s = strArray[i];
                try
                {
                    list.Add(SavedState.FromXml(s));
                }
                catch (Exception exception)
                {
                    Logger.Instance.Warning(StringTable.Get(50225) + exception);
                }
            }
            return list.ToArray();
        }
    }

    public string[] ReadAllContents()
    {
        lock (this.syncRoot)
        {
            List<string> list = new List<string>();
            string[] files = Directory.GetFiles(this.directory, StringTable.Get(50655));
            for (int i = 0; i < files.Length; i++)
            {
                string path = files[i];
                try
                {
                    list.Add(File.ReadAllText(path));
                }
                catch (Exception exception)
                {
                    Logger.Instance.Warning(StringTable.Get(50645) + exception);
                }
            }
            return list.ToArray();
        }
    }

    /// <summary>
    /// Field initialisers run before the constructor body, so the lock exists for every method even
    /// though it is declared last.
    /// </summary>
    private object syncRoot = new object();
}
