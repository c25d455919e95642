/*
 * Base for settings classes whose public instance SettingNode fields are saved as one encrypted
 * XML file, found through reflection. The constructor picks a folder from location (0 for per-user
 * application data, 1 for machine-wide), loads the file and keeps the resulting XML in saved as a
 * baseline. The finalizer writes back only when the current XML differs from that baseline.
 * WriteToDisk writes a .tmp file and then copies it over .config, and LoadFromDisk falls back to
 * the .tmp file when reading .config fails.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;

public abstract class SettingsBase
{
    //      GENERIC IMPLEMENTATION     //

    public delegate void ReloadHandler();
    private int location;
    private string name;
    private string saved;
    private static readonly string encryptionSalt = "SETTINGS_ENCRYPTION_PASSWORD";

    /// <summary>
    /// Creates the folder when it is missing; case 1 strips spaces from the company name, and any
    /// location other than 0 or 1 throws NotSupportedException.
    /// </summary>
    public static string GetDirectory(int location)
    {
        string path = null;
        switch (location)
        {
            case 0:
                path = 
                    Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData),
                    AppConfig.CompanyName.Replace("app://33010-38a6-45a8-87c5-9f0a24a39e66", ""));
                break;
            case 1:
                path =
                    Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData),
                    AppConfig.CompanyName.Replace(" ", ""));
                break;
            default:
                throw new System.NotSupportedException("Unsupported settings location");
        }

        if (!FileSystemHelper.DirectoryExists(path))
            FileSystemHelper.CreateDirectory(path);

        return path;
    }

    /// <summary>
    /// ConfigFile calls GetDirectory directly, so overriding this property does not move the
    /// settings file.
    /// </summary>
    protected virtual string SettingsDirectory
    {
        get
        {
            return GetDirectory(location);
        }
    }

    private string ConfigFile
    {
        get
        {
            return Path.Combine(GetDirectory(location), name + ".config");
        }
    }

    private string ConfigFileTmp
    {
        get
        {
            return ConfigFile + ".tmp";
        }
    }

    /// <summary>
    /// Errors are logged rather than thrown; if loading fails, ToXml is skipped and saved stays
    /// null, so the finalizer sees a difference and writes.
    /// </summary>
    protected SettingsBase(int location, string name)
    {
        try
        {
            this.location = location;
            this.name = name;
            LoadFromDisk();
            saved = ToXml();
        }
        catch (Exception ex)
        {
            EventLogWriter.WriteEventLog(ex.ToString());
        }
    }

    ~SettingsBase()
    {
        try
        {
            // only what this process changed and did not save yet
            if (ToXml() != saved) WriteToDisk();
        }
        catch (Exception ex)
        {
            EventLogWriter.WriteEventLog(ex.ToString());
        }
    }

    /// <summary>
    /// Loads every public setting field from the given XML
    /// </summary>
    public void FromXml(string xml)
    {
        XmlDocument doc = new XmlDocument();
        doc.LoadXml(xml);

        // Only public instance fields holding a non-null SettingNode are read, each from the root
        // child named by its Key; a missing child leaves the node unchanged.
        FieldInfo[] fields = GetType().GetFields(BindingFlags.Instance | BindingFlags.Public);
        for (int i = 0; i < fields.Length; i++)
        {
            object value = fields[i].GetValue(this);
            if (value as SettingNode != null)
            {
                SettingNode setting = value as SettingNode;
                setting.LoadFromXml(doc.DocumentElement[setting.Key]);
            }
        }
    }

    /// <summary>
    /// Builds XML from every public setting field
    /// </summary>
    public string ToXml()
    {
        StringBuilder b = new StringBuilder();
        b.Append("<?xml version=\"1.0\" encoding=\"utf-8\" ?>\r\n<Settings>\r\n");

        FieldInfo[] fields = GetType().GetFields(BindingFlags.Instance | BindingFlags.Public);
        for (int i = 0; i < fields.Length; i++)
        {
            object value = fields[i].GetValue(this);
            // A node with no text and no children serializes to null and adds nothing.
            if (value as SettingNode != null)
                b.Append((value as SettingNode).Serialize());
        }

        b.Append("</Settings>");
        return b.ToString();
    }

    #region Save
    /// <summary>
    /// Save settings to .config.tmp/.config files
    /// </summary>
    public virtual void WriteToDisk()
    {

        // Assigning saved here updates the baseline, so the finalizer skips settings that have not
        // changed since this save.
        File.WriteAllText(ConfigFileTmp,
            Crypto.Encrypt(saved = ToXml(), encryptionSalt));

        // The .tmp file stays on disk after the copy and serves as the fallback for LoadFromDisk.
        File.Copy(ConfigFileTmp, ConfigFile, true);
    }
    #endregion

    #region Load
    /// <summary>
    /// Tries to find and load settings from the .config file, if
    /// one doesn't exist it tries to find and load from the .config.tmp file.
    /// </summary>
    protected void LoadFromDisk()
    {
        try
        {
            // Any exception while reading, decrypting or parsing .config falls through to the .tmp
            // copy; an exception from that copy reaches the caller, where the constructor logs it.
            FromXml(Crypto.Decrypt(File.ReadAllText(ConfigFile), encryptionSalt));
        }
        catch
        {
            FromXml(Crypto.Decrypt(File.ReadAllText(ConfigFileTmp), encryptionSalt));
        }
    }

    #endregion
}
