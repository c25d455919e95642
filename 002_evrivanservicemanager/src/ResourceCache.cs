/*
 * Keeps an in-memory metadata cache of remote storage paths next to a PageCache that holds their
 * content. ResourceCache maps each directory path to an EntryStore of child entries keyed by file
 * name. Invalidate, Move and Create first drop the affected content from Index under a lock on
 * Index, then adjust the listings under a lock on listings. Failures inside these operations are
 * logged as warnings and swallowed, so callers see null or no change rather than an exception.
 * CacheEntry holds per-file metadata, CacheFile wraps a local backing file with its upload state,
 * and DownloadSession tracks where a sequential download should resume.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Threading;
using System.Net;
using System.IO;
using System.Text;
public class ResourceCache
{
	public PageCache Index;
	private CachePolicy cachePolicy;
	/// <summary>
	/// Drops the listing stored under key, which is the listing whose own path is key, so a
	/// directory's children are forgotten. A missing key is ignored. Taking the lock is re-entrant
	/// when the caller already holds it, as in GetListing.
	/// </summary>
	private void RemoveListing(string key)
	{
		try
		{
			lock (listings)
			{
				if (listings.ContainsKey(key))
				{
					listings.Remove(key);
				}
			}
		}
		catch (Exception ex)
		{
			FileLogger.Instance.Warn(ResourceLookup.GetString(14795) + ex.ToString());
		}
	}
	/// <summary>
	/// Keys are directory paths: parents from PathUtil.GetParentDirectory here, or a connection's
	/// own PrefixedPath in GetListing. Every access is made under lock(listings).
	/// </summary>
	private Dictionary<string, EntryStore> listings = new Dictionary<string, EntryStore>();
	public ResourceCache(CachePolicy policy, string folderName, long maxSizeMegabytes)
	{
		cachePolicy = policy;
		Index = new PageCache(policy, folderName, maxSizeMegabytes);
	}
	public void Clear()
	{
		FileLogger.Instance.Info(ResourceLookup.GetString(14767));
		try
		{
			lock (listings)
			{
				listings.Clear();
			}
			// listings is cleared before Index, each under its own lock, so a concurrent reader
			// can briefly see empty listings while content is still cached.
			lock (Index)
			{
				Index.Clear();
			}
		}
		catch (Exception ex)
		{
			FileLogger.Instance.Warn(ResourceLookup.GetString(14774) + ex.ToString());
		}
	}
	/// <summary>
	/// Drops the content, then any listing stored under the path itself, then the entry's name from
	/// its parent's listing.
	/// </summary>
	public void Invalidate(StorageConnection connection)
	{
		string path = default(string);
		FileLogger.Instance.InfoFormat(ResourceLookup.GetString(14749), connection.PrefixedPath);
		try
		{
			string key;
			lock (Index)
			{
				Index.RemoveKey(connection);
			}
			key = PathUtil.GetParentDirectory(connection.PrefixedPath);
			path = PathUtil.GetFileName(connection.PrefixedPath);
			this.RemoveListing(connection.PrefixedPath);
			lock (listings)
			{
				if (!listings.ContainsKey(key))
				{
					// Nothing is cached for the parent, so no entry needs removing. Returning from
					// inside the lock still releases it.
					return;
				}
				listings[key].Delete(path);
			}
		}
		catch (Exception ex)
		{
			FileLogger.Instance.Warn(ResourceLookup.GetString(14717) + ex.ToString());
		}
	}
	/// <summary>
	/// Both paths lose their cached content and any listings stored under them. The entry moves
	/// only if the parent listing exists and GetIfValid accepts it under the policy. Otherwise the
	/// target is left uncached and the next lookup misses.
	/// </summary>
	public void Move(StorageConnection source, StorageConnection target)
	{
		string oldpath = default(string), newpath = default(string), newkey = default(string);
		FileLogger.Instance.InfoFormat2(ResourceLookup.GetString(14685), source.PrefixedPath, target.PrefixedPath);
		try
		{
			string key;
			CacheEntry entry;
			lock (Index)
			{
				Index.RemoveKey(source);
				Index.RemoveKey(target);
			}
			key = PathUtil.GetParentDirectory(source.PrefixedPath);
			newpath = PathUtil.GetFileName(target.PrefixedPath);
			newkey = PathUtil.GetParentDirectory(target.PrefixedPath);
			oldpath = PathUtil.GetFileName(source.PrefixedPath);
			this.RemoveListing(source.PrefixedPath);
			this.RemoveListing(target.PrefixedPath);
			lock (listings)
			{
				if (!listings.ContainsKey(key))
				{
					return;
				}
				entry = listings[key].GetIfValid(oldpath, cachePolicy);
				if (null == entry)
				{
					return;
				}
				// Delete must run before Key is changed because it looks the entry up by oldpath.
				// The new Key is the target file name, and Put files the entry under it in the
				// target parent, which is created if absent.
				listings[key].Delete(oldpath);
				entry.Key = newpath;
				if (!listings.ContainsKey(newkey))
				{
					listings.Add(newkey, new EntryStore());
				}
				listings[newkey].Put(entry);
			}
		}
		catch (Exception ex)
		{
			FileLogger.Instance.Warn(ResourceLookup.GetString(14641) + ex.ToString());
		}
	}
	/// <summary>
	/// Records the path as existing with the given flags in its parent listing, creating that
	/// listing if needed. Old content for the path is dropped first.
	/// </summary>
	public void Create(StorageConnection connection, uint flags)
	{
		string path = default(string);
		CacheEntry entry = default(CacheEntry);
		FileLogger.Instance.InfoFormat(ResourceLookup.GetString(14609), connection.PrefixedPath);
		try
		{
			string key;
			lock (Index)
			{
				Index.RemoveKey(connection);
			}
			key = PathUtil.GetParentDirectory(connection.PrefixedPath);
			path = PathUtil.GetFileName(connection.PrefixedPath);
			entry = new CacheEntry(path, flags, true);
			lock (listings)
			{
				if (!listings.ContainsKey(key))
				{
					listings.Add(key, new EntryStore());
				}
				listings[key].Put(entry);
			}
		}
		catch (Exception ex)
		{
			FileLogger.Instance.Warn(ResourceLookup.GetString(14577) + ex.ToString());
		}
	}
	/// <summary>
	/// Only supplied fields are merged. Size -1, DateTime.MinValue times and zero Flags mean "leave
	/// as is". For example, a change with Size 100, Modified set and Created MinValue updates only
	/// Size and Modified. The lookup uses Find rather than GetIfValid.
	/// </summary>
	public void Update(StorageConnection connection, CacheEntry changes)
	{
		FileLogger.Instance.Info(string.Format(ResourceLookup.GetString(14545), connection.PrefixedPath, changes.Size, changes.Created, changes.Accessed, changes.Modified, changes.Flags));
		try
		{
			string key = PathUtil.GetParentDirectory(connection.PrefixedPath);
			string path = PathUtil.GetFileName(connection.PrefixedPath);
			lock (listings)
			{
				if (!listings.ContainsKey(key))
				{
					listings.Add(key, new EntryStore());
				}
				CacheEntry entry = listings[key].Find(path);
				if (null == entry)
				{
					// Exists comes from changes only when a new entry is built; an existing entry
					// keeps its own Exists value.
					entry = new CacheEntry(path, changes.Flags, changes.Exists);
				}
				if (-1 != changes.Size)
				{
					entry.Size = changes.Size;
				}
				if (DateTime.MinValue != changes.Created)
				{
					entry.Created = changes.Created;
				}
				if (DateTime.MinValue != changes.Accessed)
				{
					entry.Accessed = changes.Accessed;
				}
				if (DateTime.MinValue != changes.Modified)
				{
					entry.Modified = changes.Modified;
				}
				if (changes.Flags != 0)
				{
					entry.Flags = changes.Flags;
				}
				listings[key].Put(entry);
			}
		}
		catch (Exception ex)
		{
			FileLogger.Instance.Warn(ResourceLookup.GetString(14435) + ex.ToString());
		}
	}
	/// <summary>
	/// Unlike the other methods, this keys by the connection's own path, treating it as a
	/// directory. A listing is always returned. An empty one is created when none exists or when
	/// its CreatedAt is no longer fresh under the policy. Null is returned only after a logged
	/// exception.
	/// </summary>
	public EntryStore GetListing(StorageConnection connection)
	{
		FileLogger.Instance.InfoFormat(ResourceLookup.GetString(14403), connection.PrefixedPath);
		try
		{
			lock (listings)
			{
				if (!listings.ContainsKey(connection.PrefixedPath))
				{
					listings.Add(connection.PrefixedPath, new EntryStore());
				}
				if (!cachePolicy.IsFresh(listings[connection.PrefixedPath].CreatedAt))
				{
					// The stale listing must be removed first, because Dictionary.Add throws on a
					// duplicate key.
					this.RemoveListing(connection.PrefixedPath);
					listings.Add(connection.PrefixedPath, new EntryStore());
					FileLogger.Instance.Info(ResourceLookup.GetString(14840) + connection.PrefixedPath);
				}
				return listings[connection.PrefixedPath];
			}
		}
		catch (Exception ex)
		{
			FileLogger.Instance.Warn(ResourceLookup.GetString(14398) + ex.ToString());
		}
		return null;
	}
	/// <summary>
	/// Returns null when the parent has no listing; otherwise it returns whatever GetIfValid yields
	/// under the policy. No listing is created here.
	/// </summary>
	public CacheEntry FindEntry(StorageConnection connection)
	{
		FileLogger.Instance.InfoFormat(ResourceLookup.GetString(14365), connection.PrefixedPath);
		try
		{
			string keypath = PathUtil.GetParentDirectory(connection.PrefixedPath);
			string path = PathUtil.GetFileName(connection.PrefixedPath);
			lock (listings)
			{
				if (!listings.ContainsKey(keypath))
				{
					return null;
				}
				return listings[keypath].GetIfValid(path, cachePolicy);
			}
		}
		catch (Exception ex)
		{
			FileLogger.Instance.Warn(ResourceLookup.GetString(15354) + ex.ToString());
		}
		return null;
	}
}
/// <summary>
/// Forward-only walk over a copied list of entries. Next returns them in array order, then null
/// once they are exhausted. After Close the list is null, so Next must not be called again.
/// </summary>
public class EntryCursor
{
	private int position = -1;
	private List<CacheEntry> entries = new List<CacheEntry>();
	private EntryCursor()
	{
	}
	public EntryCursor(CacheEntry[] metaarr)
	{
		position = 0;
		entries.AddRange(metaarr);
	}
	public CacheEntry Next()
	{
		if (position >= entries.Count)
		{
			return null;
		}
		return entries[position++];
	}
	public void Close()
	{
		entries.Clear();
		entries = null;
	}
}
public partial class CacheEntry
{
	/// <summary>
	/// The name under which the entry is filed in its parent listing.
	/// </summary>
	public string Key;
	public long Size;
	public uint Flags;
	public bool AttributesLoaded;
	/// <summary>
	/// DateTime.MinValue marks a timestamp as unknown. Merge, Serialize and ResourceCache.Update
	/// all skip unknown timestamps.
	/// </summary>
	public DateTime Created = DateTime.MinValue;
	public DateTime Accessed = DateTime.MinValue;
	public DateTime Modified = DateTime.MinValue;
	public DateTime LastTouched = DateTime.Now;
	public bool Exists = true;
	public CacheEntry(string key, uint flags, DateTime modified, long size)
	{
		Key = key;
		Size = size;
		Flags = flags;
		Modified = modified;
	}
	public CacheEntry(string key, bool exists)
	{
		Key = key;
		Exists = exists;
	}
	public CacheEntry(string key, uint flags, bool exists)
	{
		Key = key;
		Flags = flags;
		Exists = exists;
	}
	/// <summary>
	/// Overwrites a field only when the argument is later than MinValue, or for flags when above
	/// zero. Unknown arguments therefore never erase known values.
	/// </summary>
	public void Merge(DateTime creationTime, DateTime lastAccessTime, DateTime lastWriteTime, uint flags)
	{
		if (creationTime > DateTime.MinValue)
		{
			Created = creationTime;
		}
		if (lastAccessTime > DateTime.MinValue)
		{
			Accessed = lastAccessTime;
		}
		if (lastWriteTime > DateTime.MinValue)
		{
			Modified = lastWriteTime;
		}
		if (flags > 0)
		{
			Flags = flags;
		}
	}
	public void Touch()
	{
		LastTouched = DateTime.Now;
	}
	public bool IsDirectory
	{
		get
		{
			// Bit value 16 of Flags marks the entry as a directory.
			return (Flags & 16) != 0;
		}
	}
	/// <summary>
	/// Each known timestamp is written as its DateTime.ToBinary value, and unknown times and zero
	/// flags are omitted. Key and Size are not written. Deserialize reverses this with
	/// DateTime.FromBinary.
	/// </summary>
	public string Serialize()
	{
		try
		{
			StringBuilder result = new StringBuilder();
			result.Append(ResourceLookup.GetString(15323));
			if (Created > DateTime.MinValue)
			{
				result.AppendFormat(ResourceLookup.GetString(15317), Created.ToBinary());
			}
			if (Accessed > DateTime.MinValue)
			{
				result.AppendFormat(ResourceLookup.GetString(15270), Accessed.ToBinary());
			}
			if (Modified > DateTime.MinValue)
			{
				result.AppendFormat(ResourceLookup.GetString(15289), Modified.ToBinary());
			}
			if (Flags > 0)
			{
				result.AppendFormat(ResourceLookup.GetString(15240), Flags);
			}
			result.Append(ResourceLookup.GetString(15263));
			return result.ToString();
		}
		catch (XmlException ex)
		{
			FileLogger.Instance.Warn(ResourceLookup.GetString(15254) + ex.ToString());
			throw;
		}
	}
	/// <summary>
	/// Starts from an entry with a null Key, zero flags and Exists set to true, and returns it
	/// unchanged when the metadata element is absent. Only XmlException is caught, so a
	/// FormatException from Int64.Parse or UInt32.Parse reaches the caller.
	/// </summary>
	public static CacheEntry Deserialize(XmlNode n)
	{
		try
		{
			XmlElement meta = n[ResourceLookup.GetString(15222)];
			CacheEntry entry = new CacheEntry(null, 0, true);
			if (null == meta)
			{
				return entry;
			}
			XmlElement c = meta[ResourceLookup.GetString(15218)];
			if (null != c)
			{
				entry.Created = DateTime.FromBinary(Int64.Parse(meta[ResourceLookup.GetString(15218)].InnerText));
			}
			c = meta[ResourceLookup.GetString(15217)];
			if (null != c)
			{
				entry.Accessed = DateTime.FromBinary(Int64.Parse(meta[ResourceLookup.GetString(15217)].InnerText));
			}
			c = meta[ResourceLookup.GetString(15181)];
			if (null != c)
			{
				entry.Modified = DateTime.FromBinary(Int64.Parse(meta[ResourceLookup.GetString(15181)].InnerText));
			}
			c = meta[ResourceLookup.GetString(15177)];
			if (null != c)
			{
				entry.Flags = UInt32.Parse(meta[ResourceLookup.GetString(15177)].InnerText);
			}
			return entry;
		}
		catch (XmlException ex)
		{
			FileLogger.Instance.Warn(ResourceLookup.GetString(15175) + ex.ToString());
			throw;
		}
	}
	public override string ToString()
	{
		return String.Format(ResourceLookup.GetString(15141), Key, Size, Created, Accessed, Modified, Flags);
	}
}
/// <summary>
/// Offset and byte length of one range within a file.
/// </summary>
public struct ExpiryStamp
{
	public long Offset;
	public int Length;
	public ExpiryStamp(long position, int length)
	{
		Offset = position;
		Length = length;
	}
}
/// <summary>
/// Local backing file for one remote request, together with its metadata, download session and
/// pending upload.
/// </summary>
public class CacheFile
{
	public CacheEntry Entry;
	public uint Attributes;
	public StorageConnection Request;
	public long RemoteSize;
	public DownloadSession Session;
	public int LastAccessTick;
	protected string label;
	public bool IsRemote;
	public List<ExpiryStamp> Ranges;
	string filePath;
	public CacheFile(StorageConnection request, string filePath, uint attributes)
	{
		Request = request;
		FilePath = filePath;
		Attributes = attributes;
		// The entry is keyed by request.Key and starts with the same attribute flags as the file.
		Entry = new CacheEntry(request.Key, attributes, true);
		// -1 means the remote size is not known yet.
		RemoteSize = -1L;
		Ranges = new List<ExpiryStamp>();
		Label = Path.GetFileName(filePath);
	}
	public string Label
	{
		get
		{
			return label;
		}
		set
		{
			label = value;
		}
	}
	public string FilePath
	{
		get
		{
			return filePath;
		}
		set
		{
			filePath = value;
		}
	}
	System.IO.FileStream fileStream = null;
	public void Stamp()
	{
		LastAccessTick = Environment.TickCount;
	}
	/// <summary>
	/// Opened lazily with OpenOrCreate, so an empty file is created if none exists. ReadWrite
	/// sharing allows other handles to the same file. The stream stays open until CloseStream,
	/// DeleteFile or Release.
	/// </summary>
	public FileStream Stream
	{
		get
		{
			if (null == fileStream)
			{
				fileStream = new FileStream(FilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
			}
			return fileStream;
		}
	}
	public void CloseStream()
	{
		if (null != fileStream)
		{
			fileStream.Close();
			fileStream = null;
		}
	}
	public bool Exists
	{
		get
		{
			return !String.IsNullOrEmpty(filePath) && File.Exists(filePath);
		}
	}
	public bool IsModified = false;
	/// <summary>
	/// For example, with multipart upload enabled and a threshold of 5000, a 6000-byte file exceeds
	/// the limit. A missing file has Size -1 and so stays below any non-negative threshold.
	/// </summary>
	public bool ExceedsLimit
	{
		get
		{
			return (AppConfig.Current.MultipartUpload.BoolValue && AppConfig.Current.MultipartThreshold.LongValue < Size);
		}
	}
	public bool IsResized = false;
	public TransferTask Upload = null;
	public bool HasUpload
	{
		get
		{
			return !(null == Upload);
		}
	}
	/// <summary>
	/// Both IsRunning and IsQueued compare Upload.State with a fixed code and are false when there
	/// is no upload.
	/// </summary>
	public bool IsRunning
	{
		get
		{
			return (null != Upload && 9 == Upload.State);
		}
	}
	public bool IsQueued
	{
		get
		{
			return (null != Upload && 8 == Upload.State);
		}
	}
	/// <summary>
	/// Returns -1 when the path is empty or the file is missing. Returns 0 when FileInfo fails,
	/// after logging the error. Otherwise returns the length in bytes.
	/// </summary>
	public long Size
	{
		get
		{
			if (Exists)
			{
				try
				{
					return new FileInfo(filePath).Length;
				}
				catch (Exception ex)
				{
					FileLogger.Instance.Error(ResourceLookup.GetString(15123) + ex.Message);
					return 0;
				}
			}
			return -1;
		}
	}
	public string UploadId = null;
	public bool DoNotRetryRead = false;
	public object SyncRoot = new object();
	/// <summary>
	/// The stream is closed first so this object's own handle does not block the delete. Errors
	/// from the delete are ignored.
	/// </summary>
	public void DeleteFile()
	{
		while (null != fileStream)
		{
			this.CloseStream();
		}
		if (Exists)
		{
			try
			{
				System.IO.File.Delete(filePath);
			}
			catch
			{
			}
		}
	}
	/// <summary>
	/// Afterwards Ranges is null and Upload is cleared, so the object must not be reused. Any
	/// exception is logged instead of thrown.
	/// </summary>
	public void Release()
	{
		try
		{
			if (null != Session)
			{
				Session.Close();
			}
			this.DeleteFile();
			label = null;
			if (null != fileStream)
			{
				fileStream.Close();
				fileStream = null;
			}
			Ranges.Clear();
			Ranges = null;
			Upload = null;
		}
		catch (Exception ex)
		{
			FileLogger.Instance.Warn(ResourceLookup.GetString(15099) + ex.ToString());
		}
	}
}
/// <summary>
/// Wraps a ByteSource opened by Open and remembers the offset just after the last chunk read.
/// </summary>
public class DownloadSession
{
	System.Net.WebResponse response;
	long nextPosition = 0L;
	/// <summary>
	/// Shared by all sessions and incremented atomically, so ids start at 1 and differ per
	/// instance.
	/// </summary>
	static int instanceCounter = 0;
	int instanceId = -1;
	ByteSource source;
	public int InstanceId
	{
		get
		{
			return instanceId;
		}
	}
	public object SyncRoot = new object();
	DownloadSession()
	{
		instanceId = System.Threading.Interlocked.Increment(ref instanceCounter);
	}
	public static DownloadSession Open(Stream stream, int maxBytesPerSecond)
	{
		DownloadSession session = new DownloadSession();
		session.source = new ByteSource(stream, maxBytesPerSecond);
		return session;
	}
	public ByteSource Source
	{
		get
		{
			return source;
		}
	}
	/// <summary>
	/// For example, Advance(1000, 500) makes IsAt(1500) true and IsAt(1000) false. This lets a
	/// caller tell whether a new read continues where the session left off.
	/// </summary>
	public void Advance(long position, int length)
	{
		nextPosition = position + length;
	}
	public bool IsAt(long position)
	{
		return nextPosition == position;
	}
	/// <summary>
	/// Releases the source and resets the next position to 0, so IsAt(0) is true afterwards.
	/// Exceptions are logged instead of thrown.
	/// </summary>
	public void Close()
	{
		try
		{
			if (null != response)
			{
				Stream s = response.GetResponseStream();
				while (null != s)
				{
					s.Dispose();
					s.Close();
					s = null;
				}
				response.Close();
			}
			if (null != source)
			{
				source.Close();
			}
			nextPosition = 0L;
			response = null;
		}
		catch (Exception ex)
		{
			FileLogger.Instance.Warn(ResourceLookup.GetString(15071) + ex.ToString());
		}
	}
}
