// Stand-in for the CBFS driver (EldoS Callback File System 3.x, .NET API, namespace CallbackFS), which cannot be had
// here. It has the surface MountConfig uses, keeps the driver's state (storage, media, mounting points) and has one
// Raise* method per callback: each builds the info objects as the driver would, calls the subscribed handler and
// returns what the handler sets, so that a caller can play the operating system's part. No driver, no kernel.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace CallbackFS
{
    public delegate void CbFsMountEvent(CallbackFileSystem sender);
    public delegate void CbFsUnmountEvent(CallbackFileSystem sender);
    public delegate void CbFsGetVolumeSizeEvent(CallbackFileSystem sender, ref long totalNumberOfSectors, ref long numberOfFreeSectors);
    public delegate void CbFsGetVolumeLabelEvent(CallbackFileSystem sender, ref string label);
    public delegate void CbFsSetVolumeLabelEvent(CallbackFileSystem sender, string label);
    public delegate void CbFsGetVolumeIdEvent(CallbackFileSystem sender, ref uint volumeID);
    public delegate void CbFsCreateFileEvent(CallbackFileSystem sender, string fileName, uint desiredAccess, uint fileAttributes, uint shareMode, CbFsFileInfo fileInfo, CbFsHandleInfo handleInfo);
    public delegate void CbFsOpenFileEvent(CallbackFileSystem sender, string fileName, uint desiredAccess, uint fileAttributes, uint shareMode, CbFsFileInfo fileInfo, CbFsHandleInfo handleInfo);
    public delegate void CbFsCloseFileEvent(CallbackFileSystem sender, CbFsFileInfo fileInfo, CbFsHandleInfo handleInfo);
    public delegate void CbFsGetFileInfoEvent(CallbackFileSystem sender, string fileName, ref bool fileExists, ref DateTime creationTime, ref DateTime lastAccessTime, ref DateTime lastWriteTime,
        ref long endOfFile, ref long allocationSize, ref CBFS_LARGE_INTEGER fileId, ref uint fileAttributes, ref string shortFileName, ref string realFileName);
    public delegate void CbFsEnumerateDirectoryEvent(CallbackFileSystem sender, CbFsFileInfo directoryInfo, CbFsHandleInfo handleInfo, CbFsDirectoryEnumerationInfo enumerationInfo,
        string mask, int index, bool restart, ref bool fileFound, ref string fileName, ref string shortFileName, ref DateTime creationTime, ref DateTime lastAccessTime, ref DateTime lastWriteTime,
        ref long endOfFile, ref long allocationSize, ref CBFS_LARGE_INTEGER fileId, ref uint attributes);
    public delegate void CbFsCloseDirectoryEnumerationEvent(CallbackFileSystem sender, CbFsFileInfo directoryInfo, CbFsDirectoryEnumerationInfo enumerationInfo);
    public delegate void CbFsSetAllocationSizeEvent(CallbackFileSystem sender, CbFsFileInfo fileInfo, long allocationSize);
    public delegate void CbFsSetEndOfFileEvent(CallbackFileSystem sender, CbFsFileInfo fileInfo, long endOfFile);
    public delegate void CbFsSetFileAttributesEvent(CallbackFileSystem sender, CbFsFileInfo fileInfo, CbFsHandleInfo handleInfo, DateTime creationTime, DateTime lastAccessTime, DateTime lastWriteTime, uint attributes);
    public delegate void CbFsCanFileBeDeletedEvent(CallbackFileSystem sender, CbFsFileInfo fileInfo, CbFsHandleInfo handleInfo, ref bool canBeDeleted);
    public delegate void CbFsDeleteFileEvent(CallbackFileSystem sender, CbFsFileInfo fileInfo);
    public delegate void CbFsRenameOrMoveFileEvent(CallbackFileSystem sender, CbFsFileInfo fileInfo, string newFileName);
    public delegate void CbFsReadFileEvent(CallbackFileSystem sender, CbFsFileInfo fileInfo, long position, byte[] buffer, int bytesToRead, ref int bytesRead);
    public delegate void CbFsWriteFileEvent(CallbackFileSystem sender, CbFsFileInfo fileInfo, long position, byte[] buffer, int bytesToWrite, ref int bytesWritten);
    public delegate void CbFsIsDirectoryEmptyEvent(CallbackFileSystem sender, CbFsFileInfo directoryInfo, string fileName, ref bool isEmpty);

    [Flags]
    public enum CbFsStorageCharacteristics { scRemovableMedia = 1, scReadOnlyDevice = 2 }

    public struct CBFS_LARGE_INTEGER { public long QuadPart; }

    public struct SERVICE_STATUS { public int currentState; }

    public class ECBFSError : Exception
    {
        public uint ErrorCode { get; private set; }
        public ECBFSError(uint errorCode) : base("CBFS error " + errorCode) { ErrorCode = errorCode; }
    }

    public class CbFsFileInfo
    {
        public CbFsFileInfo(string fileName, uint attributes) { FileName = fileName; Attributes = attributes; }
        public string FileName { get; private set; }
        public uint Attributes { get; private set; }
        public IntPtr UserContext { get; set; }
    }

    public class CbFsHandleInfo { }

    public class CbFsDirectoryEnumerationInfo { public IntPtr UserContext { get; set; } }

    public class CallbackFileSystem
    {
        /// <summary>Instances whose media is mounted (MountConfig keeps its own private)</summary>
        public static readonly List<CallbackFileSystem> Mounted = new List<CallbackFileSystem>();
        public static string RegistrationKey, ProductName;
        public readonly List<string> MountingPoints = new List<string>();
        public string FileSystemName;

        public event CbFsMountEvent OnMount;
        public event CbFsUnmountEvent OnUnmount;
        public event CbFsGetVolumeSizeEvent OnGetVolumeSize;
        public event CbFsGetVolumeLabelEvent OnGetVolumeLabel;
        public event CbFsSetVolumeLabelEvent OnSetVolumeLabel;
        public event CbFsGetVolumeIdEvent OnGetVolumeId;
        public event CbFsCreateFileEvent OnCreateFile;
        public event CbFsOpenFileEvent OnOpenFile;
        public event CbFsCloseFileEvent OnCloseFile;
        public event CbFsGetFileInfoEvent OnGetFileInfo;
        public event CbFsEnumerateDirectoryEvent OnEnumerateDirectory;
        public event CbFsCloseDirectoryEnumerationEvent OnCloseDirectoryEnumeration;
        public event CbFsSetAllocationSizeEvent OnSetAllocationSize;
        public event CbFsSetEndOfFileEvent OnSetEndOfFile;
        public event CbFsSetFileAttributesEvent OnSetFileAttributes;
        public event CbFsCanFileBeDeletedEvent OnCanFileBeDeleted;
        public event CbFsDeleteFileEvent OnDeleteFile;
        public event CbFsRenameOrMoveFileEvent OnRenameOrMoveFile;
        public event CbFsReadFileEvent OnReadFile;
        public event CbFsWriteFileEvent OnWriteFile;
        public event CbFsIsDirectoryEmptyEvent OnIsDirectoryEmpty;

        public CbFsStorageCharacteristics StorageCharacteristics { get; set; }
        public bool CaseSensitiveFileNames { get; set; }
        public bool ParallelProcessingAllowed { get; set; }
        public bool SerializeCallbacks { get; set; }
        public bool FileCacheEnabled { get; set; }
        public bool NonexistentFilesCacheEnabled { get; set; }
        public bool MetaDataCacheEnabled { get; set; }
        public bool Active { get; private set; }
        public bool StoragePresent { get; private set; }
        public int MountingPointCount { get { return MountingPoints.Count; } }
        public int SectorSize { get { return 512; } }

        public static void SetRegistrationKey(string key) { RegistrationKey = key; }
        public static void Initialize(string productName) { ProductName = productName; }
        public static void GetModuleStatus(string productName, int module, ref bool running, ref int versionHigh, ref int versionLow, ref SERVICE_STATUS status)
        {
            running = false;
        }
        /// <summary>The mounted instance with a mounting point that starts with <paramref name="mountName"/> (e.g. "Z:")</summary>
        public static CallbackFileSystem Find(string mountName)
        {
            lock (Mounted) return Mounted.Find(f => f.MountingPoints.Exists(p => p.StartsWith(mountName)));
        }

        public void CreateStorage() { StoragePresent = true; }
        public void DeleteStorage(bool force) { StoragePresent = false; }
        public void MountMedia(int timeout)
        {
            Active = true;
            lock (Mounted) Mounted.Add(this);
            OnMount(this);
        }
        public void UnmountMedia(bool force)
        {
            Active = false;
            lock (Mounted) Mounted.Remove(this);
            OnUnmount(this);
        }
        public void SetFileSystemName(string name) { FileSystemName = name; }
        public void AddMountingPoint(string mountingPoint) { AddMountingPoint(mountingPoint, 0, null); }
        public void AddMountingPoint(string mountingPoint, uint flags, object authenticationId)
        {
            lock (Mounted)
            {
                if (Mounted.Exists(f => f.MountingPoints.Contains(mountingPoint))) throw new ECBFSError(183);
                MountingPoints.Add(mountingPoint);
            }
        }
        public void DeleteMountingPoint(int index) { MountingPoints.RemoveAt(index); }
        public void GetOriginatorProcessName(ref string name) { name = Process.GetCurrentProcess().ProcessName; }

        // The operating system's side: one call per callback, as the driver makes it
        public long RaiseGetVolumeSize(out long numberOfFreeSectors)
        {
            long total = 0; numberOfFreeSectors = 0;
            OnGetVolumeSize(this, ref total, ref numberOfFreeSectors);
            return total;
        }
        public string RaiseGetVolumeLabel() { string label = ""; OnGetVolumeLabel(this, ref label); return label; }
        public void RaiseSetVolumeLabel(string label) { OnSetVolumeLabel(this, label); }
        public uint RaiseGetVolumeId() { uint id = 0; OnGetVolumeId(this, ref id); return id; }
        public CbFsFileInfo RaiseCreateFile(string fileName, uint fileAttributes)
        {
            CbFsFileInfo fileInfo = new CbFsFileInfo(fileName, fileAttributes);
            OnCreateFile(this, fileName, 0x12019F, fileAttributes, 3, fileInfo, new CbFsHandleInfo());
            return fileInfo;
        }
        public CbFsFileInfo RaiseOpenFile(string fileName, uint fileAttributes)
        {
            CbFsFileInfo fileInfo = new CbFsFileInfo(fileName, fileAttributes);
            OnOpenFile(this, fileName, 0x12019F, fileAttributes, 3, fileInfo, new CbFsHandleInfo());
            return fileInfo;
        }
        public void RaiseCloseFile(CbFsFileInfo fileInfo) { OnCloseFile(this, fileInfo, new CbFsHandleInfo()); }
        public bool RaiseGetFileInfo(string fileName, out DateTime lastWriteTime, out long endOfFile, out uint attributes)
        {
            bool exists = false;
            DateTime creation = DateTime.MinValue, access = DateTime.MinValue;
            long allocation = 0;
            CBFS_LARGE_INTEGER id = new CBFS_LARGE_INTEGER();
            string shortName = "", realName = "";
            lastWriteTime = DateTime.MinValue; endOfFile = 0; attributes = 0;
            OnGetFileInfo(this, fileName, ref exists, ref creation, ref access, ref lastWriteTime, ref endOfFile, ref allocation, ref id, ref attributes, ref shortName, ref realName);
            return exists;
        }
        public bool RaiseEnumerateDirectory(CbFsFileInfo directoryInfo, CbFsDirectoryEnumerationInfo enumerationInfo, string mask, int index, bool restart,
            out string fileName, out DateTime lastWriteTime, out long endOfFile, out uint attributes)
        {
            bool found = false;
            DateTime creation = DateTime.MinValue, access = DateTime.MinValue;
            long allocation = 0;
            CBFS_LARGE_INTEGER id = new CBFS_LARGE_INTEGER();
            string shortName = "";
            fileName = ""; lastWriteTime = DateTime.MinValue; endOfFile = 0; attributes = 0;
            OnEnumerateDirectory(this, directoryInfo, new CbFsHandleInfo(), enumerationInfo, mask, index, restart, ref found, ref fileName, ref shortName,
                ref creation, ref access, ref lastWriteTime, ref endOfFile, ref allocation, ref id, ref attributes);
            return found;
        }
        public void RaiseCloseDirectoryEnumeration(CbFsFileInfo directoryInfo, CbFsDirectoryEnumerationInfo enumerationInfo)
        {
            OnCloseDirectoryEnumeration(this, directoryInfo, enumerationInfo);
        }
        public void RaiseSetAllocationSize(CbFsFileInfo fileInfo, long allocationSize) { OnSetAllocationSize(this, fileInfo, allocationSize); }
        public void RaiseSetEndOfFile(CbFsFileInfo fileInfo, long endOfFile) { OnSetEndOfFile(this, fileInfo, endOfFile); }
        public void RaiseSetFileAttributes(CbFsFileInfo fileInfo, DateTime creationTime, DateTime lastAccessTime, DateTime lastWriteTime, uint attributes)
        {
            OnSetFileAttributes(this, fileInfo, new CbFsHandleInfo(), creationTime, lastAccessTime, lastWriteTime, attributes);
        }
        public bool RaiseCanFileBeDeleted(CbFsFileInfo fileInfo)
        {
            bool canBeDeleted = false;
            OnCanFileBeDeleted(this, fileInfo, new CbFsHandleInfo(), ref canBeDeleted);
            return canBeDeleted;
        }
        public void RaiseDeleteFile(CbFsFileInfo fileInfo) { OnDeleteFile(this, fileInfo); }
        public void RaiseRenameOrMoveFile(CbFsFileInfo fileInfo, string newFileName) { OnRenameOrMoveFile(this, fileInfo, newFileName); }
        public int RaiseReadFile(CbFsFileInfo fileInfo, long position, byte[] buffer, int bytesToRead)
        {
            int bytesRead = 0;
            OnReadFile(this, fileInfo, position, buffer, bytesToRead, ref bytesRead);
            return bytesRead;
        }
        public int RaiseWriteFile(CbFsFileInfo fileInfo, long position, byte[] buffer, int bytesToWrite)
        {
            int bytesWritten = 0;
            OnWriteFile(this, fileInfo, position, buffer, bytesToWrite, ref bytesWritten);
            return bytesWritten;
        }
        public bool RaiseIsDirectoryEmpty(CbFsFileInfo directoryInfo, string fileName)
        {
            bool isEmpty = false;
            OnIsDirectoryEmpty(this, directoryInfo, fileName, ref isEmpty);
            return isEmpty;
        }
    }
}
