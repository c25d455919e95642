using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

// Windows calls for paths of 248 characters or more (PathUtil) and for the clipboard's owner (ClipboardHelper).
public static class NativeFileApi
{
	public static readonly string LongPathPrefix = @"\\?\";
	public static readonly string LongUncPrefix = @"\\?\UNC\";

	[StructLayout(LayoutKind.Sequential)]
	public struct FileTime
	{
		public uint LowDateTime;
		public uint HighDateTime;
	}

	// WIN32_FIND_DATA
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	public struct FindData
	{
		public uint Attributes;
		public FileTime CreationTime;
		public FileTime LastAccessTime;
		public FileTime LastWriteTime;
		public uint FileSizeHigh;
		public uint FileSizeLow;
		public uint Reserved0;
		public uint Reserved1;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
		public string FileName;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 14)]
		public string AlternateFileName;
	}

	public sealed class SafeFindHandle : SafeHandleZeroOrMinusOneIsInvalid
	{
		private SafeFindHandle() : base(true)
		{
		}

		protected override bool ReleaseHandle()
		{
			return FindClose(handle);
		}
	}

	[DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
	public static extern bool CreateDirectory(string path, IntPtr securityAttributes);

	[DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
	public static extern int GetFileAttributes(string path);

	[DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
	public static extern SafeFindHandle FindFirstFile(string path, out FindData findData);

	[DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
	public static extern bool FindNextFile(SafeFindHandle handle, out FindData findData);

	[DllImport("kernel32.dll", SetLastError = true)]
	private static extern bool FindClose(IntPtr handle);

	[DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
	public static extern SafeFileHandle CreateFile(string path, uint access, FileShare share, IntPtr securityAttributes, FileMode mode, FileAttributes attributes, IntPtr template);

	[DllImport("kernel32.dll", SetLastError = true)]
	public static extern bool GetFileSizeEx(SafeFileHandle handle, out long size);

	[DllImport("kernel32.dll", SetLastError = true)]
	public static extern bool GetFileTime(SafeFileHandle handle, ref FileTime creation, IntPtr lastAccess, ref FileTime lastWrite);

	[DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
	public static extern bool DeleteFile(string path);

	[DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
	public static extern bool MoveFile(string from, string to);

	[DllImport("user32.dll")]
	private static extern IntPtr GetOpenClipboardWindow();

	[DllImport("user32.dll")]
	private static extern int GetWindowThreadProcessId(IntPtr window, out int processId);

	// The process that holds the clipboard open, or null.
	public static Process GetClipboardOwner()
	{
		IntPtr window = GetOpenClipboardWindow();
		if (window == IntPtr.Zero)
		{
			return null;
		}
		int processId;
		GetWindowThreadProcessId(window, out processId);
		return Process.GetProcessById(processId);
	}
}
