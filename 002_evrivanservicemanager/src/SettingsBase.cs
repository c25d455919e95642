/*
 * Persists a settings object's public SettingNode fields as one XML document, stored encrypted in
 * a per-user or all-users application data folder. The constructor records the folder type and
 * file name, restores from disk when a name is given, and keeps the serialized XML as a baseline.
 * Serialize and Deserialize find nodes by reflection over public instance fields. The finalizer
 * writes to disk only when the current XML differs from that baseline. WriteToDisk writes the
 * backup first and copies it over the main file, and Restore falls back to that backup.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;

public abstract class SettingsBase
{
    #region Constants

    public delegate void ReloadAction();

    #endregion Constants

    #region Static Fields

    private static readonly string SettingsKey = "RsAceP79CqbA3xdz";

    #endregion Static Fields

    #region Constructors

    protected SettingsBase(int folderType, string fileName)
    {
        try
        {
            this.folderType = folderType;
            this.fileName = fileName;
            // With a null file name nothing is read, and the finalizer never writes, so the
            // settings live only in memory.
            if (fileName != null) Restore();
            // If both files fail to load, the exception skips this line and saved stays null, so
            // the finalizer sees a difference and writes the current values.
            saved = Serialize();
        }
        catch (Exception ex)
        {
            EventLogWriter.WriteEventEntry(ex.ToString());
        }
    }

    ~SettingsBase()
    {
        try
        {
            // only what this process changed and did not save yet
            if (fileName != null && Serialize() != saved) WriteToDisk();
        }
        catch (Exception ex)
        {
            EventLogWriter.WriteEventEntry(ex.ToString());
        }
    }

    #endregion Constructors

    #region Static Properties

    private string SettingsFile
    {
        // ResolveDirectory runs on each access and creates the folder if it is missing; a file
        // name "app" gives "app.bin" inside it.
        get { return Path.Combine(ResolveDirectory(folderType), fileName + ".bin"); }
    }

    private string BackupFile
    {
        get { return SettingsFile + ".bak"; }
    }

    #endregion Static Properties

    #region Properties

    protected virtual string SettingsDirectory
    {
        get { return ResolveDirectory(folderType); }
    }

    #endregion Properties

    #region Methods

    public static string ResolveDirectory(int folderType)
    {
        // Get the base folder for this application in the
        // application data folder of the user (0) or of all users (1).

        string folderPath;

        // Any value other than 0 or 1 throws NotSupportedException.
        switch (folderType)
        {
            case 0:
                folderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    AppInfo.CompanyName.Replace(ResourceLookup.GetString(26814), ""));
                break;
            case 1:
                folderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    AppInfo.CompanyName.Replace(" ", ""));
                break;
            default:
                throw new NotSupportedException("Folder type: " + folderType + " NOT supported.");
        }

        if (!PathUtil.DirectoryExists(folderPath))
            PathUtil.CreateDirectory(folderPath);

        return folderPath;
    }

    public void Deserialize(string xml)
    {
        // Load Xml doc from string passed in.
        XmlDocument xmlDocument = new XmlDocument();
        // Malformed XML throws here, which in Restore triggers the backup fallback.
        xmlDocument.LoadXml(xml);

        // Fill all SettingNode fields
        // from the XML doc.
        FieldInfo[] publicFields = GetType().GetFields(BindingFlags.Instance | BindingFlags.Public);
        for (int index = 0; index < publicFields.Length; index++)
        {
            FieldInfo fieldInfo = publicFields[index];
            object value = fieldInfo.GetValue(this);

            // If Type of SettingNode
            if (value as SettingNode != null)
            {
                SettingNode node = (SettingNode)value;
                // Each node reads the child element of the root whose name matches the node's
                // Name.
                node.ReadXml(xmlDocument.DocumentElement[node.Name]);
            }
        }
    }

    public string Serialize()
    {
        // Create xml from all setting fields in this object.
        StringBuilder sb = new StringBuilder();
        // The opening text comes from a resource, and the closing tag appended below must match
        // it.
        sb.Append(ResourceLookup.GetString(30811));

        FieldInfo[] publicFields = GetType().GetFields(BindingFlags.Instance | BindingFlags.Public);
        for (int index = 0; index < publicFields.Length; index++)
        {
            FieldInfo fieldInfo = publicFields[index];
            object value = fieldInfo.GetValue(this);

            if (value as SettingNode != null)
            {
                sb.Append(((SettingNode)value).ToXml());
            }
        }
        sb.Append("</Variables>");
        return sb.ToString();
    }

    public virtual void WriteToDisk()
    {
        // Serialize all settings (encrypted)
        // to hard disk.
        File.WriteAllText(BackupFile, StringCipher.Encrypt(saved = Serialize(), SettingsKey));
        // Copying a fully written backup means an interrupted write never leaves the main file
        // partly written.
        File.Copy(BackupFile, SettingsFile, true);
    }

    protected void Restore()
    {
        try
        {
            // A missing file, a failed decrypt or bad XML all fall through to the backup; if that
            // also fails, the exception reaches the caller.
            Deserialize(StringCipher.Decrypt(File.ReadAllText(SettingsFile), SettingsKey));
        }
        catch
        {
            Deserialize(StringCipher.Decrypt(File.ReadAllText(BackupFile), SettingsKey));
        }
    }

    #endregion Methods

    // Others
    private int folderType;
    private string fileName;
    /// <summary>
    /// Serialized XML as last loaded or written, compared against Serialize() in the finalizer.
    /// </summary>
    private string saved;
}
