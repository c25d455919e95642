/*
 * Stores CacheFile items as XML text files, one per item, in a named subfolder under the
 * configuration directory, and reads them all back. A save writes the XML to a ".bak" sibling and
 * then moves that file onto the final path. A removal deletes the final file. Every public method
 * takes the same lock object, so operations on one instance run one at a time. LoadItems calls
 * ReadAllItemTexts while it already holds that lock, which works because Monitor locks are
 * reentrant. Per-file read, write and parse errors are logged, not thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using evrivan_lib;

public class ItemFileStore
{
	/// <summary>
	/// Creates the folder if it is missing, so later writes and GetFiles calls can assume it
	/// exists.
	/// </summary>
	private string GetStorageDirectory(string name)
	{
		string root = Path.Combine(AppConfig.GetConfigDirectory(), "AddonApplicationInfo");
		string path = Path.Combine(root, name);
		if (!PathUtil.DirectoryExists(path))
		{
			PathUtil.EnsureDirectoryExists(path);
		}
		return path;
	}

	private string GetItemPath(CacheFile item)
	{
		// The file name comes from the item's Label, so two items with the same Label share one
		// file.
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
				// The whole XML is written to the temporary path before the move, so the final
				// name is replaced only by a complete write.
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
			// The error is logged and swallowed, so the caller gets no sign that the save failed.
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
		StoredEntry[] items;
		object value;
		System.Threading.Monitor.Enter(value = this.syncRoot);
		try
		{
			List<StoredEntry> list = new List<StoredEntry>();
			string[] texts = this.ReadAllItemTexts();
			for (int i = 0; i < texts.Length; i++)
			{
				try
				{
					// A file whose text does not parse is skipped with a warning, and the
					// remaining files still load.
					list.Add(StoredEntry.FromXml(texts[i]));
				}
				catch (Exception ex)
				{
					FileLogger.Instance.Warn(Resources.msgUnableToReadPersistentApplicationInfoObject + ex);
				}
			}
			items = list.ToArray();
		}
		finally
		{
			System.Threading.Monitor.Exit(value);
		}
		return items;
	}

	public string[] ReadAllItemTexts()
	{
		string[] texts;
		object value;
		System.Threading.Monitor.Enter(value = this.syncRoot);
		try
		{
			List<string> list = new List<string>();
			// Leftover ".bak" files end in ".bak", so this pattern does not pick them up.
			string[] files = Directory.GetFiles(this.directory, "*.application-info");
			for (int i = 0; i < files.Length; i++)
			{
				try
				{
					list.Add(File.ReadAllText(files[i]));
				}
				catch (Exception ex)
				{
					FileLogger.Instance.Warn(Resources.msgUnableToReadPersistentApplicationInfoObject + ex);
				}
			}
			texts = list.ToArray();
		}
		finally
		{
			System.Threading.Monitor.Exit(value);
		}
		return texts;
	}

	private object syncRoot = new object();

	private string directory;
}
