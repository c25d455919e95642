/*
 * Holds the credentials and region data for one kind of storage service, with subclasses supplying
 * the endpoint, the signature version and four region maps. Create picks a subclass from a
 * StorageType, and FromXml uses it to rebuild a provider from a configuration node. FromXml sends
 * the decrypted keys through the same setters that produce the encrypted values ToConfigString
 * writes. Region lookups go through private properties that ask the subclass for each map on first
 * use and then keep it. Two providers with equal keys, type and endpoint compare equal.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.Text;
using System.Xml;
using evrivan_lib;

public abstract class StorageProvider
{
    private string accessKey;
    private string encryptedAccessKey;
    private string secretKey;
    private string encryptedSecretKey;
    private static readonly string EncryptionKey = StringTable.Get(50789);

    protected StorageProvider()
    {
    }

    public abstract string ApiEndpoint { get; set; }

    public virtual string AccessKey
    {
        get
        {
            return this.accessKey;
        }
        set
        {
            // Non-empty values are trimmed, and null or empty ones are stored unchanged. The
            // encrypted copy is rebuilt on every set, so ToConfigString writes the value currently
            // held.
            this.accessKey = string.IsNullOrEmpty(value) ? value : value.Trim();
            this.encryptedAccessKey = Crypto.Encrypt(this.accessKey, EncryptionKey);
        }
    }

    public abstract int SupportedSignatureVersion { get; }

    public virtual string SecretKey
    {
        get
        {
            return this.secretKey;
        }
        set
        {
            this.secretKey = string.IsNullOrEmpty(value) ? value : value.Trim();
            this.encryptedSecretKey = Crypto.Encrypt(this.secretKey, EncryptionKey);
        }
    }

    /// <summary>
    /// Unless a subclass overrides it, there is no token: reading gives null and setting throws
    /// NotSupportedException.
    /// </summary>
    public virtual string Token
    {
        get
        {
            return null;
        }
        set
        {
            throw new NotSupportedException();
        }
    }

    public abstract StorageType StorageType { get; }

    public abstract bool VirtualHostedPathStyleSupported { get; }

    private Dictionary<string, string> RegionNames
    {
        get
        {
            lock (this.regionNames)
            {
                // The subclass map is fetched only while the cached one is empty, so a subclass
                // that returns an empty map is called again on every access. The other three
                // region properties work the same way.
                if (this.regionNames.Count < 1)
                {
                    this.regionNames = this.GetRegionCodeToNameMap();
                }
                return this.regionNames;
            }
        }
    }

    private Dictionary<string, string> RegionApiEndpoints
    {
        get
        {
            lock (this.regionApiEndpoints)
            {
                if (this.regionApiEndpoints.Count < 1)
                {
                    this.regionApiEndpoints = this.GetRegionCodeToApiEndpointMap();
                }
                return this.regionApiEndpoints;
            }
        }
    }

    private Dictionary<string, string> RegionWebsiteEndpoints
    {
        get
        {
            lock (this.regionWebsiteEndpoints)
            {
                if (this.regionWebsiteEndpoints.Count < 1)
                {
                    this.regionWebsiteEndpoints = this.GetRegionCodeToWebsiteEndpointMap();
                }
                return this.regionWebsiteEndpoints;
            }
        }
    }

    private Dictionary<string, int> RegionSignatures
    {
        get
        {
            lock (this.regionSignatures)
            {
                if (this.regionSignatures.Count < 1)
                {
                    this.regionSignatures = this.GetRegionCodeToSupportedSignatureMap();
                }
                return this.regionSignatures;
            }
        }
    }

    public string DefaultRegionName
    {
        get
        {
            // This is the first name the map enumerates. An empty map makes this index throw
            // IndexOutOfRangeException.
            return this.RegionDisplayNames[0];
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
            return (this.RegionNames.Count > 1);
        }
    }

    public string[] RegionDisplayNames
    {
        get
        {
            // Each call returns a new array, so callers can change it without touching the cached
            // map.
            string[] array = new string[this.RegionNames.Count];
            this.RegionNames.Values.CopyTo(array, 0);
            return array;
        }
    }

    public string[] RegionCodes
    {
        get
        {
            string[] array = new string[this.RegionNames.Count];
            this.RegionNames.Keys.CopyTo(array, 0);
            return array;
        }
    }

    public abstract Dictionary<string, string> GetRegionCodeToNameMap();
    public abstract Dictionary<string, string> GetRegionCodeToApiEndpointMap();
    public abstract Dictionary<string, string> GetRegionCodeToWebsiteEndpointMap();
    public abstract Dictionary<string, int> GetRegionCodeToSupportedSignatureMap();

    public static StorageProvider Create(StorageType type)
    {
        switch (type)
        {
            case StorageType.AmazonS3:
                return new AmazonS3Profile();
            case StorageType.S3Compatible:
                return new S3CompatibleProfile();
            case StorageType.AmazonChina:
                return new AmazonChinaProfile();
            case StorageType.AmazonGovCloud:
                return new AmazonGovCloudProfile();
            case StorageType.AmazonS3ViaIAMRole:
                return new IamRoleS3Profile();
            // Any type without a case, such as StorageType.Unknown, logs a warning and falls back
            // to an AmazonS3Profile.
            default:
                Logger.Instance.Warning(StringTable.Get(50468) + type.ToString());
                return new AmazonS3Profile();
        }
    }

    public string GetRegionCodeByName(string name)
    {
        // This is a linear search over display names. An unmatched name falls back to the default
        // code, which this same search finds through the first display name.
        foreach (string code in this.RegionNames.Keys)
        {
            if (name == this.RegionNames[code])
            {
                return code;
            }
        }
        return this.DefaultRegionCode;
    }

    public string GetRegionName(string code)
    {
        // A null or empty code, or one absent from the API endpoint map, gives the default region
        // name.
        if (string.IsNullOrEmpty(code) || !this.RegionApiEndpoints.ContainsKey(code))
        {
            return this.DefaultRegionName;
        }
        return this.RegionNames[code];
    }

    public string GetRegionApiEndpoint(string code)
    {
        // This has no fallback: an unknown code throws KeyNotFoundException and a null code throws
        // ArgumentNullException, as in the two getters below.
        return this.RegionApiEndpoints[code];
    }

    public string GetRegionWebsiteEndpoint(string code)
    {
        return this.RegionWebsiteEndpoints[code];
    }

    public int GetRegionSignatureVersion(string code)
    {
        return this.RegionSignatures[code];
    }

    public string ToConfigString()
    {
        StringBuilder builder = new StringBuilder();
        builder.Append(StringTable.Get(50916));
        builder.AppendFormat(StringTable.Get(50899), (int) this.StorageType);
        builder.AppendFormat(StringTable.Get(50841), this.encryptedAccessKey);
        builder.AppendFormat(StringTable.Get(50942), this.encryptedSecretKey);
        if (this.StorageType == StorageType.S3Compatible)
        {
            // Only S3-compatible providers store an endpoint, escaped so characters such as & or <
            // cannot break the surrounding markup.
            builder.AppendFormat(StringTable.Get(50852), SecurityElement.Escape(this.ApiEndpoint));
        }
        builder.Append(StringTable.Get(50765));
        return builder.ToString();
    }

    public static StorageProvider FromXml(XmlNode node)
    {
        // A node without this child returns null. Inside it, a missing type or key child makes
        // InnerText throw, and non-numeric type text makes int.Parse throw FormatException.
        XmlElement element = node[StringTable.Get(50776)];
        if (element == null)
        {
            return null;
        }
        StorageType type = (StorageType) int.Parse(element[StringTable.Get(40431)].InnerText);
        StorageProvider provider = Create(type);
        provider.AccessKey = Crypto.Decrypt(element[StringTable.Get(39989)].InnerText, EncryptionKey);
        provider.SecretKey = Crypto.Decrypt(element[StringTable.Get(40399)].InnerText, EncryptionKey);
        // The endpoint child is optional and applies only to an S3CompatibleProfile.
        if ((element[StringTable.Get(50768)] != null) && (provider is S3CompatibleProfile))
        {
            ((S3CompatibleProfile) provider).ApiEndpoint = element[StringTable.Get(50768)].InnerText;
        }
        return provider;
    }

    public override bool Equals(object obj)
    {
        if (obj != null)
        {
            StorageProvider other = (StorageProvider) obj;
            if ((other.AccessKey != this.AccessKey) || (other.SecretKey != this.SecretKey))
            {
                return false;
            }
            if (other.StorageType != this.StorageType)
            {
                return false;
            }
            return (other.ApiEndpoint == this.ApiEndpoint);
        }
        return false;
    }

    public override int GetHashCode()
    {
        // Hashes the same four values that Equals compares, with null strings treated as empty, so
        // equal providers hash alike. The sum wraps on overflow in the default unchecked context.
        return (((((this.AccessKey ?? string.Empty).GetHashCode() + (this.SecretKey ?? string.Empty).GetHashCode()) + ((int) this.StorageType).GetHashCode()) + (this.ApiEndpoint ?? string.Empty).GetHashCode()));
    }

    public static bool operator ==(StorageProvider set1, StorageProvider set2)
    {
        // A null left side equals only a null right side. Otherwise Equals decides, and it returns
        // false for a null right side.
        if (!object.ReferenceEquals(set1, null))
        {
            return set1.Equals(set2);
        }
        return object.ReferenceEquals(set2, null);
    }

    public static bool operator !=(StorageProvider set1, StorageProvider set2)
    {
        return !(set1 == set2);
    }

    public override string ToString()
    {
        return string.Format(StringTable.Get(50793), StorageTypeNames.GetName(this.StorageType), this.AccessKey, this.SecretKey);
    }

    /// <summary>
    /// Each map starts empty, so its first read triggers the load from the subclass.
    /// </summary>
    private Dictionary<string, string> regionNames = new Dictionary<string, string>();
    private Dictionary<string, string> regionApiEndpoints = new Dictionary<string, string>();
    private Dictionary<string, string> regionWebsiteEndpoints = new Dictionary<string, string>();
    private Dictionary<string, int> regionSignatures = new Dictionary<string, int>();
}
