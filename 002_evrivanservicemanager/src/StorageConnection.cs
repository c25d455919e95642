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
    public StorageConnection(StorageType storageType, string accessKey, string secretKey, string uuid, OptionsBase security) {
        Account = StorageProfile.Create(storageType);
        Account.AccessKey = accessKey;
        Extras = security;
        Account.SecretKey = secretKey;
        string login, storageIdentifier;
        SplitUri(uuid, out login, out storageIdentifier);
        Name = login;
        Key = storageIdentifier;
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
        string storageIdentifier = null, login = null;
        SplitUri(Key, out login, out storageIdentifier);
        Name = login;
        Key = storageIdentifier;
    }

    private static string NormalizeKey(string value) {
        if (string.IsNullOrEmpty(value))
            return value;
        value = value.Replace(UrlBuilder.PathDelimiter, UrlBuilder.FolderSuffix).TrimStart(UrlBuilder.FolderSuffix[0]);
        return value.Trim();
    }

    private static void SplitUri(string uri, out string login, out string storageIdentifier) {
        login = storageIdentifier = null;
        if (string.IsNullOrEmpty(uri))
            return;
        int separatorIndex = uri.IndexOf(UrlBuilder.FolderSuffix);
        if (separatorIndex > 0) {
            login = uri.Substring(0, separatorIndex);
            storageIdentifier = uri.Remove(0, separatorIndex + 1);
        } else {
            login = uri;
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
        StorageConnection account = new StorageConnection();
        XmlNode n = node[ResourceLookup.GetString(26212)];
        if (n == null)
            return account;
        account.Extras = new OptionsBase();
        if (n[ResourceLookup.GetString(26232)] != null) {
            account.Extras = S3Options.FromXml(n[ResourceLookup.GetString(26232)]);
        }
        account.Account = StorageProfile.FromXml(n);
        if (account.Account == null) {
            account.Account = CreateProfile(account.Extras);
            if ((accessKeyNode = n[ResourceLookup.GetString(26184)]) != null && (secretKeyNode = n[ResourceLookup.GetString(26177)]) != null) {
                account.Account.AccessKey = accessKeyNode.InnerText;
                account.Account.SecretKey = secretKeyNode.InnerText;
            }
        }
        account.Name = n[ResourceLookup.GetString(26198)].InnerText;
        account.Key = n[ResourceLookup.GetString(26156)].InnerText;
        return account;
    }

    /// <summary>
    /// Deserializes the specified parameter.
    /// </summary>
    /// <param name="node">The parameter.</param>
    /// <returns></returns>
    public static StorageConnection FromProtectedXmlNode(XmlNode node) {
        XmlNode accessKeyNode;
        XmlNode secretKeyNode;
        StorageConnection account = new StorageConnection();
        XmlNode n = node[ResourceLookup.GetString(26153)];
        if (n == null)
            return account;
        account.Extras = new OptionsBase();
        if (n[ResourceLookup.GetString(26232)] != null) {
            account.Extras = S3Options.FromXml(n[ResourceLookup.GetString(26232)]);
        }
        account.Account = StorageProfile.FromXml(n);
        if (account.Account == null) {
            account.Account = CreateProfile(account.Extras);
            if ((accessKeyNode = n[ResourceLookup.GetString(26149)]) != null && (secretKeyNode = n[ResourceLookup.GetString(26147)]) != null) {
                account.Account.AccessKey = StringCipher.Decrypt(accessKeyNode.InnerText, cipherKey);
                account.Account.SecretKey = StringCipher.Decrypt(secretKeyNode.InnerText, cipherKey);
            }
        }
        account.Name = n[ResourceLookup.GetString(26145)].InnerText;
        account.Key = n[ResourceLookup.GetString(26175)].InnerText;
        return account;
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
