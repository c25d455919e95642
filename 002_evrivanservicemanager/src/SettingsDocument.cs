/*
 * Loads and saves a settings file that holds a list of mount entries and a version string, with
 * the whole XML text encrypted by StringCipher under a fixed key. Save writes a root element that
 * contains the entries element and a Version element. Load reads that same layout back, so element
 * names must match in both methods.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

public class SettingsDocument
{
    #region Constructors

    public static SettingsDocument Load(string path)
    {
        SettingsDocument document = new SettingsDocument();

        XmlDocument xmlDocument = new XmlDocument();
        xmlDocument.LoadXml(StringCipher.Decrypt(File.ReadAllText(path), FileKey));

        XmlNode xmlNode = xmlDocument.DocumentElement[DomainsElement];
        if (xmlNode != null && xmlNode.HasChildNodes)
        {
            foreach (XmlNode value in xmlNode.ChildNodes)
            {
                // Each child element is passed whole, as its outer XML, to MountConfig.
                document.Entries.Add(new MountConfig(value.OuterXml));
            }
        }
        // The Version element is read without a null check, so a file without it fails to load.
        document.Version = xmlDocument.DocumentElement["Version"].InnerText;
        return document;
    }

    #endregion Constructors


    #region Methods

    public void Save(string path)
    {
        StringBuilder stringBuilder = new StringBuilder();
        stringBuilder.Append("<DomainConfigurations>");
        stringBuilder.AppendFormat("<{0}>", DomainsElement);
        foreach (MountConfig item in Entries)
        {
            // Each entry supplies its own XML fragment, which Load later passes back to
            // MountConfig.
            stringBuilder.Append(item.SaveToXml());
        }
        stringBuilder.AppendFormat("</{0}>", DomainsElement);
        stringBuilder.Append("<Version>" + Version + "</Version>");
        stringBuilder.Append("</DomainConfigurations>");
        File.WriteAllText(path, StringCipher.Encrypt(stringBuilder.ToString(), FileKey));
    }

    #endregion Methods

    // Others
    public string Version;
    public List<MountConfig> Entries = new List<MountConfig>();
    private static string FileKey = "GsW0e1rDQR6L5MBi";
    private static string DomainsElement = "SecurityDomains";
}
