public class AppConfig
{
    public static string ProductName;

    public static string InstallPath;

    public static string CompanyName;

    public static string BuildTag;

    public static int RetentionDays;

    public static string SupportEmail;

    private static string userName;


    public static string ReportFolder;

    public static string ElevationStatus
    {
        get
        {
            if (Codes.ad())
            {
                return StringTable.Get(37273);
            }
            return StringTable.Get(37253);
        }
    }

    public static string UserName
    {
        get
        {
            return userName;
        }

        set
        {
            userName = value;
        }
    }

    public static string ProductIdentity
    {
        get
        {
            return CompanyName + StringTable.Get(37277) + ProductName;
        }
    }

    public static string FullInfo
    {
        get
        {
            return string.Format(StringTable.Get(37279), CompanyName, ProductName, UserName);
        }
    }

    public static string FormatReportLine(string section, string suffix)
    {
        return string.Format(StringTable.Get(37283), UserName, section, ProductName, ElevationStatus, BuildTag, suffix);
    }

    public static string HomePageUrl
    {
        get
        {
            return FormatReportLine(StringTable.Get(37214), "");
        }
    }

    public static string SupportUrl
    {
        get
        {
            return FormatReportLine(StringTable.Get(37214), StringTable.Get(37235));
        }
    }

    public static string ForumUrl
    {
        get
        {
            return FormatReportLine(StringTable.Get(37214), StringTable.Get(37144));
        }
    }

    public static string DownloadUrl
    {
        get
        {
            return FormatReportLine(StringTable.Get(37162), "");
        }
    }

    public static string UpdateUrl
    {
        get
        {
            return FormatReportLine(StringTable.Get(37155), "");
        }
    }

    public static string ChangelogUrl
    {
        get
        {
            return FormatReportLine(StringTable.Get(37169), "");
        }
    }

    public static string ContactUrl
    {
        get
        {
            return FormatReportLine(StringTable.Get(37579), "");
        }
    }

    public static string LicenseUrl
    {
        get
        {
            return FormatReportLine(StringTable.Get(37596), string.Format(StringTable.Get(37624), HashHelper.ax_));
        }
    }

    public static string BuildQueryUrl(string query)
    {
        return FormatReportLine(StringTable.Get(37529), StringTable.Get(37527) + query);
    }

    public static string FeedbackUrl
    {
        get
        {
            return FormatReportLine(StringTable.Get(37547), null);
        }
    }

    public static string HelpUrl
    {
        get
        {
            return FormatReportLine(StringTable.Get(37562), null);
        }
    }

    public static string TermsUrl
    {
        get
        {
            return FormatReportLine(StringTable.Get(37450), "");
        }
    }

    public static string PrivacyUrl
    {
        get
        {
            return FormatReportLine(StringTable.Get(37460), "");
        }
    }

    public static string BuildDatedUrl(string first, string second)
    {
        var releaseDate = new System.DateTime(ReleaseYear, ReleaseMonth, 1);
        return FormatReportLine(StringTable.Get(37490), string.Format(StringTable.Get(37392), first, second, releaseDate.ToBinary()));
    }

    public static string BuildTaggedUrl(string first, string second)
    {
        return FormatReportLine(StringTable.Get(37434), string.Format(StringTable.Get(37849), first, second));
    }

    public static string BuildAccountUrl(string account)
    {
        return FormatReportLine(StringTable.Get(37868), string.Format(StringTable.Get(37879), account));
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

    static AppConfig()
    {
        ProductName = StringTable.Get(37761);
        InstallPath = StringTable.Get(37696);
        CompanyName = StringTable.Get(37815);
        BuildTag = StringTable.Get(37810);
        RetentionDays = 30;
        SupportEmail = StringTable.Get(37789);
        userName = StringTable.Get(37720);
        ReportFolder = StringTable.Get(37767);
    }

    internal static int MapCode(int code)
    {
        switch (code)
        {
            case 112:
                return -26;
            case 118:
                return 24;
            case 121:
                return 255;
            case 122:
                return 12;
            case 126:
                return -17;
            case 127:
                return 253;
            case 128:
                return -245;
            case 131:
                return -253;
            case 132:
                return -256;
            case 134:
                return 254;
            case 136:
                return 252;
            case 138:
                return -241;
            case 140:
                return -247;
            default:
                return -1;
        }
    }
}
