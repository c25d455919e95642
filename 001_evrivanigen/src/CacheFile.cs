using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

public class CacheFile
{
    public CacheEntry Entry;
    public uint Attributes;
    public StorageAccount Request;
    public long Position;
    public DownloadSession Session;
    public int LastActivity;
    protected string label;
    public bool IsReserved;
    public List<FileRange> Segments;
    private string filePath;
    private System.IO.FileStream fileStream;
    public bool IsFrozen;
    public bool IsClosed;
    public EntryState State;
    public string Identity;
    public bool IsValid;
    public object SyncRoot;

    public void Touch()
    {
        LastActivity = Environment.TickCount;
    }

    public string Label
    {
        get
        {
            return label;
        }
        set
        {
            label = value;
        }
    }

    public string FilePath
    {
        get
        {
            return filePath;
        }

        set
        {
            filePath = value;
        }
    }

    /// <summary>
    /// FS handle
    /// </summary>
    public System.IO.FileStream Stream
    {
        get
        {
            if (fileStream == null)
                fileStream = new FileStream(FilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
            return fileStream;
        }
    }

    /// <summary>
    /// Close and clean the FS Handle
    /// </summary>
    public void CloseStream()
    {
        if (this.fileStream != null)
        {
            this.fileStream.Close();
            this.fileStream = null;
        }
    }

    public bool Exists
    {
        get
        {
            return !string.IsNullOrEmpty(filePath) && System.IO.File.Exists(filePath);
        }
    }

    public bool ExceedsLimit
    {
        get
        {
            return ServerSettings.Instance.KeepAlive.BoolValue && FileSize > ServerSettings.Instance.MaxFileSize.LongValue;
        }
    }

    public bool HasStatus
    {
        get
        {
            return State != null;
        }
    }

    public bool IsDone
    {
        get
        {
            return State != null && 9 == State.State;
        }
    }

    public bool IsFailed
    {
        get
        {
            return State != null && 8 == State.State;
        }
    }

    /// <summary>
    /// Gets the file length in bytes
    /// </summary>
    public long FileSize
    {
        get
        {
            if (Exists)
            {
                try
                {
                    return new FileInfo(this.filePath).Length;
                }
                catch (Exception ex)
                {
                    Logger.Instance.Error(StringTable.Get(50122) + ex.Message);
                    return 0L;
                }
            }
            else
                return -1L;
        }
    }

    /// <summary>
    /// Deletes the file from disk if present
    /// </summary>
    public void RemoveFile()
    {
        this.CloseStream();
        if (Exists)
        {
            try
            {
                File.Delete(this.filePath);
            }
            catch
            {
            }
        }
    }

    public void Reset()
    {
        try
        {
            if (this.Session != null)
                this.Session.CloseResponse();
            this.RemoveFile();
            this.label = null;
            if (this.Segments != null)
                this.Segments.Clear();
            this.Segments = null;
            this.CloseStream();
            this.State = null;
        }
        catch (Exception ex)
        {
            Logger.Instance.Warning(StringTable.Get(50130) + ex.ToString());
        }
    }
}
