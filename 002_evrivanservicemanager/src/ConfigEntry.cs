using System.Security;
using System.Text;
using System.Xml;

public class ConfigEntry
{
    public string NamePattern;
    public string KeyPattern;
    public FileTypeEntry HeaderEntry;

    public string ToXml()
    {
        StringBuilder stringBuilder = new StringBuilder();
        stringBuilder.Append("<header>");
        stringBuilder.AppendFormat("<bucket>{0}</bucket>", SecurityElement.Escape(NamePattern));
        stringBuilder.AppendFormat("<key>{0}</key>", SecurityElement.Escape(KeyPattern));
        stringBuilder.AppendFormat("<name>{0}</name>", SecurityElement.Escape(HeaderEntry.Name));
        stringBuilder.AppendFormat("<value>{0}</value>", SecurityElement.Escape(HeaderEntry.Value));
        stringBuilder.Append("</header>");
        return stringBuilder.ToString();
    }

    public static ConfigEntry FromXml(XmlNode node)
    {
        ConfigEntry entry = new ConfigEntry();
        entry.NamePattern = node["bucket"].InnerText;
        entry.KeyPattern = node["key"].InnerText;
        entry.HeaderEntry = new FileTypeEntry(node["name"].InnerText, node["value"].InnerText);
        return entry;
    }
}
