/*
 * Acts as the client end of a message channel. Outgoing requests are a command string plus an
 * optional payload, sent as UTF-8 bytes. Incoming messages are split into a 12-character command
 * and a payload, then routed to static delegate fields that callers subscribe to. All state is
 * static and shared: the single MessageChannel in pipe is created lazily by Connect, and Send
 * calls Connect first, so no separate connect call is needed before sending. Failures while
 * connecting, sending or parsing become warning log entries instead of exceptions.
 */
using System;
using System.Collections.Generic;
using System.Text;

public class HostClient : LoggerBase
{
    /// <summary>
    /// Severity values passed to FileLogger.LogEntry, from debug (0) up to error (3). The four log
    /// commands received from the channel map onto them one to one.
    /// </summary>
    private const int LevelDebug = 0;

    private const int LevelInfo = 1;

    private const int LevelWarn = 2;

    private const int LevelError = 3;

    public delegate void LogEntryHandler(FileLogger.LogEntry entry);

    /// <summary>
    /// Public static subscriber slots for incoming messages, so any caller can replace or chain
    /// handlers. When a slot is null, the matching message is dropped without parsing its payload.
    /// </summary>
    public static LogEntryHandler LogEntryReceived;

    public delegate void DrivesHandler(MountConfig[] drives);

    public static DrivesHandler DrivesReceived;

    public delegate void DaysLeftHandler(int days_left);

    public static DaysLeftHandler DaysLeftReceived;

    public delegate void ParameterHandler(string parameter);

    public static ParameterHandler DriverStatusReceived;

    public static ParameterHandler TextReceived;

    public static ParameterHandler TokenReceived;

    public static ParameterHandler VersionReceived;

    public delegate void RegistrationHandler(bool registered, int key_state);

    public static RegistrationHandler RegistrationReceived;

    public delegate void FlagHandler(bool b);

    public static FlagHandler FlagReceived;

    public static FlagHandler StatusReceived;

    public delegate void SettingsHandler(AppConfig settings);

    public static SettingsHandler SettingsReceived;

    public delegate void ItemsHandler(string[] items);

    public static ItemsHandler FreeLettersReceived;

    public delegate void ReportHandler(XmlEnvelope msg);

    public static ReportHandler BucketListReceived;

    public static ReportHandler BucketAccessReceived;

    public static ReportHandler BucketCreatedReceived;

    public delegate void UploadsHandler(String drive_id, StoredEntry[] uploads);

    public static UploadsHandler UploadsReceived;

    public delegate void HeadersHandler(ConfigEntry[] headers);

    public static HeadersHandler HeadersReceived;

    public static ParameterHandler DetailReceived;

    /// <summary>
    /// The one shared channel. It stays null until the first Connect; after that the same instance
    /// is reused and only reconnected when IsConnected is false.
    /// </summary>
    private static MessageChannel pipe = null;

    private HostClient()
    {
    }

    private static void RaiseLogEntry(FileLogger.LogEntry entry)
    {
        if (LogEntryReceived != null) LogEntryReceived(entry);
    }

    /// <summary>
    /// Creates the channel on first use and hooks OnDataReceived once, because the subscription
    /// sits inside the null check. Later calls only reconnect a dropped channel. Exceptions are
    /// logged as warnings and swallowed, so the call itself never tells the caller whether it
    /// succeeded.
    /// </summary>
    public static void Connect()
    {
        try
        {
            if (pipe == null)
            {
                pipe = new MessageChannel(false);
                pipe.DataReceived += new MessageChannel.DataHandler(OnDataReceived);
            }

            if (!pipe.IsConnected)
            {
                pipe.Connect(ResourceLookup.GetString(17246));
            }
        }
        catch (Exception ex)
        {
            RaiseLogEntry(new FileLogger.LogEntry(LevelWarn, ResourceLookup.GetString(17575) + ex.ToString()));
        }
    }

    /// <summary>
    /// Decodes one received buffer as UTF-8 and dispatches on its command; ss is the payload, and
    /// its format depends on the command. Any exception from parsing or from a handler is caught at
    /// the end and logged as a warning.
    /// </summary>
    private static void OnDataReceived(byte[] data)
    {
        try
        {
            String message = new UTF8Encoding().GetString(data);

            // Messages shorter than resource string 17182 are rejected before Substring. They are
            // reported through FileLogger.Instance directly, not to LogEntryReceived subscribers.
            if (message.Length < ResourceLookup.GetString(17182).Length)
            {
                FileLogger.Instance.Warn(ResourceLookup.GetString(17536) + message);
                return;
            }

            // The command is always characters 0 to 11. For example, a 20-character message yields
            // a 12-character command and an 8-character payload.
            String command = message.Substring(0, 12);
            String ss = message.Substring(12);
            String[] sss;
            List<String> letters;
            XmlEnvelope msg;

            if (command == ResourceLookup.GetString(17612))
            {
                if (DrivesReceived != null) DrivesReceived(EntryCache.Load(ss));
            }
            else if (command == ResourceLookup.GetString(17731))
            {
                if (DaysLeftReceived != null) DaysLeftReceived(int.Parse(ss));
            }
            else if (command == ResourceLookup.GetString(17825))
            {
                if (VersionReceived != null) VersionReceived(ss);
            }
            else if (command == ResourceLookup.GetString(17748))
            {
                if (RegistrationReceived != null)
                {
                    // The payload is two colon-separated fields, with empty fields dropped.
                    // "true:abc" gives Boolean.Parse("true") and the key state FindKey returns for
                    // "abc". A missing second field throws, and the outer catch logs it.
                    sss = ss.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
                    RegistrationReceived(Boolean.Parse(sss[0]), new KeyedStrings(null).FindKey(sss[1]));
                }
            }
            else if (command == ResourceLookup.GetString(17705))
            {
                if (StatusReceived != null) StatusReceived(Boolean.Parse(ss));
            }
            else if (command == ResourceLookup.GetString(17119))
            {
                if (DriverStatusReceived != null) DriverStatusReceived(ss);
            }
            else if (command == ResourceLookup.GetString(17842))
            {
                if (SettingsReceived != null) SettingsReceived(AppConfig.FromXml(ss));
            }
            else if (command == ResourceLookup.GetString(17722))
            {
                if (TextReceived != null) TextReceived(ss);
            }
            else if (command == ResourceLookup.GetString(17679))
            {
                if (TokenReceived != null) TokenReceived(ss);
            }
            else if (command == ResourceLookup.GetString(17664))
            {
                if (FlagReceived != null) FlagReceived(Boolean.Parse(ss));
            }
            else if (command == ResourceLookup.GetString(17287))
            {
                // The four log commands use the whole payload as the message text and differ only
                // in the level attached.
                RaiseLogEntry(new FileLogger.LogEntry(LevelDebug, ss));
            }
            else if (command == ResourceLookup.GetString(17304))
            {
                RaiseLogEntry(new FileLogger.LogEntry(LevelInfo, ss));
            }
            else if (command == ResourceLookup.GetString(17261))
            {
                RaiseLogEntry(new FileLogger.LogEntry(LevelWarn, ss));
            }
            else if (command == ResourceLookup.GetString(17278))
            {
                RaiseLogEntry(new FileLogger.LogEntry(LevelError, ss));
            }
            else if (command == ResourceLookup.GetString(17799))
            {
                if (FreeLettersReceived != null)
                {
                    letters = new List<String>();

                    // Line-separated payload. RemoveEmptyEntries drops blank lines and the gap
                    // inside "\r\n", so "X\r\nY\r\n" gives exactly two items.
                    foreach (String letter in ss.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        letters.Add(letter);
                    }

                    FreeLettersReceived(letters.ToArray());
                }
            }
            else if (command == ResourceLookup.GetString(17685))
            {
                if (BucketListReceived != null)
                {
                    msg = XmlEnvelope.ParseXml(ss);
                    // Error envelopes are forwarded unchanged so the subscriber can check
                    // HasError. Only successful replies get Tag set to the lines of Id as a string
                    // array.
                    if (msg.HasError)
                    {
                        BucketListReceived(msg);
                        return;
                    }

                    List<String> vals = new List<String>();
                    foreach (String line in msg.Id.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        vals.Add(line);
                    }

                    msg.Tag = vals.ToArray();
                    BucketListReceived(msg);
                }
            }
            else if (command == ResourceLookup.GetString(17638))
            {
                if (BucketAccessReceived != null)
                {
                    msg = XmlEnvelope.ParseXml(ss);
                    if (msg.HasError)
                    {
                        BucketAccessReceived(msg);
                        return;
                    }

                    // On success Tag holds a bool parsed from Id. An Id that Boolean.Parse rejects
                    // throws, and the outer catch logs it as a warning.
                    msg.Tag = Boolean.Parse(msg.Id);
                    BucketAccessReceived(msg);
                }
            }
            else if (command == ResourceLookup.GetString(17659))
            {
                if (BucketCreatedReceived != null)
                {
                    BucketCreatedReceived(XmlEnvelope.ParseXml(ss));
                }
            }
            else if (command == ResourceLookup.GetString(17601))
            {
                if (UploadsReceived != null)
                {
                    List<StoredEntry> upload_list = new List<StoredEntry>();
                    // The first non-empty line is the drive id and each later line is one
                    // StoredEntry in XML. "D1\r\n<a/>\r\n<b/>" gives drive "D1" with two entries.
                    // An empty payload returns without calling the handler.
                    String[] drive_and_uploads = ss.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

                    if (drive_and_uploads.Length < 1)
                    {
                        return;
                    }

                    String drive_id = drive_and_uploads[0];

                    for (int i = 1; i < drive_and_uploads.Length; ++i)
                    {
                        upload_list.Add(StoredEntry.FromXml(drive_and_uploads[i]));
                    }

                    UploadsReceived(drive_id, upload_list.ToArray());
                }
            }
            else if (command == ResourceLookup.GetString(17816))
            {
                if (HeadersReceived != null)
                {
                    HeadersReceived(ConfigStore.Parse(ss));
                }
            }
            else if (command == ResourceLookup.GetString(17618))
            {
                if (DetailReceived != null)
                {
                    DetailReceived(ss);
                }
            }
            else
            {
                // An unknown command is only logged as a warning with the full message; nothing
                // else happens.
                RaiseLogEntry(new FileLogger.LogEntry(LevelWarn, ResourceLookup.GetString(17526) + message));
            }
        }
        catch (Exception ex)
        {
            RaiseLogEntry(new FileLogger.LogEntry(LevelWarn, ResourceLookup.GetString(17453) + ex.ToString()));
        }
    }

    /// <summary>
    /// Each Send* method ends here. It calls Connect first, then writes command plus payload as one
    /// UTF-8 buffer. A null payload concatenates as empty, so Send(cmd, null) sends just the
    /// command. If the channel is still not connected, the message is dropped silently.
    /// </summary>
    private static void Send(String command, String payload)
    {
        try
        {
            Connect();
            if (pipe != null && pipe.IsConnected)
            {
                pipe.Send(new UTF8Encoding().GetBytes(command + payload));
                // Pauses the calling thread about a millisecond after each write, spacing out
                // rapid successive sends.
                System.Threading.Thread.Sleep(1);
                return;
            }
        }
        catch (Exception ex)
        {
            RaiseLogEntry(new FileLogger.LogEntry(LevelWarn, ResourceLookup.GetString(17414) + ex.ToString()));
        }
    }

    public static void SendDrivesRequest()
    {
        Send(ResourceLookup.GetString(17171), null);
    }

    public static void SendDriverStatusRequest()
    {
        // Uses the same resource string that OnDataReceived uses as its minimum message length.
        Send(ResourceLookup.GetString(17182), null);
    }

    public static void SendVersionRequest()
    {
        Send(ResourceLookup.GetString(17124), null);
    }

    public static void SendNote(String text)
    {
        Send(ResourceLookup.GetString(17145), text);
    }

    public static void SendRegistrationRequest()
    {
        Send(ResourceLookup.GetString(17098), null);
    }

    public static void SendResetSession()
    {
        // Shares its command string with the driver-status branch of OnDataReceived, so this
        // command name travels in both directions.
        Send(ResourceLookup.GetString(17119), null);
    }

    public static void SendSettingsRequest()
    {
        Send(ResourceLookup.GetString(17078), null);
    }

    public static void SendSettings(AppConfig settings)
    {
        Send(ResourceLookup.GetString(17035), settings.Serialize());
    }

    public static void SendDebugLog(String text)
    {
        // Uses the command string that OnDataReceived maps to a debug entry; SendWarningLog below
        // mirrors the warning branch.
        Send(ResourceLookup.GetString(17287), text);
    }

    public static void SendWarningLog(String text)
    {
        Send(ResourceLookup.GetString(17261), text);
    }

    public static void SendSync()
    {
        Send(ResourceLookup.GetString(17104), null);
    }

    public static void SendFourFields(String first, String second, String third, String fourth)
    {
        // Packs four strings into one XmlEnvelope: the first goes to the constructor and the
        // others to Status, Path and Description. The envelope is then sent as XML.
        Send(ResourceLookup.GetString(17061), new XmlEnvelope(first) { Status = second, Path = third, Description = fourth }.ToXml());
    }

    public static void SendFreeLettersRequest()
    {
        Send(ResourceLookup.GetString(17052), null);
    }

    public static void SendListBucketsRequest(MountConfig drive)
    {
        // These requests return nothing. Any result can only come back as a separate message
        // through OnDataReceived and the delegates above.
        Send(ResourceLookup.GetString(17041), drive.SaveToXml());
    }

    public static void SendCheckBucketRequest(StorageConnection connection)
    {
        Send(ResourceLookup.GetString(16994), connection.ToXml());
    }

    public static void SendCreateBucketRequest(MountConfig drive)
    {
        Send(ResourceLookup.GetString(17015), drive.SaveToXml());
    }

    public static void SendAddDrive(MountConfig drive)
    {
        Send(ResourceLookup.GetString(16968), drive.SaveToXml());
    }

    public static void SendUpdateDrive(MountConfig drive)
    {
        Send(ResourceLookup.GetString(16989), drive.SaveToXml());
    }

    public static void SendRemoveDrive(String text)
    {
        // Remove, mount and unmount send a plain string payload as-is, unlike add and update,
        // which serialize a whole MountConfig.
        Send(ResourceLookup.GetString(16942), text);
    }

    public static void SendMountDrive(String text)
    {
        Send(ResourceLookup.GetString(16931), text);
    }

    public static void SendUnmountDrive(String text)
    {
        Send(ResourceLookup.GetString(16948), text);
    }

    public static void SendUploadsRequest()
    {
        Send(ResourceLookup.GetString(16905), null);
    }

    public static void SendHeadersRequest()
    {
        Send(ResourceLookup.GetString(16922), null);
    }

    public static void SendHeaders(ConfigEntry[] headers)
    {
        // Headers travel as ConfigStore.Serialize text, the counterpart of the ConfigStore.Parse
        // call used when headers are received.
        Send(ResourceLookup.GetString(17903), ConfigStore.Serialize(headers));
    }

    public static void SendSettingsText(String text)
    {
        Send(ResourceLookup.GetString(17888), text);
    }

    public static void SendCacheSettings(String text)
    {
        Send(ResourceLookup.GetString(17909), text);
    }

    public static void SendProxySettings(String text)
    {
        Send(ResourceLookup.GetString(17862), text);
    }

    public static void SendLogSettings(String text)
    {
        Send(ResourceLookup.GetString(17883), text);
    }

    public static void SendCreate(String text)
    {
        Send(ResourceLookup.GetString(17836), text);
    }
}
