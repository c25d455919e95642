using System;
using System.Collections.Generic;
using System.IO;
using evrivan_lib;

public class ItemFileStore
{
	private string GetStorageDirectory(string name)
	{
		string text2 = Path.Combine(AppConfig.GetConfigDirectory(), "AddonApplicationInfo");
		string text = Path.Combine(text2, name);
		if (!PathUtil.DirectoryExists(text))
		{
			PathUtil.EnsureDirectoryExists(text);
		}
		return text;
	}

	private string GetItemPath(CacheFile item)
	{
		return Path.Combine(this.directory, item.Label + ".application-info");
	}

	private string GetTempItemPath(CacheFile item)
	{
		return this.GetItemPath(item) + ".bak";
	}

	public ItemFileStore(string name)
	{
		this.directory = this.GetStorageDirectory(name);
	}

	public void SaveItem(CacheFile item)
	{
		try
		{
			object value;
			System.Threading.Monitor.Enter(value = this.syncRoot);
			try
			{
				File.WriteAllText(this.GetTempItemPath(item), new StoredEntry(item).ToXml());
				PathUtil.MoveFile(this.GetTempItemPath(item), this.GetItemPath(item));
			}
			finally
			{
				System.Threading.Monitor.Exit(value);
			}
		}
		catch (Exception ex)
		{
			FileLogger.Instance.Error(Resources.msgUnableToWritePersistentApplicationInfoObject + ex);
		}
	}

	public void RemoveItem(CacheFile item)
	{
		try
		{
			object value;
			System.Threading.Monitor.Enter(value = this.syncRoot);
			try
			{
				if (File.Exists(this.GetItemPath(item)))
				{
					File.Delete(this.GetItemPath(item));
				}
			}
			finally
			{
				System.Threading.Monitor.Exit(value);
			}
		}
		catch (Exception ex)
		{
			FileLogger.Instance.Error(Resources.msgUnableToDeletePersistentApplicationInfoObject + ex);
		}
	}

	public StoredEntry[] LoadItems()
	{
		StoredEntry[] array2;
		object value;
		System.Threading.Monitor.Enter(value = this.syncRoot);
		try
		{
			List<StoredEntry> list = new List<StoredEntry>();
			string[] array = this.ReadAllItemTexts();
			for (int i = 0; i < array.Length; i++)
			{
				try
				{
					list.Add(StoredEntry.FromXml(array[i]));
				}
				catch (Exception ex)
				{
					FileLogger.Instance.Warn(Resources.msgUnableToReadPersistentApplicationInfoObject + ex);
				}
			}
			array2 = list.ToArray();
		}
		finally
		{
			System.Threading.Monitor.Exit(value);
		}
		return array2;
	}

	public string[] ReadAllItemTexts()
	{
		string[] array2;
		object value;
		System.Threading.Monitor.Enter(value = this.syncRoot);
		try
		{
			List<string> list = new List<string>();
			string[] array = Directory.GetFiles(this.directory, "*.application-info");
			for (int i = 0; i < array.Length; i++)
			{
				try
				{
					list.Add(File.ReadAllText(array[i]));
				}
				catch (Exception ex)
				{
					FileLogger.Instance.Warn(Resources.msgUnableToReadPersistentApplicationInfoObject + ex);
				}
			}
			array2 = list.ToArray();
		}
		finally
		{
			System.Threading.Monitor.Exit(value);
		}
		return array2;
	}

	private object syncRoot = new object();

	private string directory;
}
