public class ErrorReporter
{
    public delegate void ErrorReportHandler(string errorReport);

    public static event ErrorReportHandler ErrorReported;

    public static string ReportDirectory
    {
        get
        {
            string path = System.IO.Path.Combine(Logger.LogFolder, StringTable.Get(37717));
            if (!FileSystemHelper.DirectoryExists(path))
            {
                FileSystemHelper.CreateDirectoryPath(path);
            }
            return path;
        }
    }

    public static string TimestampedReportPath
    {
        get
        {
            System.DateTime now = System.DateTime.Now;
            string fileName = string.Format(StringTable.Get(37728), now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second, now.Millisecond);
            return System.IO.Path.Combine(ReportDirectory, fileName);
        }
    }

    public static void RegisterGlobalHandlers()
    {
        System.Windows.Forms.Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(OnThreadException);
        System.AppDomain.CurrentDomain.UnhandledException += new System.UnhandledExceptionEventHandler(OnUnhandledException);
    }

    private static void OnThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
    {
        WriteErrorReport(e.Exception);
    }

    private static void OnUnhandledException(object sender, System.UnhandledExceptionEventArgs e)
    {
        WriteErrorReport((System.Exception)e.ExceptionObject);
    }

    public static void WriteErrorReport(System.Exception exception)
    {
        var report = new System.Text.StringBuilder();
        report.AppendFormat(StringTable.Get(37652), AppConfig.CompanyName, AppConfig.ProductName, AppConfig.ElevationStatus);
        report.AppendFormat(StringTable.Get(37687), exception.GetType());
        report.AppendFormat(StringTable.Get(37688), exception.Message);
        report.AppendFormat(StringTable.Get(37632), exception.StackTrace);
        if (exception.InnerException != null)
        {
            report.AppendFormat(StringTable.Get(38104), exception.InnerException.ToString());
        }

        try
        {
            bool alreadySaved = false;
            string[] files = System.IO.Directory.GetFiles(ReportDirectory);
            for (int index = 0; index < files.Length; index++)
            {
                if (report.ToString() == System.IO.File.ReadAllText(files[index]))
                {
                    alreadySaved = true;
                    break;
                }
            }

            if (!alreadySaved)
            {
                System.IO.File.WriteAllText(TimestampedReportPath, report.ToString());
            }
        }
        catch
        {
        }

        try
        {
            if (System.Environment.UserInteractive)
            {
                HostClient.SendWarningLog(report.ToString());
            }
            else
            {
                Logger.Instance.Error(report.ToString());
            }
        }
        catch (System.Exception ex)
        {
            EventLogWriter.WriteEventLog(ex.ToString());
        }

        report.AppendFormat(StringTable.Get(38113), Client.IsDownloaded(false));

        var handler = ErrorReported;
        if (handler != null)
        {
            handler(report.ToString());
        }
    }
}
