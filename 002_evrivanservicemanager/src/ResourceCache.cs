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
	private void RemoveBucket(string key)
	{
		try
		{
			object obj2 = buckets;
			lock (obj2)
			{
				if (buckets.ContainsKey(key))
				{
					buckets.Remove(key);
				}
			}
		}
		catch (Exception ex)
		{
			FileLogger.Instance.Warn(ResourceLookup.GetString(14795) + ex.ToString());
		}
	}
	private Dictionary<string, EntryStore> buckets = new Dictionary<string, EntryStore>();
	public ResourceCache(CachePolicy policy, string s, long d)
	{
		cachePolicy = policy;
		Index = new PageCache(policy, s, d);
	}
	public void Clear()
	{
		FileLogger.Instance.Info(ResourceLookup.GetString(14767));
		try
		{
			object obj = buckets;
			lock (obj)
			{
				buckets.Clear();
			}
			object obj2 = Index;
			lock (obj2)
			{
				Index.Clear();
			}
		}
		catch (Exception ex)
		{
			FileLogger.Instance.Warn(ResourceLookup.GetString(14774) + ex.ToString());
		}
	}
	public void Invalidate(StorageConnection connection)
	{
		string path = default(string);
		FileLogger.Instance.InfoFormat(ResourceLookup.GetString(14749), connection.PrefixedPath);
		try
		{
			string key;
			object obj = Index;
			lock (obj)
			{
				Index.RemoveKey(connection);
			}
			key = PathUtil.GetParentDirectory(connection.PrefixedPath);
			path = PathUtil.GetFileName(connection.PrefixedPath);
			this.RemoveBucket(connection.PrefixedPath);
			object obj2 = buckets;
			lock (obj2)
			{
				if (!buckets.ContainsKey(key))
				{
					return;
				}
				buckets[key].Delete(path);
			}
		}
		catch (Exception ex)
		{
			FileLogger.Instance.Warn(ResourceLookup.GetString(14717) + ex.ToString());
		}
	}
	public void Move(StorageConnection source, StorageConnection target)
	{
		string oldpath = default(string), path = default(string), oldkey = default(string);
		FileLogger.Instance.InfoFormat2(ResourceLookup.GetString(14685), source.PrefixedPath, target.PrefixedPath);
		try
		{
			string key;
			CacheEntry f;
			object obj = Index;
			lock (obj)
			{
				Index.RemoveKey(source);
				Index.RemoveKey(target);
			}
			key = PathUtil.GetParentDirectory(source.PrefixedPath);
			path = PathUtil.GetFileName(target.PrefixedPath);
			oldkey = PathUtil.GetParentDirectory(target.PrefixedPath);
			oldpath = PathUtil.GetFileName(source.PrefixedPath);
			this.RemoveBucket(source.PrefixedPath);
			this.RemoveBucket(target.PrefixedPath);
			object obj2 = buckets;
			lock (obj2)
			{
				if (!buckets.ContainsKey(key))
				{
					return;
				}
				f = buckets[key].GetIfValid(oldpath, cachePolicy);
				if (null == f)
				{
					return;
				}
				buckets[key].Delete(oldpath);
				f.Key = path;
				if (!buckets.ContainsKey(oldkey))
				{
					buckets.Add(oldkey, new EntryStore());
				}
				buckets[oldkey].Put(f);
			}
		}
		catch (Exception ex)
		{
			FileLogger.Instance.Warn(ResourceLookup.GetString(14641) + ex.ToString());
		}
	}
	public void Create(StorageConnection connection, uint cflag)
	{
		string path = default(string);
		CacheEntry foldermeta = default(CacheEntry);
		FileLogger.Instance.InfoFormat(ResourceLookup.GetString(14609), connection.PrefixedPath);
		try
		{
			string key;
			object obj = Index;
			lock (obj)
			{
				Index.RemoveKey(connection);
			}
			key = PathUtil.GetParentDirectory(connection.PrefixedPath);
			path = PathUtil.GetFileName(connection.PrefixedPath);
			foldermeta = new CacheEntry(path, cflag, true);
			object obj2 = buckets;
			lock (obj2)
			{
				if (!buckets.ContainsKey(key))
				{
					buckets.Add(key, new EntryStore());
				}
				buckets[key].Put(foldermeta);
			}
		}
		catch (Exception ex)
		{
			FileLogger.Instance.Warn(ResourceLookup.GetString(14577) + ex.ToString());
		}
	}
	public void Update(StorageConnection connection, CacheEntry m)
	{
		FileLogger.Instance.Info(string.Format(ResourceLookup.GetString(14545), connection.PrefixedPath, m.Position, m.Created, m.Accessed, m.Expires, m.Flags));
		try
		{
			string key = PathUtil.GetParentDirectory(connection.PrefixedPath);
			string path = PathUtil.GetFileName(connection.PrefixedPath);
			object obj = buckets;
			lock (obj)
			{
				if (!buckets.ContainsKey(key))
				{
					buckets.Add(key, new EntryStore());
				}
				CacheEntry n = buckets[key].Find(path);
				if (null == n)
				{
					n = new CacheEntry(path, m.Flags, m.Persistent);
				}
				if (-1 != m.Position)
				{
					n.Position = m.Position;
				}
				if (DateTime.MinValue != m.Created)
				{
					n.Created = m.Created;
				}
				if (DateTime.MinValue != m.Accessed)
				{
					n.Accessed = m.Accessed;
				}
				if (DateTime.MinValue != m.Expires)
				{
					n.Expires = m.Expires;
				}
				if (m.Flags != 0)
				{
					n.Flags = m.Flags;
				}
				buckets[key].Put(n);
			}
		}
		catch (Exception ex)
		{
			FileLogger.Instance.Warn(ResourceLookup.GetString(14435) + ex.ToString());
		}
	}
	public EntryStore GetBucket(StorageConnection connection)
	{
		FileLogger.Instance.InfoFormat(ResourceLookup.GetString(14403), connection.PrefixedPath);
		try
		{
			object obj = buckets;
			lock (obj)
			{
				if (!buckets.ContainsKey(connection.PrefixedPath))
				{
					buckets.Add(connection.PrefixedPath, new EntryStore());
				}
				if (!cachePolicy.IsFresh(buckets[connection.PrefixedPath].CreatedAt))
				{
					this.RemoveBucket(connection.PrefixedPath);
					buckets.Add(connection.PrefixedPath, new EntryStore());
					FileLogger.Instance.Info(ResourceLookup.GetString(14840) + connection.PrefixedPath);
				}
				return buckets[connection.PrefixedPath];
			}
		}
		catch (Exception ex)
		{
			FileLogger.Instance.Warn(ResourceLookup.GetString(14398) + ex.ToString());
		}
		return null;
	}
	public CacheEntry FindEntry(StorageConnection connection)
	{
		FileLogger.Instance.InfoFormat(ResourceLookup.GetString(14365), connection.PrefixedPath);
		try
		{
			string keypath = PathUtil.GetParentDirectory(connection.PrefixedPath);
			string path = PathUtil.GetFileName(connection.PrefixedPath);
			object obj = buckets;
			lock (obj)
			{
				if (!buckets.ContainsKey(keypath))
				{
					return null;
				}
				CacheEntry meta1 = buckets[keypath].GetIfValid(path, cachePolicy);
				return meta1;
			}
		}
		catch (Exception ex)
		{
			FileLogger.Instance.Warn(ResourceLookup.GetString(15354) + ex.ToString());
		}
		return null;
	}
}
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
	public string Key;
	public long Position;
	public uint Flags;
	public bool IsLocked;
	public DateTime Created = DateTime.MinValue;
	public DateTime Accessed = DateTime.MinValue;
	public DateTime Expires = DateTime.MinValue;
	public DateTime LastTouched = DateTime.Now;
	public bool Persistent = true;
	public CacheEntry(string key, uint flags, DateTime expires, long position)
	{
		Key = key;
		Position = position;
		Flags = flags;
		Expires = expires;
	}
	public CacheEntry(string s, bool opened)
	{
		Key = s;
		Persistent = opened;
	}
	public CacheEntry(string key, uint flags, bool persistent)
	{
		Key = key;
		Flags = flags;
		Persistent = persistent;
	}
	public void Merge(DateTime c, DateTime m, DateTime l, uint flags)
	{
		if (c > DateTime.MinValue)
		{
			Created = c;
		}
		if (m > DateTime.MinValue)
		{
			Accessed = m;
		}
		if (l > DateTime.MinValue)
		{
			Expires = l;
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
	public bool IsPinned
	{
		get
		{
			return (Flags & 16) != 0;
		}
	}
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
			if (Expires > DateTime.MinValue)
			{
				result.AppendFormat(ResourceLookup.GetString(15289), Expires.ToBinary());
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
	public static CacheEntry Deserialize(XmlNode n)
	{
		try
		{
			XmlElement e = n[ResourceLookup.GetString(15222)];
			CacheEntry met = new CacheEntry(null, 0, true);
			XmlNode sn = e;
			if (null == sn)
			{
				return met;
			}
			XmlElement c = sn[ResourceLookup.GetString(15218)];
			if (null != c)
			{
				met.Created = DateTime.FromBinary(Int64.Parse(sn[ResourceLookup.GetString(15218)].InnerText));
			}
			c = sn[ResourceLookup.GetString(15217)];
			if (null != c)
			{
				met.Accessed = DateTime.FromBinary(Int64.Parse(sn[ResourceLookup.GetString(15217)].InnerText));
			}
			c = sn[ResourceLookup.GetString(15181)];
			if (null != c)
			{
				met.Expires = DateTime.FromBinary(Int64.Parse(sn[ResourceLookup.GetString(15181)].InnerText));
			}
			c = sn[ResourceLookup.GetString(15177)];
			if (null != c)
			{
				met.Flags = UInt32.Parse(sn[ResourceLookup.GetString(15177)].InnerText);
			}
			return met;
		}
		catch (XmlException ex)
		{
			FileLogger.Instance.Warn(ResourceLookup.GetString(15175) + ex.ToString());
			throw;
		}
	}
	public override string ToString()
	{
		return String.Format(ResourceLookup.GetString(15141), Key, Position, Created, Accessed, Expires, Flags);
	}
}
public struct ExpiryStamp
{
	public long Ticks;
	public int Attempts;
	public ExpiryStamp(long position, int length)
	{
		Ticks = position;
		Attempts = length;
	}
}
public class CacheFile
{
	public CacheEntry Entry;
	public uint Revision;
	public StorageConnection Request;
	public long Offset;
	public DownloadSession Session;
	public int LastAccessTick;
	protected string Label2;
	public bool IsRemote;
	public List<ExpiryStamp> Ranges;
	string filePath;
	public CacheFile(StorageConnection request, string filePath, uint attributes)
	{
		Request = request;
		FilePath = filePath;
		Revision = attributes;
		Entry = new CacheEntry(request.Key, attributes, true);
		Offset = -1L;
		Ranges = new List<ExpiryStamp>();
		Label = Path.GetFileName(filePath);
	}
	public string Label
	{
		get
		{
			return Label2;
		}
		set
		{
			Label2 = value;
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
	public bool IsBusy = false;
	public bool ExceedsLimit
	{
		get
		{
			return (AppConfig.Current.MultipartUpload.BoolValue && AppConfig.Current.MultipartThreshold.LongValue < Size);
		}
	}
	public bool IsLoaded = false;
	public TransferTask Node = null;
	public bool HasNode
	{
		get
		{
			return !(null == Node);
		}
	}
	public bool IsFolder
	{
		get
		{
			return (null != Node && 9 == ((StorageRequest)Node).State);
		}
	}
	public bool IsFile
	{
		get
		{
			return (null != Node && 8 == ((StorageRequest)Node).State);
		}
	}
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
	public string Name = null;
	public bool IsOpen = false;
	public object Payload = new object();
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
	public void Release()
	{
		try
		{
			if (null != Session)
			{
				Session.Close();
			}
			this.DeleteFile();
			Label2 = null;
			if (null != fileStream)
			{
				fileStream.Close();
				fileStream = null;
			}
			Ranges.Clear();
			Ranges = null;
			Node = null;
		}
		catch (Exception ex)
		{
			FileLogger.Instance.Warn(ResourceLookup.GetString(15099) + ex.ToString());
		}
	}
}
public class DownloadSession
{
	System.Net.WebResponse response;
	long nextPosition = 0L;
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
	public static DownloadSession Open(Stream s, int l)
	{
		DownloadSession session = new DownloadSession();
		session.source = new ByteSource(s, (long)l);
		return session;
	}
	public ByteSource Source
	{
		get
		{
			return source;
		}
	}
	public void Advance(long position, int length)
	{
		nextPosition = position + length;
	}
	public bool IsAt(long position)
	{
		return nextPosition == position;
	}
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
