/*
 * Maps each supported StorageType to a display name and converts between the two. The static
 * constructor fills the five entries before any member can run. Each member then reads the map
 * under a lock on the map itself.
 */
using System;
using System.Collections.Generic;
using evrivan_lib;

public static class StorageTypeNames
{
    static StorageTypeNames()
    {
        names = new Dictionary<StorageType, string>();
        lock (names)
        {
            names.Add(StorageType.AmazonS3, StringTable.Get(50573));
            names.Add(StorageType.S3Compatible, StringTable.Get(50509));
            names.Add(StorageType.AmazonChina, StringTable.Get(50591));
            names.Add(StorageType.AmazonGovCloud, StringTable.Get(50594));
            names.Add(StorageType.AmazonS3ViaIAMRole, StringTable.Get(50515));
        }
    }

    public static StorageType DefaultStorageType
    {
        get
        {
            lock (names)
            {
                // The default is the first key the map enumerates.
                return StorageTypes[0];
            }
        }
    }

    public static string DefaultName
    {
        get
        {
            return GetName(DefaultStorageType);
        }
    }

    public static StorageType[] StorageTypes
    {
        get
        {
            lock (names)
            {
                StorageType[] array = new StorageType[names.Count];
                names.Keys.CopyTo(array, 0);
                return array;
            }
        }
    }

    public static string[] Names
    {
        get
        {
            lock (names)
            {
                string[] strArray = new string[names.Count];
                names.Values.CopyTo(strArray, 0);
                return strArray;
            }
        }
    }

    public static string GetName(StorageType type)
    {
        lock (names)
        {
            // An unmapped type, StorageType.Unknown included, throws KeyNotFoundException.
            return names[type];
        }
    }

    public static StorageType ParseStorageType(string name)
    {
        lock (names)
        {
            // Matching is exact and case-sensitive. An unmatched name is logged and returns
            // StorageType.Unknown, which GetName cannot turn back into a name.
            foreach (StorageType type in names.Keys)
            {
                if (name == names[type])
                {
                    return type;
                }
            }
            Logger.Instance.Warning(StringTable.Get(50545) + name);
            return StorageType.Unknown;
        }
    }

    private static Dictionary<StorageType, string> names;
}
