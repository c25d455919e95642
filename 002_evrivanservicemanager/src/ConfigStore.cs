/*
 * Keeps a list of configuration entries and stores it as XML in a file under the configuration
 * directory. Serialize wraps each entry's own XML between two fixed resource strings, and Parse
 * reverses this by reading each child of the root element. Load reads the file once and caches the
 * list in a static field, and Save replaces that cache and rewrites the file.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

public static class ConfigStore
{
    private static List<ConfigEntry> entries;

    private static string ConfigFilePath
    {
        get
        {
            return Path.Combine(AppConfig.GetConfigDirectory(), ResourceLookup.GetString(11966));
        }
    }

    public static string Serialize(ConfigEntry[] items)
    {
        StringBuilder stringBuilder = new StringBuilder();
        stringBuilder.Append(ResourceLookup.GetString(11954));
        foreach (ConfigEntry entry in items)
        {
            stringBuilder.Append(entry.ToXml());
        }
        stringBuilder.Append(ResourceLookup.GetString(11935));
        return stringBuilder.ToString();
    }

    public static ConfigEntry[] Parse(string xml)
    {
        XmlDocument xmlDocument = new XmlDocument();
        xmlDocument.LoadXml(xml);
        List<ConfigEntry> entryList = new List<ConfigEntry>();
        if (xmlDocument.DocumentElement.HasChildNodes)
        {
            foreach (XmlNode node in xmlDocument.DocumentElement)
                entryList.Add(ConfigEntry.FromXml(node));
        }
        return entryList.ToArray();
    }

    public static ConfigEntry[] Load()
    {
        if (entries == null)
        {
            // Only the first call reads the disk, and later changes to the file are not seen until
            // Save replaces the cache.
            if (File.Exists(ConfigFilePath))
                entries = new List<ConfigEntry>(Parse(File.ReadAllText(ConfigFilePath)));
            else
                entries = new List<ConfigEntry>();
        }
        return entries.ToArray();
    }

    public static void Save(ConfigEntry[] items)
    {
        // The cache is set before the write, so if the write throws, Load still returns the new
        // items.
        entries = new List<ConfigEntry>(items);
        File.WriteAllText(ConfigFilePath, Serialize(items));
    }
}
