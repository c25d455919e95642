/*
 * Holds CacheEntry objects by key in one dictionary, with every access taken under a lock on that
 * dictionary. Store marks an entry as touched before saving it, and refuses to let a non-directory
 * entry replace a directory entry under the same key. GetChecked returns an entry only while the
 * expiry policy still counts it as fresh. Find returns an entry no matter its age.
 */
using System;
using System.Collections.Generic;

public class EntryRegistry
{
    public bool IsLocked;
    public string Label;
    public bool IsRemote;
    public DateTime CreatedAt = DateTime.Now;
    private Dictionary<string, CacheEntry> items = new Dictionary<string, CacheEntry>();

    /// <summary>
    /// Returns a copy taken under the lock, so callers can walk it while other threads change the
    /// registry.
    /// </summary>
    public CacheEntry[] Entries
    {
        get
        {
            lock (items)
            {
                CacheEntry[] array = new CacheEntry[items.Count];
                items.Values.CopyTo(array, 0);
                return array;
            }
        }
    }

    public void Store(CacheEntry entry)
    {
        entry.Touch();
        lock (items)
        {
            if (items.ContainsKey(entry.Key))
            {
                CacheEntry existing = items[entry.Key];
                if (!entry.IsDirectory && existing.IsDirectory)
                {
                    return;
                }
                items[entry.Key] = entry;
            }
            else
            {
                items.Add(entry.Key, entry);
            }
        }
    }

    public CacheEntry GetChecked(string key, ExpiryPolicy policy)
    {
        lock (items)
        {
            if (items.ContainsKey(key))
            {
                // A stale entry is logged and null is returned, but the entry stays in the
                // dictionary until Discard removes it.
                if (policy.IsFresh(items[key].LastTouched))
                {
                    return items[key];
                }
                Logger.Instance.Info(StringTable.Get(49363) + key);
            }
        }
        return null;
    }

    public CacheEntry Find(string key)
    {
        lock (items)
        {
            if (items.ContainsKey(key))
            {
                return items[key];
            }
        }
        return null;
    }

    public void Discard(string key)
    {
        lock (items)
        {
            if (items.ContainsKey(key))
            {
                items.Remove(key);
            }
        }
    }
}
