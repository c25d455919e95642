/*
 * Buffers log messages in memory and flushes them from a background thread to a file under the
 * configuration directory. Callers use the Debug, Info, Warn and Error methods on the lazily
 * created singleton. AddEntry filters each message by the configured level and appends it under a
 * lock on the entry list. About every 900 ms, the worker gives EntriesReady subscribers a copy of
 * the pending entries, appends them to the file when file logging is on, and then clears the list.
 * ReadLog and the file append share fileLock, so a read never overlaps a write.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;

public sealed class FileLogger
{
    /// <summary>
    /// Level is 0 for debug, 1 for info, 2 for warn and 3 for error, as the public logging methods
    /// pass it.
    /// </summary>
    public class LogEntry
    {
        public int   Level;
        public string    Message;

        public LogEntry(int level, string message)
        {
            this.Level = level; this.Message = message;
        }
    }

    public delegate void EntriesHandler(LogEntry[] LogEntries);

    private event EntriesHandler        entriesReady;
    public  event EntriesHandler        EntriesReady
    {
        // Synchronized accessors lock on the logger instance, so subscribe and unsubscribe calls
        // from different threads run one at a time.
        [MethodImpl(MethodImplOptions.Synchronized)]
        add { entriesReady += value; }
        [MethodImpl(MethodImplOptions.Synchronized)]
        remove { entriesReady -= value; }
    }

    public static string        LogFolder
    {
        get
        {
            string folder = Path.Combine(AppConfig.GetConfigDirectory(), ResourceLookup.GetString(26511));

            // This runs on every access: the folder is the config directory joined with a resource
            // name, and it is created if it is missing.
            if (PathUtil.DirectoryExists(folder) == false) PathUtil.EnsureDirectoryExists(folder);

            return folder;
        }
    }

    private static object   syncRoot = new object();
    /// <summary>
    /// The constructor sets this, so LogFilePath stays null until Instance is first read.
    /// </summary>
    private static string   logFilePath = null;

    public static string    LogFilePath           { get { return logFilePath; } }
    public static FileLogger         Instance
    {
        get
        {
            // Double-checked locking: the volatile field lets the unlocked check see a fully built
            // logger, and the second check inside the lock stops two threads from each creating
            // one.
            if (instance == null)
            {
                lock (syncRoot)
                {
                    if (instance == null) instance = new FileLogger();
                }
            }

            return instance;
        }
    }

    private static volatile FileLogger           instance;

    private object                      fileLock;
    private List<LogEntry>              entries;
    private Thread                      workerThread;

    private FileLogger()
    {
        fileLock = new object();
        entries = new List<LogEntry>(1024);

        logFilePath = Path.Combine(LogFolder, Path.GetFileName(Process.GetCurrentProcess().ProcessName));
        // Appends a suffix formatted from the construction date's year, month and day; the path is
        // then fixed for the logger's lifetime.
        logFilePath += string.Format(ResourceLookup.GetString(26504), DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);

        // cleanup

        try
        {
            // Deletes each file in the log folder last written more than seven days ago. The first
            // failure ends the cleanup quietly, and construction carries on.
            string[]    files = Directory.GetFiles(LogFolder);
            for (int i = 0; i < files.Length; i++)
            {
                string  file = files[i];
                TimeSpan    age = DateTime.Now - new FileInfo(file).LastWriteTime;

                if (age.TotalDays > 7) File.Delete(file);
            }
        }
        catch {}

        workerThread = new Thread(new ThreadStart(this.ProcessLoop));
        // As a background thread, the endless loop does not keep the process alive at exit.
        workerThread.IsBackground = true;
        workerThread.Start();
    }
    private void    ProcessLoop()
    {
        while (true)
        {
            Thread.Sleep(900);

            // An exception goes to CrashReporter and the loop keeps running. If the exception
            // comes before Clear, the entries stay for the next pass.
            try
            {
                if (entries.Count <= 0) continue;
                lock (entries)
                {
                    // Subscribers run on the worker thread while the list is locked, so callers
                    // that log block until the subscribers return.
                    if (entriesReady != null) entriesReady(entries.ToArray());
                    this.WriteEntries();
                    // Clearing inside the same lock after the write means no entry added in the
                    // meantime is dropped unwritten.
                    entries.Clear();
                }
            }
            catch (Exception ex) { CrashReporter.WriteCrashReport(ex); }
        }
    }

    private void    WriteEntries()
    {
        try
        {
            // When file logging is off, entries still reach EntriesReady and are then cleared
            // without being written.
            if (AppConfig.Current.LogToFile.BoolValue)
            {
                StringBuilder                       text = new StringBuilder();
                
                // Taking this lock again is allowed, because ProcessLoop already holds it on the
                // same thread.
                lock (entries)
                {
                    foreach (LogEntry entry in entries)
                    {
                        text.AppendLine(FormatEntry(entry));
                    }
                }

                // Append errors are swallowed, and ProcessLoop then clears that batch anyway.
                lock (fileLock) File.AppendAllText(LogFilePath, text.ToString());
            }
        }
        catch { }
    }
    private void    AddEntry(int level, string message)
    {
        // LogLevel 1 drops only info messages. LogLevel 2 keeps only warnings and errors, so Debug
        // and Info are dropped. Any other LogLevel keeps every level.
        if (1 == AppConfig.Current.LogLevel && 1 == level) return;
        if (2 == AppConfig.Current.LogLevel && 2 != level && 3 != level) return;

        lock (entries) entries.Add(new LogEntry(level, message));
    }

    public static string     LevelName(int level)
    {
        switch (level)
        {
            case 1: return ResourceLookup.GetString(26479);
            case 0: return ResourceLookup.GetString(26477);
            case 2: return ResourceLookup.GetString(26475);
            case 3: return ResourceLookup.GetString(26473);
            // Any level outside 0 to 3 gets one shared fallback name.
            default: return ResourceLookup.GetString(26471);
        }
    }

    public static string    FormatEntry(LogEntry entry)
    {
        // The date and time come from the clock when the entry is formatted at flush time, not
        // when the message was logged.
        return string.Format(ResourceLookup.GetString(26469), LevelName(entry.Level), DateTime.Now.ToShortDateString(), DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second, entry.Message);
    }

    public static void      OpenLogFile()
    {
        // If the log file exists, it is passed inside a resource format string; otherwise the
        // program is given the log folder.
        string arguments = System.IO.File.Exists(LogFilePath) ? string.Format(ResourceLookup.GetString(26462), LogFilePath) : LogFolder;

        Process.Start(ResourceLookup.GetString(26450), arguments);
    }

    public string       ReadLog()
    {
        byte[]      buffer = new byte[16384];
        int         count;

        lock (fileLock)
        {
            using (FileStream stream = File.Open(LogFilePath, FileMode.OpenOrCreate, FileAccess.Read, FileShare.Read))
            {
                // Only the tail is read: for a 40000-byte log, the stream seeks to offset 23616
                // and reads the last 16384 bytes.
                if (stream.Length > buffer.Length) stream.Seek(-1 * buffer.Length, SeekOrigin.End);
                count = stream.Read(buffer, 0, buffer.Length);
                stream.Close();
            }
        }

        // Only the bytes actually read are decoded, so a short file yields a short string.
        return new System.Text.UTF8Encoding().GetString(buffer, 0, count);
    }

    public void     Debug(string message)
    {
        this.AddEntry(0, message);
    }
    public void     Warn(string message)
    {
        this.AddEntry(2, message);
    }
    public void     Error(string message)
    {
        try
        {
            // When the process is not user-interactive, errors also go to the event log writer.
            // Its failures are ignored, so the file log still gets the entry.
            if (Environment.UserInteractive == false)
            {
                EventLogWriter.WriteEventEntry(message);
            }
        }
        catch { }

        this.AddEntry(3, message);
    }
    public void     Info(string message)
    {
        this.AddEntry(1, message);
    }
    /// <summary>
    /// These format helpers build the text before AddEntry's level filter runs, so the formatting
    /// is done even for dropped messages.
    /// </summary>
    public void     InfoFormat(string format, string arg)
    {
        this.AddEntry(1, string.Format(format, arg));
    }
    public void     InfoFormat2(string format, string arg1, string arg2)
    {
        this.AddEntry(1, string.Format(format, arg1, arg2));
    }
    public void     DebugFormat(string format, string arg)
    {
        this.Debug(string.Format(format, arg));
    }
    public void     DebugFormat2(string format, string arg1, string arg2)
    {
        this.Debug(string.Format(format, arg1, arg2));
    }
    public void     DebugFormatInt(string format, int arg)
    {
        this.Debug(string.Format(format, arg));
    }

    /// <summary>
    /// Accepts a message and discards it without logging.
    /// </summary>
    public void     Noop(string message)
    {
    }
}
