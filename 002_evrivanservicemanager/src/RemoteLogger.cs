/*
 * Bridges the service and a remote client over a MessageChannel. Outgoing messages are a command
 * string joined to a payload, UTF-8 encoded and sent through WriteMessage. Incoming messages are
 * split into a 12-character command and an argument, then dispatched to ServiceCommands,
 * AppConfig, ConfigStore or the file log. SubscribeEvents lazily creates and connects the shared
 * static channel and hooks both the channel's DataReceived event and FileLogger's EntriesReady
 * event, so file-log entries are relayed as well. A send attempted while the channel is missing or
 * disconnected triggers a resubscribe instead, and that message is not sent.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Timers;

public class RemoteLogger : LoggerBase
{
    /// <summary>
    /// Created once by SubscribeEvents and reused afterwards; only its connection is renewed.
    /// </summary>
    private static MessageChannel channel;
    /// <summary>
    /// Maps each 12-character command key to its case number in OnDataReceived; built lazily on the
    /// first message that passes the length check.
    /// </summary>
    private static Dictionary<string, int> commandIndexes;

    /// <summary>
    /// Relays entries in order, choosing the prefix from Level: levels 0 to 3 each have a fixed
    /// prefix, and any other level reuses level 3's prefix with an extra marker string before the
    /// message. Every entry goes through WriteMessage, so entries forwarded while disconnected are
    /// dropped.
    /// </summary>
    public static void ForwardLogEntries(FileLogger.LogEntry[] entries)
    {
        foreach (FileLogger.LogEntry entry in entries)
        {
            switch (entry.Level)
            {
                // The prefixes for levels 0 and 2 are also the incoming keys that OnDataReceived
                // maps to indexes 0 and 1.
                case 0:
                    WriteMessage(ResourceLookup.GetString(17287), entry.Message);
                    break;

                case 1:
                    WriteMessage(ResourceLookup.GetString(17304), entry.Message);
                    break;

                case 2:
                    WriteMessage(ResourceLookup.GetString(17261), entry.Message);
                    break;

                case 3:
                    WriteMessage(ResourceLookup.GetString(17278), entry.Message);
                    break;

                default:
                    WriteMessage(ResourceLookup.GetString(17278), ResourceLookup.GetString(17267) + entry.Message);
                    break;
            }
        }
    }
    /// <summary>
    /// Can be called repeatedly: the channel is created only when null and connected only when not
    /// connected.
    /// </summary>
    public static void SubscribeEvents()
    {
        if (channel == null)
        {
            channel = new MessageChannel();
        }
        if (!channel.IsConnected)
        {
            channel.Connect(ResourceLookup.GetString(17246));
        }
        // Removing each handler before adding it keeps exactly one subscription per event; without
        // this, every reconnect made through WriteMessage would add another handler and each
        // incoming message or log batch would be processed several times.
        channel.DataReceived -= OnDataReceived;
        channel.DataReceived += OnDataReceived;
        FileLogger.Instance.EntriesReady -= ForwardLogEntries;
        FileLogger.Instance.EntriesReady += ForwardLogEntries;
    }
    /// <summary>
    /// Sends command followed directly by content as one UTF-8 buffer with no separator, so the
    /// receiver must know the command's length; OnDataReceived on this side assumes 12 characters.
    /// </summary>
    public static void WriteMessage(string command, string content)
    {
        // When the channel is absent or down, this only reconnects and returns; the current
        // message is lost, not queued.
        if (channel == null || channel.IsConnected == false)
        {
            SubscribeEvents();
            return;
        }
        // Each send is delayed by about one millisecond, so a batch of N forwarded entries takes
        // at least N milliseconds.
        System.Threading.Thread.Sleep(1);
        // Only NullReferenceException is caught and answered with a resubscribe; other exceptions
        // from Send propagate to the caller, and the failed message is not retried.
        try
        {
            channel.Send(new UTF8Encoding().GetBytes(command + content));
        }
        catch (NullReferenceException)
        {
            SubscribeEvents();
        }
    }

    /// <summary>
    /// Every exception, including those thrown by the commands it calls, is passed to CrashReporter
    /// and swallowed, so a failing message does not stop later ones from being handled.
    /// </summary>
    private static void OnDataReceived(byte[] data)
    {
        try
        {
            string message = new UTF8Encoding().GetString(data);
            // Messages shorter than the command key stored under 17182 are warned about and
            // dropped.
            if (message.Length < ResourceLookup.GetString(17182).Length)
            {
                FileLogger.Instance.Warn(ResourceLookup.GetString(17192) + message);
                return;
            }
            // The first 12 characters are the command and the rest, possibly empty, is the
            // argument; for example, a 20-character message yields a 12-character command and an
            // 8-character argument.
            string command = message.Substring(0, 12);
            string argument = message.Substring(12);
            if (commandIndexes == null)
            {
                // Capacity 29 matches the 29 keys added. Add throws on a duplicate key, and
                // because commandIndexes is assigned only after all adds, such a failure leaves it
                // null so the build is retried on the next message.
                Dictionary<string, int> indexes = new Dictionary<string, int>(29);
                indexes.Add(ResourceLookup.GetString(17287), 0);
                indexes.Add(ResourceLookup.GetString(17261), 1);
                indexes.Add(ResourceLookup.GetString(17171), 2);
                indexes.Add(ResourceLookup.GetString(17182), 3);
                indexes.Add(ResourceLookup.GetString(17124), 4);
                indexes.Add(ResourceLookup.GetString(17145), 5);
                indexes.Add(ResourceLookup.GetString(17098), 6);
                indexes.Add(ResourceLookup.GetString(17119), 7);
                indexes.Add(ResourceLookup.GetString(17104), 8);
                indexes.Add(ResourceLookup.GetString(17061), 9);
                indexes.Add(ResourceLookup.GetString(17078), 10);
                indexes.Add(ResourceLookup.GetString(17035), 11);
                indexes.Add(ResourceLookup.GetString(17052), 12);
                indexes.Add(ResourceLookup.GetString(17041), 13);
                indexes.Add(ResourceLookup.GetString(16994), 14);
                indexes.Add(ResourceLookup.GetString(17015), 15);
                indexes.Add(ResourceLookup.GetString(16968), 16);
                indexes.Add(ResourceLookup.GetString(16989), 17);
                indexes.Add(ResourceLookup.GetString(16942), 18);
                indexes.Add(ResourceLookup.GetString(16931), 19);
                indexes.Add(ResourceLookup.GetString(16948), 20);
                indexes.Add(ResourceLookup.GetString(16905), 21);
                indexes.Add(ResourceLookup.GetString(16922), 22);
                indexes.Add(ResourceLookup.GetString(17903), 23);
                indexes.Add(ResourceLookup.GetString(17888), 24);
                indexes.Add(ResourceLookup.GetString(17909), 25);
                indexes.Add(ResourceLookup.GetString(17862), 26);
                indexes.Add(ResourceLookup.GetString(17883), 27);
                indexes.Add(ResourceLookup.GetString(17836), 28);
                commandIndexes = indexes;
            }
            int index;
            // Unknown commands get -1, which falls to the default branch and logs a warning
            // containing the whole message.
            if (!commandIndexes.TryGetValue(command, out index))
            {
                index = -1;
            }
            switch (index)
            {
                case 0:
                    FileLogger.Instance.Debug(argument);
                    break;

                case 1:
                    FileLogger.Instance.Warn(argument);
                    break;

                case 2:
                    SendDrives();
                    break;

                case 3:
                    ServiceCommands.SendStatus();
                    break;

                case 4:
                    // Replies go out through WriteMessage under their own prefixes, so they are
                    // sent only if the channel is connected at that moment.
                    WriteMessage(ResourceLookup.GetString(17825), VersionInfo.Current);
                    break;

                case 5:
                    ServiceCommands.ApplyStatus(argument);
                    break;

                case 6:
                    ServiceCommands.BeginUpdate();
                    break;

                // Key 17119 is also the prefix SendDriverStatus sends, so the same string serves
                // as an outgoing message and an incoming command.
                case 7:
                    ServiceCommands.EndUpdate();
                    break;

                case 8:
                    ServiceCommands.BeginRefresh();
                    break;

                case 9:
                    ServiceCommands.EndRefresh(argument);
                    break;

                case 10:
                    WriteMessage(ResourceLookup.GetString(17842), AppConfig.Current.Serialize());
                    break;

                case 11:
                    // The in-memory configuration is updated first and then persisted; if
                    // Deserialize throws, nothing is written.
                    AppConfig.Current.Deserialize(argument);
                    AppConfig.Current.WriteToDisk();
                    break;

                case 12:
                    // Replies with one free drive letter per line, each newline-terminated; an
                    // empty set sends only the prefix.
                    StringBuilder letters = new StringBuilder();
                    foreach (string letter in DriveLetters.FreeDriveLetters)
                    {
                        letters.AppendLine(letter);
                    }
                    WriteMessage(ResourceLookup.GetString(17799), letters.ToString());
                    break;

                case 13:
                    // Cases 13 and 15 parse a full MountConfig but pass on only its profile.
                    ServiceCommands.ListBuckets(new MountConfig(argument).profile);
                    break;

                case 14:
                    ServiceCommands.CheckBucket(StorageConnection.FromXml(argument));
                    break;

                case 15:
                    ServiceCommands.CreateBucket(new MountConfig(argument).profile);
                    break;

                case 16:
                    // After each add, update or removal, SendDrives pushes the refreshed drive
                    // list to the peer.
                    ServiceCommands.AddMount(new MountConfig(argument));
                    SendDrives();
                    break;

                case 17:
                    ServiceCommands.UpdateMount(new MountConfig(argument));
                    SendDrives();
                    break;

                case 18:
                    ServiceCommands.RemoveMount(argument);
                    SendDrives();
                    break;

                case 19:
                    ServiceCommands.Mount(argument);
                    break;

                case 20:
                    ServiceCommands.Unmount(argument);
                    break;

                case 21:
                    ServiceCommands.SendUploads();
                    break;

                case 22:
                    // Cases 22 and 23 form a round trip: 22 sends ConfigStore's serialized form,
                    // and 23 parses an argument back and saves it.
                    WriteMessage(ResourceLookup.GetString(17816), ConfigStore.Serialize(ConfigStore.Load()));
                    break;

                case 23:
                    ConfigStore.Save(ConfigStore.Parse(argument));
                    break;

                case 24:
                    ServiceCommands.ApplySettings(argument);
                    break;

                case 25:
                    ServiceCommands.ApplyCacheSettings(argument);
                    break;

                case 26:
                    ServiceCommands.ApplyProxySettings(argument);
                    break;

                case 27:
                    ServiceCommands.ApplyLogSettings(argument);
                    break;

                case 28:
                    ServiceCommands.ApplyLicense(argument);
                    break;

                default:
                    FileLogger.Instance.Warn(ResourceLookup.GetString(17773) + message);
                    break;
            }
        }
        catch (Exception ex)
        {
            CrashReporter.WriteCrashReport(ex);
        }
    }
    public static void LogNumber(int value)
    {
        WriteMessage(ResourceLookup.GetString(17731), value.ToString());
    }
    public static void LogFlagWithText(bool flag, string text)
    {
        // The payload is the boolean as "True" or "False", then a separator string, then the text.
        WriteMessage(ResourceLookup.GetString(17748), flag.ToString() + ResourceLookup.GetString(19594) + text);
    }
    public static void LogFlag(bool flag)
    {
        WriteMessage(ResourceLookup.GetString(17705), flag.ToString());
    }
    public static void SendDriverStatus(string text)
    {
        WriteMessage(ResourceLookup.GetString(17119), text);
    }
    public static void LogInfo(string text)
    {
        WriteMessage(ResourceLookup.GetString(17722), text);
    }
    public static void LogWarning(string text)
    {
        WriteMessage(ResourceLookup.GetString(17679), text);
    }
    public static void LogCondition(bool flag)
    {
        WriteMessage(ResourceLookup.GetString(17664), flag.ToString());
    }
    /// <summary>
    /// When State is 5, bucket names travel one per line in the envelope's Id; any other state
    /// passes the loader to the StorageRequest constructor, so its status and error fields are sent
    /// instead.
    /// </summary>
    public static void SendBucketList(FeedLoader loader)
    {
        if (loader.State != 5)
        {
            WriteMessage(ResourceLookup.GetString(17685), new XmlEnvelope(loader).ToXml());
            return;
        }
        Snapshot[] snapshots = loader.Buckets;
        StringBuilder builder = new StringBuilder();
        foreach (Snapshot snapshot in snapshots)
        {
            builder.AppendLine(snapshot.Name);
        }
        WriteMessage(ResourceLookup.GetString(17685), new XmlEnvelope(builder.ToString()).ToXml());
    }
    public static void SendBucketAccess(ServiceCheck check)
    {
        // When State is 5, the Id carries IsAvailable as "True" or "False"; otherwise the check's
        // status and error fields are sent.
        if (check.State != 5)
        {
            WriteMessage(ResourceLookup.GetString(17638), new XmlEnvelope(check).ToXml());
            return;
        }
        WriteMessage(ResourceLookup.GetString(17638), new XmlEnvelope(check.IsAvailable.ToString()).ToXml());
    }
    public static void SendBucketCreated(ConnectivityCheck check)
    {
        // When State is 5, the reply is an envelope with an empty Id, so only the prefix
        // distinguishes it.
        if (check.State != 5)
        {
            WriteMessage(ResourceLookup.GetString(17659), new XmlEnvelope(check).ToXml());
            return;
        }
        WriteMessage(ResourceLookup.GetString(17659), new XmlEnvelope(string.Empty).ToXml());
    }
    public static void SendDrives()
    {
        // Also invoked after each mount change in OnDataReceived.
        WriteMessage(ResourceLookup.GetString(17612), EntryCache.Serialize());
    }
    /// <summary>
    /// The payload is the header followed by each entry, every one terminated by
    /// Environment.NewLine.
    /// </summary>
    public static void SendUploadList(string header, string[] lines)
    {
        StringBuilder builder = new StringBuilder();
        builder.AppendLine(header);
        foreach (string str in lines)
        {
            builder.AppendLine(str);
        }
        WriteMessage(ResourceLookup.GetString(17601), builder.ToString());
    }
    public static void LogError(string text)
    {
        WriteMessage(ResourceLookup.GetString(17618), text);
    }
}
