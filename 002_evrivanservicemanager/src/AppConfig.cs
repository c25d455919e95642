using System;
using System.IO;

// The program's settings: one instance (Current), kept in the all users' data folder.
// Its public SettingNode fields are what SettingsBase saves, restores and sends over the pipe.
public class AppConfig : SettingsBase
{
    #region Static Fields

    private static readonly Lazy<AppConfig> current = new Lazy<AppConfig>(() => new AppConfig("Settings"));

    #endregion Static Fields

    #region Constructors

    private AppConfig(string fileName) : base(1, fileName)
    {
    }

    #endregion Constructors

    #region Static Properties

    public static AppConfig Current
    {
        get { return current.Value; }
    }

    #endregion Static Properties

    #region Methods

    public static string GetConfigDirectory()
    {
        return ResolveDirectory(1);
    }

    // A copy read from the XML of Serialize(). It has no file: it neither reads nor writes the disk.
    public static AppConfig FromXml(string xml)
    {
        AppConfig settings = new AppConfig(null);
        settings.Deserialize(xml);
        return settings;
    }

    #endregion Methods

    #region Properties

    public string DataDirectory { get { return DataDirectorySetting.Value; } }

    public int LogLevel { get { return LogLevelSetting.IntValue; } }

    public int ProxyType { get { return ProxyTypeSetting.IntValue; } }

    public string AccountName
    {
        get { return AccountNameSetting.Value; }
        set { AccountNameSetting.Value = value; }
    }

    public bool VerifyMd5 { get { return VerifyMd5Setting.BoolValue; } }

    public bool OverridePackageSize { get { return OverridePackageSizeSetting.BoolValue; } }

    // KB per second
    public int PackageSize { get { return PackageSizeSetting.IntValue; } }

    public long PartSize { get { return PartSizeSetting.LongValue; } }

    #endregion Properties

    // Settings
    public SettingNode DataDirectorySetting = new SettingNode("DataDirectory", Path.Combine(GetConfigDirectory(), "Data"));
    // 0 all, 1 no info, 2 warnings and errors
    public SettingNode LogLevelSetting = new SettingNode("LogLevel", 0);
    public SettingNode LogToFile = new SettingNode("LogToFile", true);
    public SettingNode UseHttps = new SettingNode("UseHttps", true);
    public SettingNode InheritParentAcls = new SettingNode("InheritParentAcls", false);
    public SettingNode MultipartUpload = new SettingNode("MultipartUpload", true);
    public SettingNode MultipartThreshold = new SettingNode("MultipartThreshold", 8 * 1024 * 1024);
    public SettingNode PartSizeSetting = new SettingNode("PartSize", 8 * 1024 * 1024);
    public SettingNode VerifyMd5Setting = new SettingNode("VerifyMd5", true);
    public SettingNode OverridePackageSizeSetting = new SettingNode("OverridePackageSize", false);
    public SettingNode PackageSizeSetting = new SettingNode("PackageSize", 1024);
    public SettingNode AccountNameSetting = new SettingNode("AccountName", "");
    public SettingNode TimeoutEnabled = new SettingNode("TimeoutEnabled", false);
    public SettingNode TimeoutValue = new SettingNode("TimeoutValue", 0);
    // 0 none, 1 the system's, 2 the one below
    public SettingNode ProxyTypeSetting = new SettingNode("ProxyType", 0);
    public SettingNode ProxyHost = new SettingNode("ProxyHost", "");
    public SettingNode ProxyPort = new SettingNode("ProxyPort", 8080);
    public SettingNode ProxyAuthRequired = new SettingNode("ProxyAuthRequired", false);
    public SettingNode ProxyUserName = new SettingNode("ProxyUserName", "");
    public SettingNode ProxyPassword = new SettingNode("ProxyPassword", "");
    public SettingNode ProxyDomain = new SettingNode("ProxyDomain", "");
    // base64 of the drives' XML (EntryCache)
    public SettingNode MountList = new SettingNode("MountList", "");
}
