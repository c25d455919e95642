/*
 * Keeps the mount configuration list in memory and persists it through AppConfig.Current.MountList
 * as Base64-encoded UTF-8 XML. The list loads lazily on first read or Add. Every successful change
 * rewrites the whole serialized list and flushes the config to disk. All access to the shared list
 * goes through syncRoot, and readers get array snapshots rather than the live list.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

using evrivan_lib;

public static class EntryCache
{
	/// <summary>
	/// Guards entryList. Load runs under this lock from Entries and Add, which works because
	/// Monitor locks are reentrant on the same thread.
	/// </summary>
	private static Object syncRoot = new Object();
	/// <summary>
	/// Stays null until first loaded, which is how Entries, Add and Update tell "not loaded yet"
	/// apart from "loaded but empty".
	/// </summary>
	private static List<MountConfig> entryList = null;

	/// <summary>
	/// Wraps each entry's XML between two resource fragments and Base64-encodes the UTF-8 bytes.
	/// This is the inverse of Load. Reading Entries here triggers the lazy load if needed.
	/// </summary>
	public static string Serialize()
	{
		StringBuilder builder = new StringBuilder();
		builder.Append(ResourceLookup.GetString(917));
		MountConfig[] configs = Entries;
		for (int i = 0; i < configs.Length; i++)
		{
			builder.Append(configs[i].SaveToXml());
		}
		builder.Append(ResourceLookup.GetString(869));
		return Convert.ToBase64String(new UTF8Encoding().GetBytes(builder.ToString()));
	}

	/// <summary>
	/// Always replaces the cached list, even when data is null or empty, which yields an empty
	/// list. Each child of the root element becomes one MountConfig built from its outer XML.
	/// </summary>
	public static MountConfig[] Load(string data)
	{
		lock (syncRoot)
		{
			entryList = new List<MountConfig>();
			if (!string.IsNullOrEmpty(data))
			{
				string xml = new UTF8Encoding().GetString(Convert.FromBase64String(data));
				XmlDocument xmlDocument = new XmlDocument();
				// No resolver, so external entities or DTDs are not fetched while parsing.
				xmlDocument.XmlResolver = null;
				xmlDocument.LoadXml(xml);
				if (xmlDocument.DocumentElement.HasChildNodes)
				{
					foreach (XmlNode xmlNode in xmlDocument.DocumentElement.ChildNodes)
					{
						entryList.Add(new MountConfig(xmlNode.OuterXml));
					}
				}
			}
			return entryList.ToArray();
		}
	}

	public static MountConfig[] Entries
	{
		get
		{
			MountConfig[] result;
			lock (syncRoot)
			{
				if (entryList == null)
				{
					entryList = new List<MountConfig>(Load(AppConfig.Current.MountList.Value));
				}
				result = entryList.ToArray();
			}
			return result;
		}
	}

	public static MountConfig Find(string accountId)
	{
		foreach (MountConfig config in Entries)
		{
			if (config.accountId == accountId)
			{
				return config;
			}
		}
		return null;
	}

	public static void Remove(string accountId)
	{
		// Iterates a snapshot array, so removing from entryList inside the loop does not disturb
		// the enumeration. Only the first matching entry is removed, and the config is saved even
		// when nothing matched.
		foreach (MountConfig config in Entries)
		{
			if (accountId == config.accountId)
			{
				lock (syncRoot)
				{
					entryList.Remove(config);
				}
				break;
			}
		}
		AppConfig.Current.MountList.Value = Serialize();
		AppConfig.Current.WriteToDisk();
	}

	public static void Add(MountConfig config)
	{
		lock (syncRoot)
		{
			if (entryList == null)
			{
				entryList = new List<MountConfig>(Load(AppConfig.Current.MountList.Value));
			}
			// No duplicate check on accountId is made.
			entryList.Add(config);
		}
		AppConfig.Current.MountList.Value = Serialize();
		AppConfig.Current.WriteToDisk();
	}

	public static void Update(MountConfig config)
	{
		MountConfig existing = null;
		lock (syncRoot)
		{
			// Update does not lazy-load: before the first read, it only logs a warning and saves
			// nothing.
			if (entryList == null)
			{
				FileLogger.Instance.Warn(ResourceLookup.GetString(882));
				return;
			}
			foreach (MountConfig current in entryList)
			{
				if (current.accountId == config.accountId)
				{
					existing = current;
					break;
				}
			}
			if (existing != null)
			{
				// Copies the new values into the cached object by round-tripping through XML, so
				// references already held to that object see the update.
				existing.LoadFromXml(config.SaveToXml());
			}
			else
			{
				FileLogger.Instance.Warn(ResourceLookup.GetString(823));
				return;
			}
		}
		AppConfig.Current.MountList.Value = Serialize();
		AppConfig.Current.WriteToDisk();
	}
}
