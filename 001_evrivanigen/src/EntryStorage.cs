using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

public static class EntryStorage
{
	private static List<PageEntry> entries;

	private static string FilePath => Path.Combine(ServerSettings.GetDefaultPath(), StringTable.Get(55197));

	public static string Serialize(PageEntry[] items)
	{
		StringBuilder stringBuilder = new StringBuilder();
		stringBuilder.Append(StringTable.Get(55209));
		foreach (PageEntry item in items)
		{
			stringBuilder.Append(item.ToXml());
		}
		stringBuilder.Append(StringTable.Get(55230));
		return stringBuilder.ToString();
	}

	public static PageEntry[] Deserialize(string xml)
	{
		XmlDocument xmlDocument = new XmlDocument();
		// Null resolver keeps external entities and DTDs named in the file from being fetched.
		xmlDocument.XmlResolver = null;
		xmlDocument.LoadXml(xml);
		List<PageEntry> list = new List<PageEntry>();
		if (xmlDocument.DocumentElement.HasChildNodes)
		{
			foreach (XmlNode xmlNode in xmlDocument.DocumentElement)
			{
				list.Add(PageEntry.FromXml(xmlNode));
			}
		}
		return list.ToArray();
	}

	public static PageEntry[] Load()
	{
		// The file is read only once; later calls use the cache.
		if (entries == null)
		{
			if (File.Exists(FilePath))
			{
				entries = new List<PageEntry>(Deserialize(File.ReadAllText(FilePath)));
			}
			else
			{
				entries = new List<PageEntry>();
			}
		}
		// Returns a copy so callers cannot change the cache.
		return entries.ToArray();
	}

	public static void Save(PageEntry[] items)
	{
		// The cache is replaced before the write, so if writing throws, later loads still return
		// these items.
		entries = new List<PageEntry>(items);
		File.WriteAllText(FilePath, EntryStorage.Serialize(items));
	}
}
