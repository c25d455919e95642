using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;

public class CrashReporter
{
    public delegate void ErrorReportHandler(string error_report);
    private static ErrorReportHandler Report;
    public static event ErrorReportHandler ErrorReported
    {
        [MethodImpl(MethodImplOptions.Synchronized)]
        add
        {
            Report += value;
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        remove
        {
            Report -= value;
        }
    }
    /// <summary>
    /// Gets the folder where the saved reports are.
    /// </summary>
    public static string CrashLogFolder
    {
        get
        {
            string folder = Path.Combine(FileLogger.LogFolder, "Reports");
            if (!PathUtil.DirectoryExists(folder))
            {
                PathUtil.EnsureDirectoryExists(folder);
            }
            return folder;
        }
    }
    public static string CrashLogFilePath
    {
        get
        {
            DateTime now = DateTime.Now;
            return Path.Combine(CrashLogFolder, string.Format("{0}_{1}_{2}_{3}_{4}_{5}_{6}.txt", now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second, now.Millisecond));
        }
    }
    /// <summary>
    /// Adds the exception handlers.
    /// </summary>
    public static void Register()
    {
        Application.ThreadException += Application_ThreadException;
        AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
    }


    /// <summary>
    /// Handles the UnhandledException event of the CurrentDomain control.
    /// </summary>
    /// <param name="sender">The <see cref="System.Object"/> instance containing the event data.</param>
    /// <param name="e">The <see cref="System.UnhandledExceptionEventArgs"/> instance containing the event data.</param>
    static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
        WriteCrashReport((Exception)e.ExceptionObject);
    }

    /// <summary>
    /// Handles the ThreadException event of the Application control.
    /// </summary>
    /// <param name="sender">The <see cref="System.Object"/> instance containing the event data.</param>
    /// <param name="e">The <see cref="System.Threading.ThreadExceptionEventArgs"/> instance containing the event data.</param>
    static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
    {
        WriteCrashReport(e.Exception);
    }

    /// <summary>
    /// Reports the exception.
    /// </summary>
    public static void WriteCrashReport(Exception e)
    {
        StringBuilder builder = new StringBuilder();
        builder.AppendFormat("can't {0} {1} {2} because", AppInfo.CompanyName, AppInfo.AppName, AppInfo.PlatformLabel);
        builder.AppendFormat("Type:{0}\r\n", e.GetType());
        builder.AppendFormat("Message:{0}\r\n", e.Message);
        builder.AppendFormat("StackTrace:{0}\r\n", e.StackTrace);
        if (e.InnerException != null)
        {
            builder.AppendFormat("Inner Exception:{0}\r\n", e.InnerException.ToString());
        }
        try
        {
            bool repeated = false;
            string[] files = Directory.GetFiles(CrashReporter.CrashLogFolder);
            for (int i = 0; i < files.Length; i++)
            {
                if (builder.ToString() == File.ReadAllText(files[i]))
                {
                    repeated = true;
                    break;
                }
            }
            if (!repeated)
            {
                File.WriteAllText(CrashLogFilePath, builder.ToString());
            }
        }
        catch
        {
        }
        try
        {
            switch (Environment.UserInteractive)
            {
                case false:
                    FileLogger.Instance.Error(builder.ToString());
                    break;
                case true:
                    HostClient.SendWarningLog(builder.ToString());
                    break;
            }
        }
        catch (Exception nasty)
        {
            EventLogWriter.WriteEventEntry(nasty.ToString());
        }
        builder.AppendFormat("isDownloaded{0}", Client.IsDownloaded(false));
        if (Report != null)
        {
            Report(builder.ToString());
        }
    }

}
