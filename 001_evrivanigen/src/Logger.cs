/*
 * Buffers log messages in memory and writes them to a per-process, per-day file. Callers add
 * entries through the level methods, which filter them by the retention setting. A background
 * thread wakes every 900 ms, passes the pending entries to EntriesLogged subscribers, appends them
 * to the file and clears the queue. The entries list is the shared state and is locked by both
 * sides, while fileLock keeps appends and ReadLog from overlapping on the file. The singleton is
 * created on first access to Instance, which also sets LogFilePath and starts the worker.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Text;

public sealed class Logger
{
    public delegate void LogHandler(LogEntry[] LogEntries);

    public event LogHandler EntriesLogged
    {
        // Synchronized accessors lock on the instance, so subscribing or unsubscribing from
        // several threads cannot lose a delegate combination.
        [MethodImpl(MethodImplOptions.Synchronized)]
        add
        {
            handler += value;
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        remove
        {
            handler -= value;
        }
    }

    public class LogEntry
    {
        public LogEntry(int level, string message)
        {
            this.Level = level; this.Message = message;
        }

        public int Level;
        public string Message;
    }

    static object syncRoot = new object();
    static string logFilePath = null;

    public static string LogFolder
    {
        get
        {
            string folder = Path.Combine(ServerSettings.GetDefaultPath(), StringTable.Get(40622));

            if (!FileSystemHelper.DirectoryExists(folder))
            {
                FileSystemHelper.CreateDirectoryPath(folder);
            }

            return folder;
        }
    }

    public static string LogFilePath
    {
        get
        {
            return logFilePath;
        }
    }

    private LogHandler handler;
    private object fileLock;
    /// <summary>
    /// Volatile so the unlocked null check in Instance sees a fully constructed object published by
    /// another thread.
    /// </summary>
    private static volatile Logger instance;
    private List<LogEntry> entries;
    private Thread worker;

    public static Logger Instance
    {
        get
        {
            // Double-checked locking: the outer test skips the lock once created, and the inner
            // test stops two racing threads from each building a Logger.
            if (instance == null)
            {
                lock (syncRoot)
                {
                    if (instance == null)
                        instance = new Logger();
                }
            }

            return instance;
        }
    }

    private Logger()
    {
        fileLock = new object();
        entries = new List<LogEntry>(1024);

        // The file name is the process name followed by a date-formatted suffix, so each day of
        // each process gets its own file.
        logFilePath = Path.Combine(LogFolder, Path.GetFileName(Process.GetCurrentProcess().ProcessName));

        logFilePath += string.Format(StringTable.Get(40611), DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);

        try
        {
            // Deletes any file in the log folder last written more than seven days ago; any
            // failure stops the cleanup silently and does not block construction.
            foreach (string file in Directory.GetFiles(LogFolder))
            {
                TimeSpan age = DateTime.Now - new FileInfo(file).LastWriteTime;

                if (age.TotalDays > 7.0f)
                {
                    File.Delete(file);
                }
            }
        }
        catch
        { }

        worker = new Thread(new ThreadStart(this.ProcessQueue));
        // A background thread does not keep the process alive, so its endless loop needs no stop
        // signal.
        worker.IsBackground = true;
        worker.Start();
    }

    private void ProcessQueue()
    {
        for (; ; )
        {
            Thread.Sleep(900);

            try
            {
                if (entries.Count > 0)
                {
                    // Subscribers, the file write and Clear all run under one lock, so an entry
                    // added by AddEntry cannot arrive after the write and then be cleared
                    // unwritten. The nested lock in WriteQueueToFile re-enters the same monitor on
                    // this thread.
                    lock (entries)
                    {
                        if (handler != null)
                        {
                            handler(entries.ToArray());
                        }

                        this.WriteQueueToFile();
                        entries.Clear();
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are reported and the loop continues, so one failing subscriber or
                // write does not end logging.
                ErrorReporter.WriteErrorReport(ex);
            }
        }
    }

    private void WriteQueueToFile()
    {
        try
        {
            // When logging is disabled this returns without writing, and ProcessQueue still clears
            // the queue, so those entries are discarded.
            if (!ServerSettings.Instance.Enabled.BoolValue)
            {
                return;
            }

            StringBuilder text = new StringBuilder();

            lock (entries)
            {
                foreach (LogEntry entry in entries)
                {
                    text.AppendLine(FormatEntry(entry));
                }
            }

            lock (fileLock)
            {
                File.AppendAllText(LogFilePath, text.ToString());
            }
        }
        catch
        { }
    }

    private void AddEntry(int level, string message)
    {
        // Retention 1 drops level 1 entries; retention 2 keeps only levels 2 and 3, so a Debug (0)
        // call is dropped; any other value keeps every level.
        switch (ServerSettings.Instance.Retention)
        {
            case 1:
                {
                    if (level == 1)
                    {
                        return;
                    }

                    break;
                }

            case 2:
                {
                    if (level == 2)
                    {
                        break;
                    }

                    if (level == 3)
                    {
                        break;
                    }

                    return;
                }
        }

        lock (entries)
        {
            entries.Add(new LogEntry(level, message));
        }
    }

    public static string LevelName(int level)
    {
        // Levels 0 to 3 have their own names; any other value falls to the default name.
        switch (level)
        {
            case 1:
                {
                    return StringTable.Get(40526);
                }

            default:
                {
                    return StringTable.Get(40518);
                }

            case 0:
                {
                    return StringTable.Get(40512);
                }

            case 2:
                {
                    return StringTable.Get(40514);
                }

            case 3:
                {
                    return StringTable.Get(40516);
                }
        }
    }

    public static string FormatEntry(LogEntry entry)
    {
        // The time stamp is read when the worker formats the entry, not when it was added, so it
        // can lag the call by up to one wake interval.
        return string.Format(StringTable.Get(40536), LevelName(entry.Level), DateTime.Now.ToShortDateString(), DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second, entry.Message);
    }

    public static void OpenLogFile()
    {
        // Opens the file when it exists, otherwise the folder.
        string arguments = File.Exists(LogFilePath) ? string.Format(StringTable.Get(40573), LogFilePath) : LogFolder;

        Process.Start(StringTable.Get(40457), arguments);
    }

    public string ReadLog()
    {
        byte[] buffer = new byte[16384];
        int count;

        lock (fileLock)
        {
            using (FileStream stream = File.Open(LogFilePath, FileMode.OpenOrCreate, FileAccess.Read, FileShare.Read))
            {
                // Returns at most the last 16384 bytes: for a 20000-byte file it seeks to offset
                // 3616 and reads to the end.
                if (stream.Length > buffer.Length)
                {
                    stream.Seek(-1 * buffer.Length, SeekOrigin.End);
                }

                count = stream.Read(buffer, 0, buffer.Length);

                stream.Close();
            }
        }

        return new UTF8Encoding().GetString(buffer, 0, count);
    }

    public void Debug(string message)
    {
        this.AddEntry(0, message);
    }

    public void Warning(string message)
    {
        this.AddEntry(2, message);
    }

    public void Error(string message)
    {
        try
        {
            // Outside an interactive session the message also goes to the event log; failures
            // there are ignored so the entry is still queued at level 3.
            if (!Environment.UserInteractive)
            {
                EventLogWriter.WriteEventLog(message);
            }
        }
        catch
        { }

        this.AddEntry(3, message);
    }

    public void Info(string message)
    {
        this.AddEntry(1, message);
    }

    public void InfoFormat(string format, string arg0)
    {
        this.AddEntry(1, string.Format(format, arg0));
    }

    public void InfoFormat2(string format, string arg0, string arg1)
    {
        this.AddEntry(1, string.Format(format, arg0, arg1));
    }

    public void DebugFormat(string format, string arg0)
    {
        this.Debug(string.Format(format, arg0));
    }

    public void DebugFormat2(string format, string arg0, string arg1)
    {
        this.Debug(string.Format(format, arg0, arg1));
    }

    public void DebugFormatNumber(string format, int arg0)
    {
        this.Debug(string.Format(format, arg0));
    }

    public void Flush(string message)
    { }
}
