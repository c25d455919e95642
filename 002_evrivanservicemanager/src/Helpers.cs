using System;
using System.Net;
using System.Text;
using System.Management;
using System.Security.Cryptography;
using ICSharpCode.SharpZipLib.Zip;
using System.Windows.Forms;
using System.Threading;
using System.IO;
using System.Reflection;

public class HashUtil
{
    public static string ComputeMd5Hex(string input)
    {
        // Use input string to calculate MD5 hash
        if (string.IsNullOrEmpty(input))
            return null;

        var md5 = MD5.Create();

        var inputBytes = System.Text.Encoding.UTF8.GetBytes(input);
        var hash = md5.ComputeHash(inputBytes);


        // Convert the byte array to hexadecimal string
        var sb = new StringBuilder();

        for (int i = 0; i < hash.Length; i++)
        {

            sb.Append(hash[i].ToString("X2"));

        }

        return sb.ToString();
    }

    public static bool IsMd5Hex(string input)
    {
        if (string.IsNullOrEmpty(input)) return false;
        return 32 == input.Length;
    }
}

public class TimeoutWebClient : WebClient
{
    private int timeout;
    public int TimeoutMs
    {
        get
        {
            return timeout;
        }
        set
        {
            timeout = value;
        }
    }
    public TimeoutWebClient()
    {
        timeout = 10 * 60 * 1000;
    }
    public TimeoutWebClient(int timeout)
    {
        this.timeout = timeout;
    }
    protected override WebRequest GetWebRequest(Uri address)
    {
        var request = base.GetWebRequest(address);
        request.Timeout = timeout;
        return request;
    }
}

public class AppInfo
{
    public static string AppName = ResourceLookup.GetString(27306);
    public static string AppAuthor = ResourceLookup.GetString(27262);
    public static string CompanyName = ResourceLookup.GetString(27326);
    public static string BuildId = ResourceLookup.GetString(27319);
    public static int MaxRetries = 30;
    public static string ConfigFileName = ResourceLookup.GetString(27312);
    private static string userName = ResourceLookup.GetString(27245);
    private static string supportEmail = ResourceLookup.GetString(27300);

    public static string PlatformLabel
    {
        get
        {
            if (!Environment.Is64BitOperatingSystem)
            {
                return ResourceLookup.GetString(26790);
            }
            return ResourceLookup.GetString(26786);
        }
    }

    public static string UserName
    {
        get { return userName; }
        set { userName = value; }
    }

    public static string SupportEmail
    {
        get { return supportEmail; }
        set { supportEmail = value; }
    }

    public static string ProductTag
    {
        get
        {
            return CompanyName + ResourceLookup.GetString(26814) + AppName;
        }
    }

    public static string ProductSummary
    {
        get
        {
            return string.Format(ResourceLookup.GetString(26812), CompanyName, AppName, UserName);
        }
    }

    public static string BuildRequest(string page, string query)
    {
        string format = ResourceLookup.GetString(26760);
        return string.Format(format, UserName, page, AppName, PlatformLabel, BuildId, query);
    }

    public static string HelpUrl
    {
        get
        {
            return BuildRequest(ResourceLookup.GetString(26751), "");
        }
    }

    public static string HelpUrlWithTopic
    {
        get
        {
            return BuildRequest(ResourceLookup.GetString(26751), ResourceLookup.GetString(26712));
        }
    }

    public static string FeedbackUrl
    {
        get
        {
            return BuildRequest(ResourceLookup.GetString(26751), ResourceLookup.GetString(26661));
        }
    }

    public static string UpdateUrl
    {
        get
        {
            return BuildRequest(ResourceLookup.GetString(26675), "");
        }
    }

    public static string DownloadUrl
    {
        get
        {
            return BuildRequest(ResourceLookup.GetString(26632), "");
        }
    }

    public static string ReleaseNotesUrl
    {
        get
        {
            return BuildRequest(ResourceLookup.GetString(26650), "");
        }
    }

    public static string LicenseUrl
    {
        get
        {
            return BuildRequest(ResourceLookup.GetString(26640), "");
        }
    }

    public static string VersionCheckUrl
    {
        get
        {
            return BuildRequest(ResourceLookup.GetString(27617), string.Format(ResourceLookup.GetString(27589), VersionInfo.Current));
        }
    }

    public static string BuildLink(string value)
    {
        return BuildRequest(ResourceLookup.GetString(27554), ResourceLookup.GetString(27572) + value);
    }

    public static string ProfileUrl
    {
        get
        {
            return BuildRequest(ResourceLookup.GetString(27568), null);
        }
    }

    public static string ForumUrl
    {
        get
        {
            return BuildRequest(ResourceLookup.GetString(27523), null);
        }
    }

    public static string SupportUrl
    {
        get
        {
            return BuildRequest(ResourceLookup.GetString(27539), "");
        }
    }

    public static string DocsUrl
    {
        get
        {
            return BuildRequest(ResourceLookup.GetString(27513), "");
        }
    }

    public static string BuildDatedLink(string name, string revision)
    {
        DateTime d = new DateTime(ReleaseYear, ReleaseMonth, 1);
        return BuildRequest(ResourceLookup.GetString(27483), string.Format(ResourceLookup.GetString(27453), name, revision, d.ToBinary()));
    }

    public static string BuildPairLink(string first, string second)
    {
        return BuildRequest(ResourceLookup.GetString(27395), string.Format(ResourceLookup.GetString(27362), first, second));
    }

    public static string BuildSingleLink(string value)
    {
        return BuildRequest(ResourceLookup.GetString(27377), string.Format(ResourceLookup.GetString(27348), value));
    }

    public static int ReleaseMonth
    {
        get
        {
            return 1;
        }
    }

    public static int ReleaseYear
    {
        get
        {
            return 2016;
        }
    }
}

public static class VersionInfo
{
    // The product's version: the version of this assembly.
    public static string Current = Assembly.GetExecutingAssembly().GetName().Version.ToString();
}

public static class ServiceSettings
{
    // The name the service is installed and controlled under.
    public static string ServiceName = "EvriVan";
}

public static class Client
{
    // Whether an update of the program has been downloaded (crash reports tell it).
    // This program downloads no update of itself, so the answer is always no.
    public static bool IsDownloaded(bool check)
    {
        return false;
    }
}
