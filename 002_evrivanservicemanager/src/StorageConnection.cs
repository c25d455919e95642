using System;
using System.Text;
using System.Xml;
using System.Security;
using evrivan_lib;

public class StorageConnection {
    private string name;
    private string key;
    private string prefixedPath;
    private string suffixedPath;
    private static readonly string cipherKey = ResourceLookup.GetString(26170);

    /// <summary>
    /// Gets or sets the name.
    /// </summary>
    public string Name {
        get { return name; }
        set {
            name = (string.IsNullOrEmpty(value)) ? value : value.Trim();
            PrefixedPath = name + UrlBuilder.PathDelimiter + key;
            SuffixedPath = name + UrlBuilder.FolderSuffix + key;
        }
    }

    /// <summary>
    /// Gets or sets the storage key.
    /// </summary>
    public string Key {
        get { return key; }
        set {
            key = NormalizeKey(value);
            PrefixedPath = name + UrlBuilder.PathDelimiter + key;
            SuffixedPath = name + UrlBuilder.FolderSuffix + key;
        }
    }

    /// <summary>
    /// Gets the path joined with the path delimiter.
    /// </summary>
    public string PrefixedPath {
        get { return prefixedPath; }
        private set {
            prefixedPath = value;
            if (!string.IsNullOrEmpty(value)) {
                prefixedPath = prefixedPath.Replace(UrlBuilder.FolderSuffix, UrlBuilder.PathDelimiter);
                prefixedPath = prefixedPath.Trim(UrlBuilder.PathDelimiter[0]);
            }
        }
    }

    /// <summary>
    /// Gets the path joined with the folder suffix.
    /// </summary>
    public string SuffixedPath {
        get { return suffixedPath; }
        private set {
            suffixedPath = value;
            if (string.IsNullOrEmpty(value) == false) {
                bool endsWithSuffix = suffixedPath.EndsWith(UrlBuilder.FolderSuffix);
                suffixedPath = suffixedPath.Replace(UrlBuilder.PathDelimiter, UrlBuilder.FolderSuffix);
                suffixedPath = suffixedPath.Trim(UrlBuilder.FolderSuffix[0]);
                if (endsWithSuffix) {
                    suffixedPath = UrlBuilder.EnsureTrailingSlash(suffixedPath);
                }
            }
        }
    }

    /// <summary>
    /// Gets a value indicating whether the name is missing.
    /// </summary>
    public bool IsNameMissing {
        get { return string.IsNullOrEmpty(Name); }
    }

    /// <summary>
    /// Gets a value indicating whether the key is missing.
    /// </summary>
    public bool IsKeyMissing {
        get { return string.IsNullOrEmpty(Key); }
    }

    /// <summary>
    /// The storage profile.
    /// </summary>
    public StorageProfile Account = new S3Provider();

    /// <summary>
    /// The options.
    /// </summary>
    public OptionsBase Extras = new S3Options();

    /// <summary>
    /// Initializes a new instance of the <see cref="StorageConnection" /> class.
    /// </summary>
    private StorageConnection() {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="StorageConnection" /> class.
    /// </summary>
    public StorageConnection(StorageType storageType, string accessKey, string secretKey, string path, OptionsBase options) {
        Account = StorageProfile.Create(storageType);
        Account.AccessKey = accessKey;
        Extras = options;
        Account.SecretKey = secretKey;
        string bucketName, objectKey;
        SplitPath(path, out bucketName, out objectKey);
        Name = bucketName;
        Key = objectKey;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="StorageConnection" /> class.
    /// </summary>
    public StorageConnection(StorageConnection other) {
        Account = other.Account;
        Name = other.Name;
        Key = other.Key;
        Extras = other.Extras;
    }

    /// <summary>
    /// Splits the key into name and key.
    /// </summary>
    public void SplitKey() {
        string objectKey = null, bucketName = null;
        SplitPath(Key, out bucketName, out objectKey);
        Name = bucketName;
        Key = objectKey;
    }

    private static string NormalizeKey(string value) {
        if (string.IsNullOrEmpty(value))
            return value;
        value = value.Replace(UrlBuilder.PathDelimiter, UrlBuilder.FolderSuffix).TrimStart(UrlBuilder.FolderSuffix[0]);
        return value.Trim();
    }

    private static void SplitPath(string path, out string bucketName, out string objectKey) {
        bucketName = objectKey = null;
        if (string.IsNullOrEmpty(path))
            return;
        int separatorIndex = path.IndexOf(UrlBuilder.FolderSuffix);
        if (separatorIndex > 0) {
            bucketName = path.Substring(0, separatorIndex);
            objectKey = path.Remove(0, separatorIndex + 1);
        } else {
            bucketName = path;
        }
    }

    /// <summary>
    /// Determines whether the specified <see cref="System.Object" /> is equal to this instance.
    /// </summary>
    /// <param name="obj">The object to compare with the current object.</param>
    /// <returns>
    ///   <c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.
    /// </returns>
    public override bool Equals(object obj) {
        if (obj == null) return false;
        StorageConnection other = (StorageConnection) obj;
        return Account == other.Account && SuffixedPath == other.SuffixedPath;
    }

    /// <summary>
    /// Returns a hash code for this instance.
    /// </summary>
    /// <returns>
    /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
    /// </returns>
    public override int GetHashCode() {
        return (Name ?? string.Empty).GetHashCode() + (Key ?? string.Empty).GetHashCode() + Account.GetHashCode();
    }

    /// <summary>
    /// Implements the operator ==.
    /// </summary>
    /// <param name="set1">The set1.</param>
    /// <param name="set2">The set2.</param>
    /// <returns>
    /// The result of the operator.
    /// </returns>
    public static bool operator ==(StorageConnection set1, StorageConnection set2) {
        if (object.ReferenceEquals(set1, null))
            return object.ReferenceEquals(set2, null);
        return set1.Equals(set2);
    }

    /// <summary>
    /// Implements the operator !=.
    /// </summary>
    /// <param name="set1">The set1.</param>
    /// <param name="set2">The set2.</param>
    /// <returns>
    /// The result of the operator.
    /// </returns>
    public static bool operator !=(StorageConnection set1, StorageConnection set2) {
        return !(set1 == set2);
    }

    /// <summary>
    /// Returns a <see cref="System.String" /> that represents this instance.
    /// </summary>
    /// <returns>
    /// A <see cref="System.String" /> that represents this instance.
    /// </returns>
    public override string ToString() {
        return string.Format(ResourceLookup.GetString(26336), Name, Key, Account);
    }

    /// <summary>
    /// Serializes this instance.
    /// </summary>
    /// <returns></returns>
    public string ToXml() {
        StringBuilder sb = new StringBuilder();
        sb.Append(ResourceLookup.GetString(26354));
        sb.Append(Account.ToConfigString());
        sb.AppendFormat(ResourceLookup.GetString(26325), SecurityElement.Escape(Name));
        sb.AppendFormat(ResourceLookup.GetString(26308), SecurityElement.Escape(Key));
        if (Extras != null)
            sb.Append(Extras.Serialize());
        sb.Append(ResourceLookup.GetString(26296));
        return sb.ToString();
    }

    /// <summary>
    /// Serializes this instance.
    /// </summary>
    /// <returns></returns>
    public string ToXmlVariant() {
        StringBuilder sb = new StringBuilder();
        sb.Append(ResourceLookup.GetString(26251));
        sb.Append(Account.ToConfigString());
        sb.AppendFormat(ResourceLookup.GetString(26262), SecurityElement.Escape(Name));
        sb.AppendFormat(ResourceLookup.GetString(26245), SecurityElement.Escape(Key));
        if (Extras != null)
            sb.Append(Extras.Serialize());
        sb.Append(ResourceLookup.GetString(26221));
        return sb.ToString();
    }

    /// <summary>
    /// Deserializes the specified parameter.
    /// </summary>
    /// <param name="xml">The parameter.</param>
    /// <returns></returns>
    public static StorageConnection FromXml(string xml) {
        XmlDocument doc = new XmlDocument();
        doc.LoadXml(xml);
        return FromXmlNode(doc);
    }

    /// <summary>
    /// Deserializes the specified parameter.
    /// </summary>
    /// <param name="node">The parameter.</param>
    /// <returns></returns>
    public static StorageConnection FromXmlNode(XmlNode node) {
        XmlNode accessKeyNode;
        XmlNode secretKeyNode;
        StorageConnection connection = new StorageConnection();
        XmlNode accountNode = node[ResourceLookup.GetString(26212)];
        if (accountNode == null)
            return connection;
        connection.Extras = new OptionsBase();
        if (accountNode[ResourceLookup.GetString(26232)] != null) {
            connection.Extras = S3Options.FromXml(accountNode[ResourceLookup.GetString(26232)]);
        }
        connection.Account = StorageProfile.FromXml(accountNode);
        if (connection.Account == null) {
            connection.Account = CreateProfile(connection.Extras);
            if ((accessKeyNode = accountNode[ResourceLookup.GetString(26184)]) != null && (secretKeyNode = accountNode[ResourceLookup.GetString(26177)]) != null) {
                connection.Account.AccessKey = accessKeyNode.InnerText;
                connection.Account.SecretKey = secretKeyNode.InnerText;
            }
        }
        connection.Name = accountNode[ResourceLookup.GetString(26198)].InnerText;
        connection.Key = accountNode[ResourceLookup.GetString(26156)].InnerText;
        return connection;
    }

    /// <summary>
    /// Deserializes the specified parameter.
    /// </summary>
    /// <param name="node">The parameter.</param>
    /// <returns></returns>
    public static StorageConnection FromProtectedXmlNode(XmlNode node) {
        XmlNode accessKeyNode;
        XmlNode secretKeyNode;
        StorageConnection connection = new StorageConnection();
        XmlNode accountNode = node[ResourceLookup.GetString(26153)];
        if (accountNode == null)
            return connection;
        connection.Extras = new OptionsBase();
        if (accountNode[ResourceLookup.GetString(26232)] != null) {
            connection.Extras = S3Options.FromXml(accountNode[ResourceLookup.GetString(26232)]);
        }
        connection.Account = StorageProfile.FromXml(accountNode);
        if (connection.Account == null) {
            connection.Account = CreateProfile(connection.Extras);
            if ((accessKeyNode = accountNode[ResourceLookup.GetString(26149)]) != null && (secretKeyNode = accountNode[ResourceLookup.GetString(26147)]) != null) {
                connection.Account.AccessKey = StringCipher.Decrypt(accessKeyNode.InnerText, cipherKey);
                connection.Account.SecretKey = StringCipher.Decrypt(secretKeyNode.InnerText, cipherKey);
            }
        }
        connection.Name = accountNode[ResourceLookup.GetString(26145)].InnerText;
        connection.Key = accountNode[ResourceLookup.GetString(26175)].InnerText;
        return connection;
    }

    /// <summary>
    /// Creates the storage profile.
    /// </summary>
    /// <param name="options">The options.</param>
    /// <returns></returns>
    private static StorageProfile CreateProfile(OptionsBase options) {
        if (options is S3Options) {
            bool accelerate = (options as S3Options).Accelerate;
            string profile = (options as S3Options).Profile;
            if (accelerate && !string.IsNullOrEmpty(profile))
                return new S3CompatibleProvider();
        }
        return new S3Provider();
    }
}
