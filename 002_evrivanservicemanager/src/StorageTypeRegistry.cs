/*
 * Maps each supported StorageType to a display name taken from resources. The static constructor
 * builds the map once, and lookups work in both directions. Every member locks the same
 * dictionary, which is never replaced after construction. The default type and name come from the
 * first entry in the dictionary's enumeration order.
 */
using System;
using System.Collections.Generic;
using evrivan_lib;

public static class StorageTypeRegistry
{
	static StorageTypeRegistry()
	{
		StorageTypeRegistry.typeNames = new Dictionary<StorageType, string>();
		lock (StorageTypeRegistry.typeNames)
		{
			StorageTypeRegistry.typeNames.Add(StorageType.AmazonS3, Resources.RepoType_AmazonS3);
			StorageTypeRegistry.typeNames.Add(StorageType.AmazonGovCloud, Resources.RepoType_AmazonGovCloudWest);
			StorageTypeRegistry.typeNames.Add(StorageType.S3Compatible, Resources.RepoType_CustomS3Compatible);
			StorageTypeRegistry.typeNames.Add(StorageType.AmazonS3ViaIAMRole, Resources.RepoType_AmazonS3_IAMRole);
			StorageTypeRegistry.typeNames.Add(StorageType.AmazonChina, Resources.RepoType_AmazonS3_China);
		}
	}

	public static StorageType DefaultStorageType
	{
		get
		{
			StorageType result;
			lock (StorageTypeRegistry.typeNames)
			{
				// This reads StorageTypes while already holding the lock, which works because the
				// lock is reentrant.
				result = StorageTypeRegistry.StorageTypes[0];
			}
			return result;
		}
	}

	public static string DefaultStorageName
	{
		get
		{
			return StorageTypeRegistry.GetStorageName(StorageTypeRegistry.DefaultStorageType);
		}
	}

	public static StorageType[] StorageTypes
	{
		get
		{
			StorageType[] result;
			lock (StorageTypeRegistry.typeNames)
			{
				// Returns a new array, so callers may change it without affecting the registry.
				StorageType[] array = new StorageType[StorageTypeRegistry.typeNames.Count];
				StorageTypeRegistry.typeNames.Keys.CopyTo(array, 0);
				result = array;
			}
			return result;
		}
	}

	public static string[] StorageNames
	{
		get
		{
			string[] result;
			lock (StorageTypeRegistry.typeNames)
			{
				string[] array = new string[StorageTypeRegistry.typeNames.Count];
				StorageTypeRegistry.typeNames.Values.CopyTo(array, 0);
				result = array;
			}
			return result;
		}
	}

	public static string GetStorageName(StorageType storageType)
	{
		string result;
		lock (StorageTypeRegistry.typeNames)
		{
			// A type that is not registered, such as Unknown, raises KeyNotFoundException here.
			result = StorageTypeRegistry.typeNames[storageType];
		}
		return result;
	}

	public static StorageType GetStorageTypeByName(string name)
	{
		lock (StorageTypeRegistry.typeNames)
		{
			// Display names are searched linearly, and the first matching type is returned.
			foreach (StorageType storageType in StorageTypeRegistry.typeNames.Keys)
			{
				if (name == StorageTypeRegistry.typeNames[storageType])
				{
					return storageType;
				}
			}
		}
		FileLogger.Instance.Warn("Provided StorageType is not a valid StorageType string: " + name);
		// An unmatched or null name gives Unknown with a warning rather than an exception. Passing
		// that result to GetStorageName would throw.
		return StorageType.Unknown;
	}

	private static Dictionary<StorageType, string> typeNames;
}
