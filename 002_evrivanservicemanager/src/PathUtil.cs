/*
 * Wraps file and directory operations so that paths of 248 characters or more, after
 * NormalizePath, go through NativeFileApi calls on prefixed paths, while shorter ones use the
 * System.IO classes. Each public method first passes its path through NormalizePath, which
 * rewrites separators, extra colons and invalid characters. It then picks the branch by the
 * normalized length. normalizeUncLeadingPath adds the long-path prefix only on the native branch.
 * Native handles are either closed before returning or handed to the returned FileStream, which
 * then owns them.
 */
using System;
using System.IO;
using System.Text;
using System.Web;
using System.ComponentModel;
using System.Collections.Generic;
using Microsoft.Win32.SafeHandles;

public static class PathUtil
{

	public static string CombinePaths(string path1, string path2)
	{
		// Trailing separators are trimmed so the join adds exactly one, e.g. "C:\a\" with "b"
		// gives "C:\a\b".
		string trimmed = NormalizePath(path1).TrimEnd(System.IO.Path.DirectorySeparatorChar);

		string fullpath = NormalizePath(trimmed + System.IO.Path.DirectorySeparatorChar + path2);
		fullpath = fullpath.TrimEnd(System.IO.Path.DirectorySeparatorChar);

		// Adds the long-path prefix back when path1 carried it and the joined result does not
		// start with it.
		if (HasLongPathPrefix(path1) && false == fullpath.StartsWith(NativeFileApi.LongPathPrefix))
		{
			fullpath = fullpath.Insert(0, NativeFileApi.LongPathPrefix);
		}

		return fullpath;
	}

	public static string GetParentDirectory(string path)
	{
		path = NormalizePath(path);

		// The loop body always returns, so this works as an if for long paths; an index of 0 or -1
		// means there is no usable parent.
		while (path.Length >= 248)
		{
			int index = path.LastIndexOf(System.IO.Path.DirectorySeparatorChar);
			if (index > 0)
			{
				return path.Substring(0, index);
			}
			else
			{
				FileLogger.Instance.Error(ResourceLookup.GetString(26135));
				return null;
			}
		}

		// When the last '\' comes after the last '/', the text before it is returned, e.g. "a/b\c"
		// gives "a/b". Otherwise, including when neither is present, Path.GetDirectoryName
		// decides.
		return path.LastIndexOf('\\') > path.LastIndexOf('/') ? path.Substring(0, path.LastIndexOf('\\')) : System.IO.Path.GetDirectoryName(path);
	}

	public static bool EnsureDirectoryExists(string path)
	{
		try
		{
			if (DirectoryExists(path))
			{
				return true;
			}

			if (CreateDirectory(path))
			{
				return true;
			}

			// If the creation reported false, the ancestors are created first by recursing on the
			// parent, and then this level is tried again. Only IOException is caught; other
			// exceptions reach the caller.
			int index = path.LastIndexOf(System.IO.Path.DirectorySeparatorChar);
			if (index > 0)
			{
				string parent = path.Substring(0, index);
				return EnsureDirectoryExists(parent) && CreateDirectory(path);
			}

			return false;
		}
		catch (IOException ex)
		{
			FileLogger.Instance.Error(ResourceLookup.GetString(31196) + ex);
		}

		return false;
	}

	public static bool CreateDirectory(string path)
	{
		path = NormalizePath(path);

		if (DirectoryExists(path))
		{
			return true;
		}

		if (path.Length >= 248)
		{
			// On the native branch the result comes from NativeFileApi.CreateDirectory's return
			// value rather than an exception.
			return NativeFileApi.CreateDirectory(normalizeUncLeadingPath(path), IntPtr.Zero);
		}

		return Directory.CreateDirectory(path) != null;
	}

	public static bool FileExists(string path)
	{
		path = NormalizePath(path);

		if (path.Length >= 248)
		{
			int attributes = NativeFileApi.GetFileAttributes(normalizeUncLeadingPath(path));
			// A negative attribute value is treated as not found, and a set Directory bit means
			// the path is not a file; DirectoryExists applies the opposite bit test.
			return attributes >= 0 && (attributes & (int)FileAttributes.Directory) == 0;
		}

		return File.Exists(path);
	}

	public static bool DirectoryExists(string path)
	{
		path = NormalizePath(path);

		if (path.Length >= 248)
		{
			int attributes = NativeFileApi.GetFileAttributes(normalizeUncLeadingPath(path));
			return attributes >= 0 && (attributes & (int)FileAttributes.Directory) != 0;
		}

		return Directory.Exists(path);
	}


	public static bool IsDirectory(string path)
	{

		try
		{
			path = NormalizePath(path);

			while (path.Length >= 248)
			{
				return DirectoryExists(path);
			}

			return ((File.GetAttributes(path) & FileAttributes.Directory) != 0);
		}
		catch (ArgumentException)
		{
			return false;
		}
		catch (Exception error)
		{
			FileLogger.Instance.Warn("Path.IsDirectory() threw error: " + error);
		}

		return false;
	}

	public static bool HasLongPathPrefix(string path)
	{
		return path.StartsWith(NativeFileApi.LongPathPrefix);
	}

	public static bool IsFullyQualified(string path)
	{
		// Requires at least three characters, or indexing throws IndexOutOfRangeException, and
		// only accepts a drive form such as "C:\".
		return char.IsLetter(path[0]) && ':' == path[1] && '\\' == path[2];
	}

	public static string[] GetEntries(string path)
	{
		return GetEntriesMatching(path, "*");
	}

	public static string[] GetEntriesMatching(string path, string filter)
	{
		path = NormalizePath(path);

		while (path.Length >= 248)
		{
			NativeFileApi.FindData findData;
			// The filter is appended to the directory, so "*" from GetEntries lists every entry.
			NativeFileApi.SafeFindHandle handle = NativeFileApi.FindFirstFile(normalizeUncLeadingPath(path + System.IO.Path.DirectorySeparatorChar + filter), out findData);
			if (handle.IsInvalid)
			{
				throw new Win32Exception();
			}
			List<string> list = new List<string>();
			try
			{
				do
				{
					// The "." and ".." entries are skipped; every other name is returned joined to
					// the directory as a full path.
					if (false == findData.FileName.Equals(".") && false == findData.FileName.Equals(".."))
					{
						list.Add(path + System.IO.Path.DirectorySeparatorChar + findData.FileName);
					}
				} while (NativeFileApi.FindNextFile(handle, out findData));

				int error = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
				// After FindNextFile stops, a last error of 0 or 18 counts as a normal end of
				// listing, and any other code is thrown.
				if (error > 0 && error != 18)
				{
					throw new Win32Exception(error);
				}
			}
			finally
			{
				// The find handle is closed in finally, so it is released even when the error
				// check throws.
				handle.Close();
			}

			return list.ToArray();
		}
		return System.IO.Directory.GetFileSystemEntries(path, filter);
	}

	public static string GetFileExtension(string path)
	{
		path = NormalizePath(path);

		while (path.Length >= 248)
		{
			// Takes the text from the last '.' to the end, dot included; with no dot, or a dot at
			// index 0, it logs and returns null.
			int index = path.LastIndexOf('.');
			if (index > 0)
			{
				return path.Substring(index, path.Length - index);
			}
			else
			{
				FileLogger.Instance.Warn("ERROR: extension extraction is failing, may not be file type.");
				return null;
			}
		}

		return System.IO.Path.GetExtension(path);
	}

	public static string GetFileName(string path)
	{
		path = NormalizePath(path);

		while (path.Length >= 248)
		{
			int index = path.LastIndexOf(System.IO.Path.DirectorySeparatorChar);
			if (index > 0)
			{
				return path.Substring(index + 1, path.Length - index - 1);
			}
			else
			{
				FileLogger.Instance.Warn("ERROR: file name extraction is failing.");
				return null;
			}
		}

		// Cutting after the last '\' first lets Path.GetFileName deal with any '/', e.g.
		// "a\b/c.txt" becomes "b/c.txt" and then "c.txt".
		return System.IO.Path.GetFileName(path.Substring(path.LastIndexOf('\\') + 1));
	}

	public static long GetFileSize(string path)
	{
		path = NormalizePath(path);

		while (path.Length >= 248)
		{
			// Opens for reading with 0x80000000, the same value OpenStream uses for
			// FileAccess.Read. The handle is closed on each path out, including before either
			// throw.
			SafeFileHandle handle = NativeFileApi.CreateFile(normalizeUncLeadingPath(path), 0x80000000, FileShare.Read, IntPtr.Zero, FileMode.Open, FileAttributes.Normal, IntPtr.Zero);
			if (handle.IsInvalid)
			{
				throw new Win32Exception(ResourceLookup.GetString(31012));
			}
			long length = 0;
			if (false == NativeFileApi.GetFileSizeEx(handle, out length))
			{
				handle.Close();
				throw new Win32Exception(ResourceLookup.GetString(31024));
			}
			handle.Close();
			return length;
		}

		return new FileInfo(path).Length;
	}

	public static DateTime GetLastWriteTime(string path)
	{
		path = NormalizePath(path);

		while (path.Length >= 248)
		{
			SafeFileHandle handle = NativeFileApi.CreateFile(normalizeUncLeadingPath(path), 0x80000000, FileShare.Read, IntPtr.Zero, FileMode.Open, FileAttributes.Normal, IntPtr.Zero);
			if (handle.IsInvalid)
			{
				throw new Win32Exception(ResourceLookup.GetString(31012));
			}
			NativeFileApi.FileTime creation = new NativeFileApi.FileTime();
			NativeFileApi.FileTime lastWrite = new NativeFileApi.FileTime();
			if (false == NativeFileApi.GetFileTime(handle, ref creation, IntPtr.Zero, ref lastWrite))
			{
				handle.Close();
				throw new Win32Exception(ResourceLookup.GetString(31003));
			}
			// Joins the two 32-bit halves into one 64-bit count, e.g. High=1 and Low=0 give
			// 4294967296. FromFileTime converts that to local time.
			DateTime modified = DateTime.FromFileTime(((long)lastWrite.HighDateTime) << 32 | lastWrite.LowDateTime);
			handle.Close();
			return modified;
		}

		return new FileInfo(path).LastWriteTime;
	}

	public static DateTime GetCreationTime(string path)
	{
		path = NormalizePath(path);

		while (path.Length >= 248)
		{
			SafeFileHandle handle = NativeFileApi.CreateFile(normalizeUncLeadingPath(path), 0x80000000, FileShare.Read, IntPtr.Zero, FileMode.Open, FileAttributes.Normal, IntPtr.Zero);
			if (handle.IsInvalid)
			{
				throw new Win32Exception(ResourceLookup.GetString(31012));
			}
			NativeFileApi.FileTime creation = new NativeFileApi.FileTime();
			NativeFileApi.FileTime lastWrite = new NativeFileApi.FileTime();
			if (false == NativeFileApi.GetFileTime(handle, ref creation, IntPtr.Zero, ref lastWrite))
			{
				handle.Close();
				throw new Win32Exception(ResourceLookup.GetString(31003));
			}
			// Same joining as in GetLastWriteTime, applied to the creation time.
			DateTime created = DateTime.FromFileTime(((long)creation.HighDateTime) << 32 | creation.LowDateTime);
			handle.Close();
			return created;
		}

		return new FileInfo(path).CreationTime;
	}

	public static FileAttributes GetFileAttributes(string path)
	{
		path = NormalizePath(path);

		while (path.Length >= 248)
		{
			return (FileAttributes)NativeFileApi.GetFileAttributes(normalizeUncLeadingPath(path));
		}

		return File.GetAttributes(path);
	}

	public static FileStream CreateWriteStream(string path)
	{
		path = NormalizePath(path);

		while (path.Length >= 248)
		{
			// FileMode.Create creates the file or truncates an existing one. The returned
			// FileStream takes the handle, so disposing the stream closes it.
			SafeFileHandle handle = NativeFileApi.CreateFile(normalizeUncLeadingPath(path), 0x40000000, FileShare.Read, IntPtr.Zero, FileMode.Create, FileAttributes.Normal, IntPtr.Zero);
			if (handle.IsInvalid)
			{
				throw new Win32Exception();
			}
			return new FileStream(handle, FileAccess.Write);
		}

		return new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.Read);
	}

	public static FileStream OpenReadStream(string path)
	{
		path = NormalizePath(path);

		while (path.Length >= 248)
		{
			// FileShare.ReadWrite lets other handles keep reading and writing while this stream is
			// open.
			SafeFileHandle handle = NativeFileApi.CreateFile(normalizeUncLeadingPath(path), 0x80000000, FileShare.ReadWrite, IntPtr.Zero, FileMode.Open, FileAttributes.Normal, IntPtr.Zero);
			if (handle.IsInvalid)
			{
				throw new Win32Exception();
			}

			return new FileStream(handle, FileAccess.Read);
		}

		return new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
	}

	public static FileStream OpenStream(string path, FileMode mode, FileAccess access, FileShare share)
	{
		path = NormalizePath(path);

		while (path.Length >= 248)
		{
			// This starting value stays only when access matches none of the three cases below.
			uint desiredaccess = 0x10000000;

			switch (access)
			{
				case FileAccess.Read:
					desiredaccess = 0x80000000;
					break;
				case FileAccess.Write:
					desiredaccess = 0x40000000;
					break;
				case FileAccess.ReadWrite:
					desiredaccess = 0x80000000 | 0x40000000;
					break;
			}

			SafeFileHandle handle = NativeFileApi.CreateFile(
				normalizeUncLeadingPath(path),
				desiredaccess,
				share,
				IntPtr.Zero,
				mode,
				FileAttributes.Normal,
				IntPtr.Zero);

			if (handle.IsInvalid)
			{
				throw new Win32Exception();
			}
			return new FileStream(handle, access);
		}

		return new FileStream(path, mode, access, share);
	}

	public static void DeleteFileWithRetry(string path)
	{
		try
		{
			DeleteFile(path);
		}
		catch (IOException)
		{
			// Waits one second and retries once; a second IOException goes to the caller.
			System.Threading.Thread.Sleep(1000);
			DeleteFile(path);
		}
	}

	public static void DeleteFile(string path)
	{
		path = NormalizePath(path);

		// The loop body returns on both branches, so it runs once.
		while (true)
		{
			if (path.Length < 248)
			{
				File.Delete(path);
				return;
			}

			if (false == NativeFileApi.DeleteFile(normalizeUncLeadingPath(path)))
			{
				// Native failures are rethrown as IOException so that DeleteFileWithRetry also
				// retries long paths. File.Delete on the short branch raises no error for a
				// missing file.
				throw new IOException(new Win32Exception().Message);
			}
			return;
		}
	}

	public static void MoveFile(string source, string destination)
	{
		// The destination is removed first because File.Move throws when the target already
		// exists.
		if (FileExists(destination))
		{
			DeleteFileWithRetry(destination);
		}

		string sourcePath = NormalizePath(source);
		string destinationPath = NormalizePath(destination);

		if (sourcePath.Length < 248 && destinationPath.Length < 248)
		{
			try
			{
				File.Move(sourcePath, destinationPath);
			}
			catch (IOException)
			{
				// On a move failure the destination is deleted again if present, and the move is
				// tried once more; a second failure propagates.
				if (FileExists(destination))
				{
					DeleteFileWithRetry(destination);
				}
				File.Move(sourcePath, destinationPath);
			}
			return;
		}

		// The native move is used when either path is 248 characters or longer, and its failure is
		// raised as Win32Exception.
		if (false == NativeFileApi.MoveFile(normalizeUncLeadingPath(sourcePath), normalizeUncLeadingPath(destinationPath)))
		{
			throw new Win32Exception();
		}
	}

	public static string NormalizePath(string path)
	{
		string normpath = normalizeSeparators(path);

		// driveColon is the index of the colon allowed after a drive letter: 1, or the prefix
		// length plus 1.
		int driveColon = HasLongPathPrefix(normpath) ? NativeFileApi.LongPathPrefix.Length + 1 : 1;
		if (normpath.Length > 2 && normpath.LastIndexOf(':') > driveColon)
		{
			int index = normpath.LastIndexOf(':');
			// Replaces colons from the last one backwards until only the drive colon remains, e.g.
			// in "C:\a:b" the colon at index 4 is replaced.
			while (index > driveColon)
			{
				normpath = normpath.Remove(index, 1);
				normpath = normpath.Insert(index, ResourceLookup.GetString(30946));
				index = normpath.LastIndexOf(':');
			}
		}

		if (-1 == normpath.IndexOfAny(System.IO.Path.GetInvalidPathChars()))
		{
			return normpath;
		}

		char[] illegal = System.IO.Path.GetInvalidPathChars();
		for (int i = 0; i < illegal.Length; i++)
		{
			if (-1 != normpath.IndexOf(illegal[i]))
			{
				char[] array = new char[1];
				array[0] = illegal[i];
				var found = new string(array);
				// Each invalid character becomes its upper-case URL-encoded form, e.g. '|' becomes
				// "%7C".
				var replacement = Encoding.ASCII.GetString(HttpUtility.UrlEncodeToBytes(found)).ToUpper();
				normpath = normpath.Replace(found, replacement);
			}
		}

		return normpath;
	}

	private static string normalizeSeparators(string path)
	{
		if (path.IndexOf(UrlBuilder.FolderSuffix) >= 0)
		{
			// When the path contains FolderSuffix, every occurrence of that suffix's first
			// character becomes the directory separator.
			return path.Replace(UrlBuilder.FolderSuffix[0], System.IO.Path.DirectorySeparatorChar);
		}

		return path;
	}

	private static string normalizeUncLeadingPath(string path)
	{
		if (HasLongPathPrefix(path))
		{
			return path;
		}
		if (false == path.StartsWith(@"\\"))
		{
			return NativeFileApi.LongPathPrefix + path;
		}
		// A path starting with "\\" keeps everything after those two characters behind
		// LongUncPrefix. Paths that already carry LongPathPrefix are returned as they are, and all
		// other paths get LongPathPrefix.
		return NativeFileApi.LongUncPrefix + path.Substring(2);
	}
}
