/*
 * Keeps CacheEntry objects keyed by their Key in a dictionary, and every read or change happens
 * while holding a lock on that dictionary. Put stamps each entry through Touch before storing it.
 * GetIfValid later checks that stamp against a CachePolicy, while Find returns an entry whatever
 * its age.
 */
using System;
using System.Collections.Generic;

public class EntryStore
{
   private Dictionary<string, CacheEntry> entries = new Dictionary<string, CacheEntry>();

   public bool HasError;

   public string ErrorText;

   public DateTime CreatedAt = DateTime.Now;

   public bool IsComplete;

   /// <summary>
   /// Copies the values while holding the lock, so adding or removing entries later leaves the
   /// returned array unchanged.
   /// </summary>
   public CacheEntry[] Snapshot
   {
      get
      {
         lock (this.entries)
         {
            CacheEntry[] array = new CacheEntry[this.entries.Count];
            this.entries.Values.CopyTo(array, 0);
            return array;
         }
      }
   }

   public void Put(CacheEntry entry)
   {
      entry.Touch();
      lock (this.entries)
      {
         if (!this.entries.ContainsKey(entry.Key))
         {
            this.entries.Add(entry.Key, entry);
            return;
         }

         CacheEntry existing = this.entries[entry.Key];
         // A non-directory entry never replaces a directory entry under the same key; every other
         // pairing overwrites the stored entry.
         if (!entry.IsDirectory && existing.IsDirectory)
         {
            return;
         }

         this.entries[entry.Key] = entry;
      }
   }

   public CacheEntry GetIfValid(string key, CachePolicy policy)
   {
      lock (this.entries)
      {
         if (this.entries.ContainsKey(key))
         {
            if (policy.IsFresh(this.entries[key].LastTouched))
            {
               return this.entries[key];
            }

            FileLogger.Instance.Info(ResourceLookup.GetString(14840) + key);
         }
      }

      return null;
   }

   public CacheEntry Find(string key)
   {
      lock (this.entries)
      {
         if (this.entries.ContainsKey(key))
         {
            return this.entries[key];
         }
      }

      return null;
   }

   public void Delete(string key)
   {
      lock (this.entries)
      {
         if (this.entries.ContainsKey(key))
         {
            this.entries.Remove(key);
         }
      }
   }
}
