using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

public class ConfigFile
{
    public List<DriveItem> Entries = new List<DriveItem>();
    public string RootText;

    private static string code = "CONFIG_ENCRYPTION_PASSWORD";
    private static string settingsElement = "Settings";

    public ConfigFile()
    {
    }

    public static ConfigFile Load(string path)
    {
        ConfigFile s = new ConfigFile();

        XmlNode ch;
        XmlDocument d = new XmlDocument();
        d.LoadXml(Crypto.Decrypt(File.ReadAllText(path), code));

        ch = d.DocumentElement[settingsElement];

        if (ch != null)
        {
            if (ch.HasChildNodes)
            {
                foreach (XmlNode c in ch.ChildNodes)
                    s.Entries.Add(new DriveItem(c.OuterXml));
            }
        }

        s.RootText = d.DocumentElement["Version"].InnerText;

        return s;
    }

    public void Save(string path)
    {

        StringBuilder b = new StringBuilder();

        b.Append("<?xml version=\"1.0\" encoding=\"utf-8\" ?>\r\n<Configuration>\r\n");
        b.AppendFormat("<{0}>\r\n", settingsElement);
        foreach (DriveItem s in Entries)
            b.Append(s.e());

        b.AppendFormat("</{0}>\r\n", settingsElement);
        b.AppendFormat("<Version>{0}</Version>\r\n", RootText);
        b.Append("</Configuration>");


        File.WriteAllText(path, Crypto.Encrypt(b.ToString(), code));

    }
}
