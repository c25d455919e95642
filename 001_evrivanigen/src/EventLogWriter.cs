/// <summary>
/// Classe utilizada para auxiliar operações de log de exceções no aplicativo.
/// </summary>
public static class EventLogWriter
{
    public static readonly string EventSourceName = string.Concat(AppConfig.CompanyName, StringTable.Get(38119));

    /// <summary>
    /// Método utilizado para armazenar no log de eventos uma mensagem de erro.
    /// </summary>
    /// <param name="message"> Mensagem que será armazenada no log de eventos. </param>
    public static void WriteEventLog(string message)
    {
        try
        {
            if (!System.Diagnostics.EventLog.SourceExists(EventSourceName))
            {
                System.Diagnostics.EventLog.CreateEventSource(EventSourceName, EventSourceName);
            }

            if (System.Diagnostics.EventLog.SourceExists(EventSourceName))
            {
                System.Diagnostics.EventLog.WriteEntry(EventSourceName, message, System.Diagnostics.EventLogEntryType.Error, 0, 0);
            }
        }
        catch
        {
        }
    }
}
