using System.Diagnostics;

public static class EventLogWriter
{
    public static readonly string EventSourceName = AppInfo.CompanyName + "logFromSyncClient";

    /// <summary>
    /// Logs the specified text.
    /// </summary>
    /// <param name="text">The text.</param>
    public static void WriteEventEntry(string text)
    {
        try
        {

            if (!EventLog.SourceExists(EventSourceName))
            {
                EventLog.CreateEventSource(EventSourceName, EventSourceName);
            }

            if (EventLog.SourceExists(EventSourceName))
            {
                EventLog.WriteEntry(EventSourceName, text, EventLogEntryType.Error, 0, 0);
            }
        }
        catch
        {
        }
    }


}
