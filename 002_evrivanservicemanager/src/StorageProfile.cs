/*
 * Base class for storage-provider settings. It holds the access and secret keys, trimmed, together
 * with encrypted copies of each. It also holds region lookups whose data each subclass supplies as
 * dictionaries. Create maps a StorageType to a concrete provider and falls back to S3Provider with
 * a warning. ToConfigString writes a RepositorySettings element using the encrypted keys, and
 * FromXml reads that element back, decrypting the keys through the same setters. The four region
 * maps are filled lazily on first use and then cached per instance. Equality and hashing are based
 * on the values of the keys, the type and the endpoint.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.Text;
using System.Xml;
using evrivan_lib;

public abstract class StorageProfile
{
	public abstract StorageType StorageType { get; }

	public virtual string AccessKey
	{
		get
		{
			return this.accessKey;
		}
		set
		{
			// Null or empty values are stored unchanged, and anything else is trimmed. The
			// encrypted copy is refreshed on every set, so ToConfigString always emits the current
			// key.
			this.accessKey = (string.IsNullOrEmpty(value) ? value : value.Trim());
			this.encryptedAccessKey = StringCipher.Encrypt(this.accessKey, StorageProfile.cipherKey);
		}
	}

	public virtual string SecretKey
	{
		get
		{
			return this.secretKey;
		}
		set
		{
			this.secretKey = (string.IsNullOrEmpty(value) ? value : value.Trim());
			this.encryptedSecretKey = StringCipher.Encrypt(this.secretKey, StorageProfile.cipherKey);
		}
	}

	public abstract string ApiEndpoint { get; set; }

	public virtual string Token
	{
		get
		{
			// By default a profile has no token and rejects any attempt to set one. The property
			// is virtual, so a subclass may provide a token.
			return null;
		}
		set
		{
			throw new NotSupportedException();
		}
	}

	public abstract bool VirtualHostedPathStyleSupported { get; }

	public abstract int SupportedSignatureVersion { get; }

	public abstract Dictionary<string, string> GetRegionCodeToNameMap();

	public abstract Dictionary<string, string> GetRegionCodeToApiEndpointMap();

	public abstract Dictionary<string, string> GetRegionCodeToWebsiteEndpointMap();

	public abstract Dictionary<string, int> GetRegionCodeToSupportedSignatureMap();

	public static StorageProfile Create(StorageType storageType)
	{
		switch (storageType)
		{
		case StorageType.AmazonS3:
			return new S3Provider();
		case StorageType.S3Compatible:
			return new S3CompatibleProvider();
		case StorageType.AmazonChina:
			return new AmazonChinaProvider();
		case StorageType.AmazonGovCloud:
			return new AmazonGovCloudProvider();
		case StorageType.AmazonS3ViaIAMRole:
			return new IamRoleS3Provider();
		default:
			FileLogger.Instance.Warn("Provided StorageType is not a valid StorageType: " + storageType.ToString());
			return new S3Provider();
		}
	}

	private Dictionary<string, string> RegionNameMap
	{
		get
		{
			Dictionary<string, string> result;
			lock (this.regionNameMap)
			{
				// An empty map counts as not yet filled. If a subclass returns an empty
				// dictionary, it is requested again on every access.
				if (this.regionNameMap.Count < 1)
				{
					this.regionNameMap = this.GetRegionCodeToNameMap();
				}
				result = this.regionNameMap;
			}
			return result;
		}
	}

	private Dictionary<string, string> ApiEndpointMap
	{
		get
		{
			Dictionary<string, string> result;
			lock (this.apiEndpointMap)
			{
				if (this.apiEndpointMap.Count < 1)
				{
					this.apiEndpointMap = this.GetRegionCodeToApiEndpointMap();
				}
				result = this.apiEndpointMap;
			}
			return result;
		}
	}

	private Dictionary<string, string> WebsiteEndpointMap
	{
		get
		{
			Dictionary<string, string> result;
			lock (this.websiteEndpointMap)
			{
				if (this.websiteEndpointMap.Count < 1)
				{
					this.websiteEndpointMap = this.GetRegionCodeToWebsiteEndpointMap();
				}
				result = this.websiteEndpointMap;
			}
			return result;
		}
	}

	private Dictionary<string, int> SignatureVersionMap
	{
		get
		{
			Dictionary<string, int> result;
			lock (this.signatureVersionMap)
			{
				if (this.signatureVersionMap.Count < 1)
				{
					this.signatureVersionMap = this.GetRegionCodeToSupportedSignatureMap();
				}
				result = this.signatureVersionMap;
			}
			return result;
		}
	}

	public string DefaultRegionName
	{
		get
		{
			// The default region is the first name in the map's enumeration order. This throws if
			// the subclass supplies no regions.
			return this.RegionNames[0];
		}
	}

	public string DefaultRegionCode
	{
		get
		{
			return this.GetRegionCodeByName(this.DefaultRegionName);
		}
	}

	public bool HasMultipleRegions
	{
		get
		{
			return this.RegionNameMap.Count > 1;
		}
	}

	public string[] RegionNames
	{
		get
		{
			string[] array = new string[this.RegionNameMap.Count];
			this.RegionNameMap.Values.CopyTo(array, 0);
			return array;
		}
	}

	public string[] RegionCodes
	{
		get
		{
			string[] array = new string[this.RegionNameMap.Count];
			this.RegionNameMap.Keys.CopyTo(array, 0);
			return array;
		}
	}

	public string GetRegionCodeByName(string regionName)
	{
		foreach (string regionCode in this.RegionNameMap.Keys)
		{
			// The search is linear over the codes and returns the first code whose name matches.
			if (regionName == this.RegionNameMap[regionCode])
			{
				return regionCode;
			}
		}
		// An unmatched or null name falls back to DefaultRegionCode. That property looks up
		// DefaultRegionName, which is in the map, so the fallback resolves on the second pass.
		return this.DefaultRegionCode;
	}

	public string GetRegionName(string regionCode)
	{
		if (!string.IsNullOrEmpty(regionCode))
		{
			// A code must be in the API endpoint map before its name is read. Null, empty or
			// unknown codes give the default region name.
			if (this.ApiEndpointMap.ContainsKey(regionCode))
			{
				return this.RegionNameMap[regionCode];
			}
		}
		return this.DefaultRegionName;
	}

	public string GetRegionApiEndpoint(string regionCode)
	{
		// Unlike GetRegionName, this lookup and the two below it have no fallback, so an unknown
		// code raises KeyNotFoundException.
		return this.ApiEndpointMap[regionCode];
	}

	public string GetRegionWebsiteEndpoint(string regionCode)
	{
		return this.WebsiteEndpointMap[regionCode];
	}

	public int GetRegionSignatureVersion(string regionCode)
	{
		return this.SignatureVersionMap[regionCode];
	}

	public string ToConfigString()
	{
		StringBuilder stringBuilder = new StringBuilder();
		stringBuilder.Append("  <" + "RepositorySettings" + " xsi:type=\"" + "S3" + "Repository\">");
		// The type is written as its integer value, which FromXml reads back with int.Parse.
		stringBuilder.AppendFormat(Environment.NewLine + "    <{0}>{1}</{0}>", Resources.XMLNodeName_StorageType, ((int)this.StorageType).ToString());
		stringBuilder.AppendFormat(Environment.NewLine + "    <{0}>{1}</{0}>", Resources.XMLNodeName_AccessKey, this.encryptedAccessKey);
		stringBuilder.AppendFormat(Environment.NewLine + "    <{0}>{1}</{0}>", Resources.XMLNodeName_SecretKey, this.encryptedSecretKey);
		if (StorageType.S3Compatible == this.StorageType)
		{
			// Only S3-compatible profiles carry an endpoint. It is XML-escaped here, and FromXml's
			// InnerText unescapes it.
			stringBuilder.AppendFormat(Environment.NewLine + "    <{0}>{1}</{0}>", Resources.XMLNodeName_APIEndpoint, SecurityElement.Escape(this.ApiEndpoint));
		}
		stringBuilder.Append(Environment.NewLine + "  </" + "RepositorySettings" + ">");
		return stringBuilder.ToString();
	}

	public static StorageProfile FromXml(XmlNode node)
	{
		XmlNode xmlNode = node["RepositorySettings"];
		if (xmlNode == null)
		{
			// A node with no RepositorySettings child yields null. A settings element without a
			// StorageType, AccessKey or SecretKey child throws instead.
			return null;
		}
		StorageType storageType = (StorageType)int.Parse(xmlNode["StorageType"].InnerText);
		// A number that matches no known type still produces an S3Provider, through Create's
		// default branch.
		StorageProfile profile = StorageProfile.Create(storageType);
		profile.AccessKey = StringCipher.Decrypt(xmlNode["AccessKey"].InnerText, StorageProfile.cipherKey);
		profile.SecretKey = StringCipher.Decrypt(xmlNode["SecretKey"].InnerText, StorageProfile.cipherKey);
		if (xmlNode["APIEndpoint"] != null && profile is S3CompatibleProvider)
		{
			(profile as S3CompatibleProvider).ApiEndpoint = xmlNode["APIEndpoint"].InnerText;
		}
		return profile;
	}

	public override bool Equals(object obj)
	{
		// Keys are compared in plain form, not by their encrypted copies.
		return obj != null && ((StorageProfile)obj).AccessKey == this.AccessKey && ((StorageProfile)obj).SecretKey == this.SecretKey && ((StorageProfile)obj).StorageType == this.StorageType && ((StorageProfile)obj).ApiEndpoint == this.ApiEndpoint;
	}

	public override int GetHashCode()
	{
		// Null parts hash as empty strings. Profiles that are equal under Equals therefore get the
		// same sum.
		return (this.AccessKey ?? string.Empty).GetHashCode() + (this.SecretKey ?? string.Empty).GetHashCode() + this.StorageType.GetHashCode() + (this.ApiEndpoint ?? string.Empty).GetHashCode();
	}

	public static bool operator ==(StorageProfile set1, StorageProfile set2)
	{
		// Two nulls compare equal, and a null compares unequal to any non-null profile.
		return (!object.ReferenceEquals(set1, null)) ? set1.Equals(set2) : object.ReferenceEquals(set2, null);
	}

	public static bool operator !=(StorageProfile set1, StorageProfile set2)
	{
		return !(set1 == set2);
	}

	public override string ToString()
	{
		return string.Format("{0}: {1}, {2}", StorageTypeRegistry.GetStorageName(this.StorageType), this.AccessKey, this.SecretKey);
	}

	private Dictionary<string, string> regionNameMap = new Dictionary<string, string>();

	private Dictionary<string, string> apiEndpointMap = new Dictionary<string, string>();

	private Dictionary<string, string> websiteEndpointMap = new Dictionary<string, string>();

	private Dictionary<string, int> signatureVersionMap = new Dictionary<string, int>();

	protected StorageProfile()
	{
	}

	private string accessKey;

	private string encryptedAccessKey;

	private string secretKey;

	private string encryptedSecretKey;

	/// <summary>
	/// The same fixed key is used by Encrypt in the key setters and by Decrypt in FromXml.
	/// </summary>
	private static readonly string cipherKey = "{åÄkå4!ÿ\u009a`E*Ê\u0096>";
}
