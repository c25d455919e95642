/*
 * Reads and writes an encrypted XML configuration that holds a list of DriveItem entries and a
 * version string. Load decrypts the whole file text with Crypto.Decrypt, parses it, and builds one
 * DriveItem from the outer XML of each child of Settings. It then reads the Version element. Save
 * writes the same Configuration/Settings/Version layout by hand and encrypts it with the same
 * fixed password, so Load can read back what Save writes.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

public class ConfigFile
{
    public List<DriveItem> Entries = new List<DriveItem>();
    public string Version;

    private static string password = "CONFIG_ENCRYPTION_PASSWORD";
    private static string settingsElement = "Settings";

    public ConfigFile()
    {
    }

    public static ConfigFile Load(string path)
    {
        ConfigFile file = new ConfigFile();

        XmlNode settingsNode;
        XmlDocument document = new XmlDocument();
        document.LoadXml(Crypto.Decrypt(File.ReadAllText(path), password));

        settingsNode = document.DocumentElement[settingsElement];

        // Settings may be missing or empty, which leaves Entries empty, but the Version lookup
        // below expects a Version element under the root.
        if (settingsNode != null)
        {
            if (settingsNode.HasChildNodes)
            {
                foreach (XmlNode child in settingsNode.ChildNodes)
                    file.Entries.Add(new DriveItem(child.OuterXml));
            }
        }

        file.Version = document.DocumentElement["Version"].InnerText;

        return file;
    }

    public void Save(string path)
    {

        StringBuilder builder = new StringBuilder();

        builder.Append("<?xml version=\"1.0\" encoding=\"utf-8\" ?>\r\n<Configuration>\r\n");
        builder.AppendFormat("<{0}>\r\n", settingsElement);
        foreach (DriveItem entry in Entries)
            builder.Append(entry.SaveToXml());

        builder.AppendFormat("</{0}>\r\n", settingsElement);
        builder.AppendFormat("<Version>{0}</Version>\r\n", Version);
        builder.Append("</Configuration>");


        File.WriteAllText(path, Crypto.Encrypt(builder.ToString(), password));

    }
}
