using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Web;
using Microsoft.Win32.SafeHandles;

public static class FileSystemHelper
{
    /// <summary>
    /// Paths whose normalized length is at least this value skip the System.IO calls and go through
    /// the native Codes calls on a path built by ToWin32Path. Every public member applies the same
    /// threshold.
    /// </summary>
    private const int MaxShortPathLength = 248;
    /// <summary>
    /// Win32 error code that ends a find loop normally. ListFilesMatching throws on any other
    /// positive last error.
    /// </summary>
    private const int ErrorNoMoreFiles = 18;
    /// <summary>
    /// Standard Win32 access masks. OpenFileStream combines Read and Write for ReadWrite access and
    /// uses All only for access values outside those three.
    /// </summary>
    private const uint GenericRead = 0x80000000u;
    private const uint GenericWrite = 0x40000000u;
    private const uint GenericAll = 0x10000000u;

    /// <summary>
    /// Loaded from the string table once, when the type is first used. HasLongPathPrefix,
    /// NormalizePath, CombinePaths and ToWin32Path all test or emit this exact string.
    /// </summary>
    private static readonly string LongPathPrefix = StringTable.Get(33245);

    /// <summary>
    /// Trailing separators are trimmed before and after joining, so the result never ends in a
    /// separator. If the input path carried the long-path prefix and the normalized result no
    /// longer starts with it, the prefix is inserted again.
    /// </summary>
    public static string CombinePaths(string path, string name) {
        string basePath = NormalizePath(path).TrimEnd(Path.DirectorySeparatorChar);
        string combined = NormalizePath(basePath + Path.DirectorySeparatorChar + name).TrimEnd(Path.DirectorySeparatorChar);
        if (path.StartsWith(LongPathPrefix) && !combined.StartsWith(LongPathPrefix)) {
            combined = combined.Insert(0, LongPathPrefix);
        }
        return combined;
    }

    /// <summary>
    /// Long paths cut the string at the last separator, so an input ending in a separator returns
    /// the same path without that separator. A separator only at index 0, or no separator at all,
    /// is logged and gives null.
    /// </summary>
    public static string GetParentDirectory(string path) {
        string normalized = NormalizePath(path);
        if (normalized.Length >= MaxShortPathLength) {
            int index = normalized.LastIndexOf(Path.DirectorySeparatorChar);
            if (index > 0) {
                return normalized.Substring(0, index);
            }
            Logger.Instance.Error(StringTable.Get(40758));
            return null;
        }
        return Path.GetDirectoryName(normalized);
    }

    /// <summary>
    /// Recursive: an existing path succeeds at once, then a direct create is tried. Only if that
    /// fails is the last component cut off, the parent built first and this level created
    /// afterwards. The recursion stops with false when no separator remains past index 0, and an
    /// IOException anywhere is logged and also gives false.
    /// </summary>
    public static bool CreateDirectoryPath(string path) {
        bool created = false;
        try {
            if (DirectoryExists(path)) {
                return true;
            }
            if (CreateDirectory(path)) {
                return true;
            }
            int index = path.LastIndexOf(Path.DirectorySeparatorChar);
            if (index > 0) {
                string parent = path.Substring(0, index);
                created = CreateDirectoryPath(parent) ? CreateDirectory(path) : false;
            }
        } catch (IOException ex) {
            Logger.Instance.Error(StringTable.Get(33023) + ex.ToString());
            return false;
        }
        return created;
    }

    public static bool CreateDirectory(string path) {
        string normalized = NormalizePath(path);
        if (DirectoryExists(normalized)) {
            return true;
        }
        // Long paths use the native call, whose boolean is returned as is. The short branch
        // returns true unless Directory.CreateDirectory returns null, because its failures surface
        // as exceptions instead.
        if (normalized.Length >= MaxShortPathLength) {
            return Codes.f(ToWin32Path(normalized), IntPtr.Zero);
        }
        return !(Directory.CreateDirectory(normalized) == null);
    }

    public static bool DirectoryExists(string path) {
        string normalized = NormalizePath(path);
        if (normalized.Length >= MaxShortPathLength) {
            int attributes = Codes.g(ToWin32Path(normalized));
            // A negative result is treated as "no such path", and bit 16
            // (FileAttributes.Directory) tells directories from files. FileExists uses the same
            // value with the bit cleared.
            return attributes >= 0 && (attributes & 16) != 0;
        }
        return Directory.Exists(normalized);
    }

    public static bool FileExists(string path) {
        string normalized = NormalizePath(path);
        if (normalized.Length >= MaxShortPathLength) {
            int attributes = Codes.g(ToWin32Path(normalized));
            return attributes >= 0 && (attributes & 16) == 0;
        }
        return File.Exists(normalized);
    }

    /// <summary>
    /// Long paths defer to DirectoryExists, which already returns false for missing paths. On short
    /// paths File.GetAttributes throws for a missing path. Argument errors return false silently,
    /// while any other exception is logged as a warning before returning false.
    /// </summary>
    public static bool IsDirectory(string path) {
        try {
            string normalized = NormalizePath(path);
            if (normalized.Length >= MaxShortPathLength) {
                return DirectoryExists(normalized);
            }
            return !((File.GetAttributes(normalized) & FileAttributes.Directory) == 0);
        } catch (ArgumentException) {
            return false;
        } catch (Exception ex) {
            Logger.Instance.Warning(string.Concat(StringTable.Get(32914), ex));
            return false;
        }
    }

    public static bool HasLongPathPrefix(string path) {
        return path.StartsWith(LongPathPrefix);
    }

    /// <summary>
    /// Accepts only drive-rooted paths such as C:\dir, so prefixed and \\server paths give false.
    /// The first three characters are indexed directly, so the input must have at least three.
    /// </summary>
    public static bool IsAbsolutePath(string path) {
        if (!char.IsLetter(path[0])) {
            return false;
        }
        if (':' != path[1]) {
            return false;
        }
        return '\\' == path[2];
    }

    /// <summary>
    /// Delegates with a fixed pattern taken from the string table.
    /// </summary>
    public static string[] ListFiles(string path) {
        return ListFilesMatching(path, StringTable.Get(32952));
    }

    /// <summary>
    /// Both branches return full paths and include files as well as directories. The long branch
    /// runs a native find over the directory joined with the pattern. An invalid handle throws
    /// using the last Win32 error.
    /// </summary>
    public static string[] ListFilesMatching(string path, string pattern) {
        string normalized = NormalizePath(path);
        if (normalized.Length >= MaxShortPathLength) {
            Codes.FindData data;
            Codes.FindHandle handle = Codes.n(ToWin32Path(normalized + Path.DirectorySeparatorChar + pattern), out data);
            if (handle.IsInvalid) {
                throw new Win32Exception();
            }
            var entries = new List<string>();
            try {
                do {
                    // Two names from the string table are dropped from the native results. The
                    // remaining names are joined onto the normalized directory.
                    if (!data.FileName.Equals(StringTable.Get(39369)) && !data.FileName.Equals(StringTable.Get(40484))) {
                        entries.Add(normalized + Path.DirectorySeparatorChar + data.FileName);
                    }
                } while (Codes.o(handle, out data));
                // The loop ends when the next-entry call fails. That failure is expected to carry
                // ErrorNoMoreFiles, and any other positive code is thrown. The finally block
                // closes the handle either way.
                int error = Marshal.GetLastWin32Error();
                if (error > 0 && error != ErrorNoMoreFiles) {
                    throw new Win32Exception(error);
                }
            } finally {
                handle.Close();
            }
            return entries.ToArray();
        }
        return Directory.GetFileSystemEntries(normalized, pattern);
    }

    public static string GetExtension(string path) {
        string normalized = NormalizePath(path);
        // Long branch: the substring from the last dot keeps the dot, so a path ending in
        // report.txt gives ".txt". A dot only at index 0, or none, logs a warning and returns
        // null.
        if (normalized.Length >= MaxShortPathLength) {
            int index = normalized.LastIndexOf('.');
            if (index > 0) {
                return normalized.Substring(index, normalized.Length - index);
            }
            Logger.Instance.Warning(StringTable.Get(32954));
            return null;
        }
        return Path.GetExtension(normalized);
    }

    public static string GetFileName(string path) {
        string normalized = NormalizePath(path);
        // Long branch: everything after the last separator is returned, so a path ending in
        // \dir\file.txt gives "file.txt".
        if (normalized.Length >= MaxShortPathLength) {
            int index = normalized.LastIndexOf(Path.DirectorySeparatorChar);
            if (index > 0) {
                return normalized.Substring(index + 1, normalized.Length - index - 1);
            }
            Logger.Instance.Warning(StringTable.Get(32875));
            return null;
        }
        return Path.GetFileName(normalized);
    }

    public static long GetFileSize(string path) {
        string normalized = NormalizePath(path);
        if (normalized.Length >= MaxShortPathLength) {
            // Opened for read with read sharing. The handle is closed before the exception is
            // thrown when the size query fails, as well as on success.
            SafeFileHandle handle = Codes.h(ToWin32Path(normalized), GenericRead, FileShare.Read, IntPtr.Zero, FileMode.Open, FileAttributes.Normal, IntPtr.Zero);
            if (handle.IsInvalid) {
                throw new Win32Exception(StringTable.Get(32775));
            }
            long size = 0L;
            if (!Codes.i(handle, out size)) {
                handle.Close();
                throw new Win32Exception(StringTable.Get(32811));
            }
            handle.Close();
            return size;
        }
        return new FileInfo(normalized).Length;
    }

    public static DateTime GetLastWriteTime(string path) {
        string normalized = NormalizePath(path);
        if (normalized.Length >= MaxShortPathLength) {
            SafeFileHandle handle = Codes.h(ToWin32Path(normalized), GenericRead, FileShare.Read, IntPtr.Zero, FileMode.Open, FileAttributes.Normal, IntPtr.Zero);
            if (handle.IsInvalid) {
                throw new Win32Exception(StringTable.Get(32775));
            }
            Codes.FileTimeInfo creationTime = default(Codes.FileTimeInfo);
            Codes.FileTimeInfo lastWriteTime = default(Codes.FileTimeInfo);
            if (!Codes.j(handle, ref creationTime, IntPtr.Zero, ref lastWriteTime)) {
                handle.Close();
                throw new Win32Exception(StringTable.Get(32818));
            }
            // The two 32-bit halves are rebuilt into one 64-bit file time, with b as the upper
            // half and a as the lower. For example, b = 1 and a = 0 give 4294967296.
            // DateTime.FromFileTime then converts that value to local time.
            DateTime result = DateTime.FromFileTime((long)lastWriteTime.b << 32 | lastWriteTime.a);
            handle.Close();
            return result;
        }
        return new FileInfo(normalized).LastWriteTime;
    }

    public static DateTime GetCreationTime(string path) {
        string normalized = NormalizePath(path);
        if (normalized.Length >= MaxShortPathLength) {
            SafeFileHandle handle = Codes.h(ToWin32Path(normalized), GenericRead, FileShare.Read, IntPtr.Zero, FileMode.Open, FileAttributes.Normal, IntPtr.Zero);
            if (handle.IsInvalid) {
                throw new Win32Exception(StringTable.Get(32775));
            }
            Codes.FileTimeInfo creationTime = default(Codes.FileTimeInfo);
            Codes.FileTimeInfo lastWriteTime = default(Codes.FileTimeInfo);
            // The same native call as in GetLastWriteTime fills both structures, with the middle
            // argument passed as zero. Only the creation value is used here.
            if (!Codes.j(handle, ref creationTime, IntPtr.Zero, ref lastWriteTime)) {
                handle.Close();
                throw new Win32Exception(StringTable.Get(32818));
            }
            DateTime result = DateTime.FromFileTime((long)creationTime.b << 32 | creationTime.a);
            handle.Close();
            return result;
        }
        return new FileInfo(normalized).CreationTime;
    }

    public static FileAttributes GetAttributes(string path) {
        string normalized = NormalizePath(path);
        if (normalized.Length >= MaxShortPathLength) {
            // The native result is cast straight to FileAttributes.
            return (FileAttributes)Codes.g(ToWin32Path(normalized));
        }
        return File.GetAttributes(normalized);
    }

    public static FileStream CreateWriteStream(string path) {
        string normalized = NormalizePath(path);
        if (normalized.Length >= MaxShortPathLength) {
            // FileMode.Create truncates an existing file or creates a new one. The returned
            // FileStream wraps the handle, so disposing the stream closes it.
            SafeFileHandle handle = Codes.h(ToWin32Path(normalized), GenericWrite, FileShare.Read, IntPtr.Zero, FileMode.Create, FileAttributes.Normal, IntPtr.Zero);
            if (handle.IsInvalid) {
                throw new Win32Exception();
            }
            return new FileStream(handle, FileAccess.Write);
        }
        return new FileStream(normalized, FileMode.Create, FileAccess.Write, FileShare.Read);
    }

    public static FileStream OpenReadStream(string path) {
        string normalized = NormalizePath(path);
        if (normalized.Length >= MaxShortPathLength) {
            // ReadWrite sharing lets other writers keep the file open while this stream reads it.
            SafeFileHandle handle = Codes.h(ToWin32Path(normalized), GenericRead, FileShare.ReadWrite, IntPtr.Zero, FileMode.Open, FileAttributes.Normal, IntPtr.Zero);
            if (handle.IsInvalid) {
                throw new Win32Exception();
            }
            return new FileStream(handle, FileAccess.Read);
        }
        return new FileStream(normalized, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
    }

    public static FileStream OpenFileStream(string path, FileMode mode, FileAccess access, FileShare share) {
        string normalized = NormalizePath(path);
        if (normalized.Length >= MaxShortPathLength) {
            uint desiredAccess = GenericAll;
            if (FileAccess.Read == access) {
                desiredAccess = GenericRead;
            } else if (FileAccess.Write == access) {
                desiredAccess = GenericWrite;
            } else if (FileAccess.ReadWrite == access) {
                desiredAccess = GenericRead | GenericWrite;
            }
            // The mode and share arguments are passed through to the native open unchanged. Only
            // the access value is translated.
            SafeFileHandle handle = Codes.h(ToWin32Path(normalized), desiredAccess, share, IntPtr.Zero, mode, FileAttributes.Normal, IntPtr.Zero);
            if (handle.IsInvalid) {
                throw new Win32Exception();
            }
            return new FileStream(handle, access);
        }
        return new FileStream(normalized, mode, access, share);
    }

    /// <summary>
    /// Makes exactly one retry, one second after an IOException. A second failure propagates to the
    /// caller. On long paths DeleteFile reports failure as IOException too, so the retry covers
    /// both branches.
    /// </summary>
    public static void DeleteFileWithRetry(string path) {
        try {
            DeleteFile(path);
        } catch (IOException) {
            Thread.Sleep(1000);
            DeleteFile(path);
        }
    }

    public static void DeleteFile(string path) {
        string normalized = NormalizePath(path);
        if (normalized.Length < MaxShortPathLength) {
            File.Delete(normalized);
            return;
        }
        // A native failure is rethrown as IOException carrying the message of the last Win32
        // error. That keeps the exception type of the short branch.
        if (!Codes.k(ToWin32Path(normalized))) {
            throw new IOException(new Win32Exception().Message);
        }
    }

    /// <summary>
    /// An existing destination is deleted first because File.Move does not overwrite. The
    /// short-path move retries once after an IOException, deleting any destination again before the
    /// second attempt. The native move is used if either path reaches the threshold.
    /// </summary>
    public static void MoveFile(string source, string destination) {
        if (FileExists(destination)) {
            DeleteFileWithRetry(destination);
        }
        string sourcePath = NormalizePath(source);
        string destinationPath = NormalizePath(destination);
        if (sourcePath.Length < MaxShortPathLength && destinationPath.Length < MaxShortPathLength) {
            try {
                File.Move(sourcePath, destinationPath);
            } catch (IOException) {
                if (FileExists(destination)) {
                    DeleteFileWithRetry(destination);
                }
                File.Move(sourcePath, destinationPath);
            }
            return;
        }
        if (!Codes.m(ToWin32Path(sourcePath), ToWin32Path(destinationPath))) {
            throw new Win32Exception();
        }
    }

    /// <summary>
    /// Runs three steps in order. Separators are unified first, then every colon after the drive
    /// colon is replaced with a string-table value. Finally any invalid path character is
    /// URL-encoded in upper case.
    /// </summary>
    public static string NormalizePath(string path) {
        string result = UseDirectorySeparator(path);
        if (result.Length > 2) {
            // The drive colon sits at index 1, or just past the prefix when one is present. Only
            // colons beyond that index are rewritten, last one first, until none remain.
            int driveColon = HasLongPathPrefix(result) ? LongPathPrefix.Length + 1 : 1;
            int index = result.LastIndexOf(':');
            while (index > driveColon) {
                result = result.Remove(index, 1);
                result = result.Insert(index, StringTable.Get(33241));
                index = result.LastIndexOf(':');
            }
        }
        if (-1 == result.IndexOfAny(Path.GetInvalidPathChars())) {
            return result;
        }
        char[] invalidChars = Path.GetInvalidPathChars();
        for (int i = 0; i < invalidChars.Length; i++) {
            char invalid = invalidChars[i];
            if (-1 == result.IndexOf(invalid)) {
                continue;
            }
            char[] chars = new char[1];
            chars[0] = invalid;
            string original = new string(chars);
            // The character is URL-encoded and upper-cased, so '|' becomes "%7C". Every occurrence
            // of it in the path is replaced.
            string encoded = Encoding.ASCII.GetString(HttpUtility.UrlEncodeToBytes(original)).ToUpper();
            result = result.Replace(original, encoded);
        }
        return result;
    }

    /// <summary>
    /// Already prefixed paths are returned unchanged. Paths starting with two backslashes lose them
    /// and get Codes.lz in front, and all others get Codes.ly.
    /// </summary>
    private static string ToWin32Path(string path) {
        if (HasLongPathPrefix(path)) {
            return path;
        }
        if (!path.StartsWith(@"\\")) {
            return Codes.ly + path;
        }
        return Codes.lz + path.Substring(2);
    }

    private static string UseDirectorySeparator(string path) {
        // The whole TrailingSlash string is tested, but only its first character is replaced, at
        // every place it occurs.
        if (path.IndexOf(UrlBuilder.TrailingSlash) >= 0) {
            return path.Replace(UrlBuilder.TrailingSlash[0], Path.DirectorySeparatorChar);
        }
        return path;
    }
}
