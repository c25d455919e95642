using System;
using System.Collections.Generic;

public class ServerFileSystem : FileSystemOperations
{
	/// <summary>
	/// Walks the extension list in order and copies each recognised name into new_file_info,
	/// skipping unknown names. Because TryParse never throws and writes a default on bad text, a
	/// value that does not parse resets its field to 0 or MinValue. Two names both feed Accessed:
	/// once the 56794 name has been seen, later 56328 entries are ignored. For example, [56328=A,
	/// 56794=B, 56328=C] leaves Accessed as B.
	/// </summary>
	private void write_to_info(ExtensionInfo[] arr_path, ref CacheEntry new_file_info)
	{
		int x = 0; bool is_create_time_first = false;
		for (; x < arr_path.Length; ++x)
		{
			ExtensionInfo path_ = arr_path[x];

			try
			{
				if (StringTable.Get(56430) == path_.Name)
				{
					uint.TryParse(path_.Value, out new_file_info.Flags);
				}
				else if (StringTable.Get(56328) == path_.Name)
				{
					if (!is_create_time_first)
						DateTime.TryParse(path_.Value, out new_file_info.Accessed);
				}
				else if (StringTable.Get(56339) == path_.Name)
				{
					DateTime.TryParse(path_.Value, out new_file_info.Created);
				}
				else if (StringTable.Get(56382) == path_.Name)
				{
					DateTime.TryParse(path_.Value, out new_file_info.Modified);
				}
				else if (StringTable.Get(56794) == path_.Name)
				{
					is_create_time_first = true;
					DateTime.TryParse(path_.Value, out new_file_info.Accessed);
				}
			}
			catch (Exception ex)
			{
				// An exception in one entry is only logged, and the loop goes on with the next
				// entry.
				Logger.Instance.Warning(StringTable.Get(56806) + ex.ToString());
			}
		}
	}

	/// <summary>
	/// Builds the reverse of write_to_info, adding a pair only for fields that are set. MinValue
	/// dates and zero flags produce nothing, and a null info gives an empty array. Accessed is
	/// written under both names that write_to_info reads it from.
	/// </summary>
	private ExtensionInfo[] fileAttributes_from_info(CacheEntry info)
	{
		List<ExtensionInfo> tmp_result = new List<ExtensionInfo>();

		if (null == info)
			return tmp_result.ToArray();

		if (DateTime.MinValue != info.Created)
			tmp_result.Add(new ExtensionInfo(StringTable.Get(56339), DateFormatter.Format(info.Created)));

		if (DateTime.MinValue != info.Modified)
			tmp_result.Add(new ExtensionInfo(StringTable.Get(56382), DateFormatter.Format(info.Modified)));

		if (DateTime.MinValue != info.Accessed)
		{
			tmp_result.Add(new ExtensionInfo(StringTable.Get(56794), DateFormatter.Format(info.Accessed)));
			tmp_result.Add(new ExtensionInfo(StringTable.Get(56328), DateFormatter.Format(info.Accessed)));
		}

		if (0 != info.Flags)
			tmp_result.Add(new ExtensionInfo(StringTable.Get(56430), info.Flags.ToString()));

		return tmp_result.ToArray();
	}

	/// <summary>
	/// Stores each top-level feed item as a directory entry with flags 16, using the item's Created
	/// time as Accessed. On failure the registry is marked locked, labelled with the error code and
	/// message, and returned without entries added.
	/// </summary>
	private EntryRegistry list_buckets(StorageAccount _path, EntryRegistry now_info)
	{
		FeedLoader read = new FeedLoader(_path);
		if (!OperationHelper.Execute(read))
		{
			now_info.IsLocked = true;
			now_info.Label = read.ErrorCode + StringTable.Get(39888) + read.ErrorMessage;
			return now_info;
		}

		FeedItem[] values = read.Items;
		for (int x = 0; x < values.Length; ++x)
		{
			FeedItem value = values[x];

			CacheEntry entry = new CacheEntry(value.Name, 16u, true);
			entry.Flags = 16u;
			entry.Accessed = value.Created;
			now_info.Store(entry);
		}

		return now_info;
	}

	/// <summary>
	/// Lists one level under the path, passing TrailingSlash as the last loader argument. An empty
	/// Items array is logged and returns the registry unchanged and not locked.
	/// </summary>
	private EntryRegistry list_objects(StorageAccount _path, EntryRegistry now_info)
	{
		PagedFeedLoader read = new PagedFeedLoader(_path, null, 0, 0, UrlBuilder.TrailingSlash);
		if (!OperationHelper.Execute(read))
		{
			now_info.IsLocked = true;
			now_info.Label = string.Concat(read.ErrorCode, StringTable.Get(39888), read.ErrorMessage);
			return now_info;
		}

		if (read.Items.Length <= 0)
		{
			Logger.Instance.Warning(StringTable.Get(56720));
			return now_info;
		}

		PageRecord[] pages = read.Items;
		for (int x = 0; x < pages.Length; ++x)
		{
			PageRecord page = pages[x];
			ChildEntry[] sols = page.g;
			for (int y = 0; y < sols.Length; ++y)
			{
				ChildEntry sol = sols[y];
				// Children whose d(...) result is empty are skipped. bj_ children become
				// directories with '/' trimmed from both ends and the current time as Accessed.
				// Other children become files built from ob and od.
				string name = sol.d(page.b);
				if (string.IsNullOrEmpty(name))
					continue;

				if (sol.bj_)
				{
					CacheEntry dir_info = new CacheEntry(name.Trim(new char[] { '/' }), 16u, true);
					dir_info.Flags = 16u;
					dir_info.Accessed = DateTime.Now;
					now_info.Store(dir_info);
				}
				else
				{
					CacheEntry file_info = new CacheEntry(name, 128u, sol.ob, sol.od);
					now_info.Store(file_info);
				}
			}
		}

		return now_info;
	}

	/// <summary>
	/// Returns 0 on success, 5 when the error code equals table entry 46722, and 31 for any other
	/// failure. The create, delete and rename methods pass this value straight to their callers.
	/// </summary>
	private int map_result(S3RequestBase request)
	{
		if (OperationHelper.Execute(request))
			return 0;

		if (StringTable.Get(46722) == request.ErrorCode)
			return 5;

		return 31;
	}

	/// <summary>
	/// Asks for the path's own descriptor first. If that fails, it falls back to a listing with
	/// arguments 8 and 1 and decides from the first page's children.
	/// </summary>
	public override CacheEntry GetFileInfo(StorageAccount _path)
	{
		if (!HostNameValidator.IsValidHostName(_path.Name))
			return null;

		PathDescriptor path = new PathDescriptor(_path);
		if (OperationHelper.Execute(path))
		{
			// An empty path with a successful descriptor is the named account itself, returned as
			// a directory.
			if (_path.IsPathEmpty)
				return new CacheEntry(_path.Name, 16u, true);

			CacheEntry post_file_info = new CacheEntry(_path.Path, 128u, path.a, path.BytesTotal);
			// Extension values from the descriptor overwrite the fields already set from a and
			// BytesTotal.
			write_to_info(path.b, ref post_file_info);
			return post_file_info;
		}

		PagedFeedLoader read = new PagedFeedLoader(_path, null, 8, 1, UrlBuilder.TrailingSlash);
		if (!OperationHelper.Execute(read))
			return null;

		if (read.Items.Length <= 0 || read.Items[0].g.Length <= 0)
			return null;

		ChildEntry[] sols = read.Items[0].g;
		for (int x = 0; x < sols.Length; ++x)
		{
			ChildEntry sol = sols[x];
			// A child whose oa equals the path plus TrailingSlash makes the result a directory.
			// One equal to the bare path makes it a file. The first match in list order wins.
			if (sol.oa == string.Concat(_path.Path, UrlBuilder.TrailingSlash))
				return new CacheEntry(_path.Path, 16u, true);

			if (sol.oa == _path.Path)
				return new CacheEntry(sol.oa, 128u, sol.ob, sol.od);
		}

		// With no exact match, any child with a non-empty d(...) name makes the path count as a
		// directory.
		for (int x = 0; x < sols.Length; ++x)
		{
			string name = sols[x].d(read.Items[0].b);
			if (!string.IsNullOrEmpty(name))
				return new CacheEntry(_path.Path, 16u, true);
		}

		return null;
	}

	public override bool GetWin32Attributes(StorageAccount _path, ref CacheEntry _info)
	{
		// An empty path succeeds and leaves _info unchanged.
		if (_path.IsPathEmpty)
			return true;

		if (_info.IsDirectory)
			_path.Path = UrlBuilder.EnsureTrailingSlash(_path.Path);

		PathDescriptor path = new PathDescriptor(_path);
		if (!OperationHelper.Execute(path))
			return false;

		write_to_info(path.b, ref _info);
		// Shared is set only after the descriptor request succeeded.
		_info.Shared = true;

		return true;
	}

	public override bool PutWin32Attributes(CacheFile _ctx)
	{
		// Having no set fields counts as success even for an empty path. An empty path that does
		// have attributes fails.
		ExtensionInfo[] attributes = fileAttributes_from_info(_ctx.Entry);
		if (attributes.Length < 1)
			return true;

		if (_ctx.Request.IsPathEmpty)
			return false;

		// A temporary entry built from _ctx.Attributes serves only to test IsDirectory, so
		// directory attributes go to the slash-terminated path.
		if (new CacheEntry((string)null, _ctx.Attributes, true).IsDirectory)
			_ctx.Request.Path = UrlBuilder.EnsureTrailingSlash(_ctx.Request.Path);

		return OperationHelper.Execute(new ResponseCommand(_ctx.Request, attributes));
	}

	public override int CreateFile(StorageAccount _path)
	{
		if (_path.IsPathEmpty) return 31;

		return map_result(new CreateFileCommand(_path));
	}

	public override bool DownloadFile(StorageAccount _path, string _local)
	{
		if (_path.IsPathEmpty) return false;

		return OperationHelper.Execute(new DownloadCommand(_path, _local));
	}

	public override int DeleteFile(StorageAccount _path)
	{
		if (_path.IsPathEmpty) return 31;

		return map_result(new DeleteFileCommand(_path));
	}

	public override int RenameFile(StorageAccount _old, StorageAccount _new)
	{
		if (_old.IsPathEmpty || _new.IsPathEmpty)
			return 31;

		return map_result(new RenameFileCommand(_old, _new));
	}

	public override bool ReadFile(StorageAccount _path, long _position, byte[] _buffer, int _bytes_to_read, ref int _bytes_was_read, ref bool do_not_retry_read, ref DownloadSession _response)
	{
		if (_path.IsPathEmpty)
		{
			do_not_retry_read = true;
			return false;
		}

		// au_ is copied to _bytes_was_read whether or not the read succeeded.
		ReadCommand results = new ReadCommand(_path, _position, _bytes_to_read, _buffer, _response);
		bool is_ok = OperationHelper.Execute(results);
		_bytes_was_read = results.au_;

		if (!is_ok)
		{
			// Only the error code matching entry 56764 stops retries. Other failures leave
			// do_not_retry_read as the caller set it.
			if (StringTable.Get(56764) == results.ErrorCode)
				do_not_retry_read = true;
		}

		// _response is replaced only on success, so a failed read keeps the caller's session.
		if (is_ok)
			_response = results.b;
		return is_ok;
	}

	public override EntryRegistry GetDirListing(StorageAccount _path, EntryRegistry _dir_listing)
	{
		// An empty account name lists the top level. Otherwise the entries under the path are
		// listed.
		if (_path.IsNameEmpty)
			return list_buckets(_path, _dir_listing);
		else
			return list_objects(_path, _dir_listing);
	}

	public override int CreateDirectory(StorageAccount _path)
	{
		// An empty path targets the account name itself, which must pass the host-name check
		// before a Pinger command is run through map_result.
		if (!_path.IsPathEmpty)
			return map_result(new CreateDirectoryCommand(_path));

		if (!HostNameValidator.IsValidHostName(_path.Name))
			return 31;

		return map_result(new Pinger(_path));
	}

	public override int DeleteDirectory(StorageAccount _path)
	{
		// For an empty path the account itself is removed with DeleteFileCommand, after the same
		// host-name check.
		if (!_path.IsPathEmpty)
			return map_result(new RemoveDirectoryCommand(_path));

		if (!HostNameValidator.IsValidHostName(_path.Name))
			return 31;

		return map_result(new DeleteFileCommand(_path));
	}

	public override bool RenameDirectory(StorageAccount _old, StorageAccount _new)
	{
		if (_old.IsPathEmpty || _new.IsPathEmpty)
			return false;

		// Creates _new first and then removes the slash-terminated _old entry. It then renames
		// every listed child one at a time, returning false on the first failure. Renames already
		// done stay in place.
		if (0 != CreateDirectory(_new))
			return false;

		_old.Path = UrlBuilder.EnsureTrailingSlash(_old.Path);
		DeleteFile(_old);

		PagedFeedLoader read = new PagedFeedLoader(_old, null, 0, 0, null);
		if (!OperationHelper.Execute(read))
		{
			Logger.Instance.Warning(StringTable.Get(56655));
			return false;
		}

		if (read.Items.Length <= 0)
		{
			Logger.Instance.Warning(StringTable.Get(56701));
			return false;
		}

		PageRecord[] pages = read.Items;
		for (int x = 0; x < pages.Length; ++x)
		{
			StorageAccount old_file = new StorageAccount(_old);
			StorageAccount new_file = new StorageAccount(_new);

			ChildEntry[] sols = pages[x].g;
			for (int i = 0; i < sols.Length; ++i)
			{
				ChildEntry sol = sols[i];
				if (string.IsNullOrEmpty(sol.oa))
					continue;

				// Moves the remainder of oa after the _old prefix under _new. If _old.Path is "a/"
				// and oa is "a/b", the remainder is "b", and the new path becomes _new.Path plus
				// TrailingSlash plus "b".
				new_file.Path = string.IsNullOrEmpty(_old.Path) ? sol.oa : sol.oa.Remove(0, _old.Path.Length);
				new_file.Path = new_file.Path.Insert(0, string.Concat(_new.Path, UrlBuilder.TrailingSlash));
				old_file.Path = sol.oa;

				// Children flagged bj_ keep a trailing slash on the new path.
				if (sol.bj_)
					new_file.Path = UrlBuilder.EnsureTrailingSlash(new_file.Path);

				if (0 != RenameFile(old_file, new_file))
					return false;
			}
		}

		return true;
	}

	public override bool IsDirectoryEmpty(StorageAccount _path)
	{
		// An empty path is listed as is, without a slash added.
		if (!_path.IsPathEmpty)
		{
			_path.Path = UrlBuilder.EnsureTrailingSlash(_path.Path);
		}

		// Lists with arguments 2 and 1. A failed listing is logged and reported as not empty.
		PagedFeedLoader read = new PagedFeedLoader(_path, null, 2, 1, null);
		if (!OperationHelper.Execute(read))
		{
			Logger.Instance.Warning(StringTable.Get(56621));
			return false;
		}

		// More than one child means not empty. A single child still counts as empty when its oa
		// equals the slash-terminated path itself.
		bool has_entries = read.Items.Length > 0 && read.Items[0].g.Length > 1;
		if (!has_entries && read.Items.Length > 0 && 1 == read.Items[0].g.Length)
			has_entries = read.Items[0].g[0].oa != _path.Path;

		return !has_entries;
	}
}
