using System;
using System.Collections.Generic;
using System.Text;

public class HostClient : LoggerBase
{
    private const int LevelDebug = 0;

    private const int LevelInfo = 1;

    private const int LevelError = 2;

    private const int LevelFatal = 3;

    public delegate void LogEntryHandler(FileLogger.LogEntry entry);

    public static LogEntryHandler LogEntryReceived;

    public delegate void DrivesHandler(MountConfig[] drives);

    public static DrivesHandler DrivesReceived;

    public delegate void DaysLeftHandler(int days_left);

    public static DaysLeftHandler DaysLeftReceived;

    public delegate void ParameterHandler(string parameter);

    public static ParameterHandler ParameterReceived;

    public static ParameterHandler TextReceived;

    public static ParameterHandler TokenReceived;

    public static ParameterHandler MessageReceived;

    public delegate void RegistrationHandler(bool registered, int key_state);

    public static RegistrationHandler RegistrationReceived;

    public delegate void FlagHandler(bool b);

    public static FlagHandler FlagReceived;

    public static FlagHandler StatusReceived;

    public delegate void SettingsHandler(AppConfig settings);

    public static SettingsHandler SettingsReceived;

    public delegate void ItemsHandler(string[] items);

    public static ItemsHandler ItemsReceived;

    public delegate void ReportHandler(XmlEnvelope msg);

    public static ReportHandler ReportReceived;

    public static ReportHandler ResultReceived;

    public static ReportHandler StateReceived;

    public delegate void UploadsHandler(String drive_id, StoredEntry[] uploads);

    public static UploadsHandler UploadsReceived;

    public delegate void HeadersHandler(ConfigEntry[] headers);

    public static HeadersHandler HeadersReceived;

    public static ParameterHandler DetailReceived;

    private static MessageChannel pipe = null;

    private HostClient()
    {
    }

    private static void RaiseLogEntry(FileLogger.LogEntry entry)
    {
        if (LogEntryReceived != null) LogEntryReceived(entry);
    }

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
            RaiseLogEntry(new FileLogger.LogEntry(LevelError, ResourceLookup.GetString(17575) + ex.ToString()));
        }
    }

    private static void OnDataReceived(byte[] data)
    {
        try
        {
            Encoding encoding = new UTF8Encoding();
            String s = encoding.GetString(data);

            if (s.Length < ResourceLookup.GetString(17182).Length)
            {
                FileLogger.Instance.Warn(ResourceLookup.GetString(17536) + s);
                return;
            }

            String command = s.Substring(0, 12);
            String ss = s.Substring(12);
            String[] sss;
            List<String> srl;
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
                if (MessageReceived != null) MessageReceived(ss);
            }
            else if (command == ResourceLookup.GetString(17748))
            {
                if (RegistrationReceived != null)
                {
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
                if (ParameterReceived != null) ParameterReceived(ss);
            }
            else if (command == ResourceLookup.GetString(17842))
            {
                if (SettingsReceived != null) SettingsReceived(AppConfig.b(ss));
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
                RaiseLogEntry(new FileLogger.LogEntry(LevelDebug, ss));
            }
            else if (command == ResourceLookup.GetString(17304))
            {
                RaiseLogEntry(new FileLogger.LogEntry(LevelInfo, ss));
            }
            else if (command == ResourceLookup.GetString(17261))
            {
                RaiseLogEntry(new FileLogger.LogEntry(LevelError, ss));
            }
            else if (command == ResourceLookup.GetString(17278))
            {
                RaiseLogEntry(new FileLogger.LogEntry(LevelFatal, ss));
            }
            else if (command == ResourceLookup.GetString(17799))
            {
                if (ItemsReceived != null)
                {
                    srl = new List<String>();

                    foreach (String s4 in ss.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        srl.Add(s4);
                    }

                    ItemsReceived(srl.ToArray());
                }
            }
            else if (command == ResourceLookup.GetString(17685))
            {
                if (ReportReceived != null)
                {
                    msg = XmlEnvelope.ParseXml(ss);
                    if (msg.HasContent)
                    {
                        ReportReceived(msg);
                        return;
                    }

                    List<String> vals = new List<String>();
                    foreach (String s5 in msg.Id.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        vals.Add(s5);
                    }

                    msg.Tag = vals.ToArray();
                    ReportReceived(msg);
                }
            }
            else if (command == ResourceLookup.GetString(17638))
            {
                if (ResultReceived != null)
                {
                    msg = XmlEnvelope.ParseXml(ss);
                    if (msg.HasContent)
                    {
                        ResultReceived(msg);
                        return;
                    }

                    msg.Tag = Boolean.Parse(msg.Id);
                    ResultReceived(msg);
                }
            }
            else if (command == ResourceLookup.GetString(17659))
            {
                if (StateReceived != null)
                {
                    StateReceived(XmlEnvelope.ParseXml(ss));
                }
            }
            else if (command == ResourceLookup.GetString(17601))
            {
                if (UploadsReceived != null)
                {
                    List<StoredEntry> upload_list = new List<StoredEntry>();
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
                RaiseLogEntry(new FileLogger.LogEntry(LevelError, ResourceLookup.GetString(17526) + s));
            }
        }
        catch (Exception ex)
        {
            RaiseLogEntry(new FileLogger.LogEntry(LevelError, ResourceLookup.GetString(17453) + ex.ToString()));
        }
    }

    private static void Send(String command, String payload)
    {
        try
        {
            Connect();
            if (pipe != null && pipe.IsConnected)
            {
                byte[] bda = new UTF8Encoding().GetBytes(command + payload);
                pipe.Send(bda);
                System.Threading.Thread.Sleep(1);
                return;
            }
        }
        catch (Exception ex)
        {
            RaiseLogEntry(new FileLogger.LogEntry(LevelError, ResourceLookup.GetString(17414) + ex.ToString()));
        }
    }

    public static void SendHeartbeat()
    {
        Send(ResourceLookup.GetString(17171), null);
    }

    public static void SendRefresh()
    {
        Send(ResourceLookup.GetString(17182), null);
    }

    public static void SendQueryState()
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

    public static void SendPath(String text)
    {
        Send(ResourceLookup.GetString(17287), text);
    }

    public static void SendName(String text)
    {
        Send(ResourceLookup.GetString(17261), text);
    }

    public static void SendSync()
    {
        Send(ResourceLookup.GetString(17104), null);
    }

    public static void SendFourFields(String first, String second, String third, String fourth)
    {
        Send(ResourceLookup.GetString(17061), new XmlEnvelope(first) { Status = second, Path = third, Description = fourth }.ToXml());
    }

    public static void SendStop()
    {
        Send(ResourceLookup.GetString(17052), null);
    }

    public static void SendDrive(MountConfig drive)
    {
        Send(ResourceLookup.GetString(17041), drive.SaveToXml());
    }

    public static void SendAction(StorageConnection connection)
    {
        Send(ResourceLookup.GetString(16994), connection.ToXml());
    }

    public static void SendDriveCheck(MountConfig drive)
    {
        Send(ResourceLookup.GetString(17015), drive.SaveToXml());
    }

    public static void SendDriveInfo(MountConfig drive)
    {
        Send(ResourceLookup.GetString(16968), drive.SaveToXml());
    }

    public static void SendDriveRemove(MountConfig drive)
    {
        Send(ResourceLookup.GetString(16989), drive.SaveToXml());
    }

    public static void SendKey(String text)
    {
        Send(ResourceLookup.GetString(16942), text);
    }

    public static void SendValue(String text)
    {
        Send(ResourceLookup.GetString(16931), text);
    }

    public static void SendTag(String text)
    {
        Send(ResourceLookup.GetString(16948), text);
    }

    public static void SendLogout()
    {
        Send(ResourceLookup.GetString(16905), null);
    }

    public static void SendOpen()
    {
        Send(ResourceLookup.GetString(16922), null);
    }

    public static void SendHeaders(ConfigEntry[] headers)
    {
        Send(ResourceLookup.GetString(17903), ConfigStore.Serialize(headers));
    }

    public static void SendUpload(String text)
    {
        Send(ResourceLookup.GetString(17888), text);
    }

    public static void SendDownload(String text)
    {
        Send(ResourceLookup.GetString(17909), text);
    }

    public static void SendDelete(String text)
    {
        Send(ResourceLookup.GetString(17862), text);
    }

    public static void SendRename(String text)
    {
        Send(ResourceLookup.GetString(17883), text);
    }

    public static void SendCreate(String text)
    {
        Send(ResourceLookup.GetString(17836), text);
    }
}
