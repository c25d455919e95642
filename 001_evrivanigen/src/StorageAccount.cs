/*
 * Models a storage location of a name and a path, plus credentials and provider options, and reads
 * and writes it as XML settings entries. Setting Name or Path normalizes that part and then
 * rebuilds the two derived strings, NormalizedLocation and FullPath, from both parts. So whichever
 * of the two setters runs last, the derived values match the current pair. FromXml and FromXmlNode
 * parse entries that ToLegacyXml-style element names describe. FromEncryptedXmlNode reads entries
 * whose element names come from Strings and whose keys are decrypted.
 */
using evrivan_lib;
using System.Xml;
public class StorageAccount {
    private string name;
    private string path;
    private string normalizedLocation;
    private string fullPath;
    public string Name {
        get {
            return name ;
        }
        set {
            // Only a non-empty value is trimmed. While Path is still null, the concatenations
            // below treat it as empty. For example, with Name "bucket", NormalizedLocation becomes
            // "bucket" once trimmed, and FullPath becomes "bucket" plus one TrailingSlash.
            name = string.IsNullOrEmpty (value) ? value : value.Trim();

            NormalizedLocation     = name + UrlBuilder.Separator + path;
            FullPath = name + UrlBuilder.TrailingSlash + path;
        }
    }
    public string Path {
        get {
            return path ;
        }
        set {
            // Recomputing here uses the current name, so a Path assigned before Name is picked up
            // again when Name is later set.
            path = NormalizePath (value);

            NormalizedLocation     = name + UrlBuilder.Separator + path;
            FullPath = name + UrlBuilder.TrailingSlash + path;
        }
    }
    public string NormalizedLocation {
        get {
            return normalizedLocation ;
        }
        private set {
            normalizedLocation = value ;
            if (!string.IsNullOrEmpty (value)) {
                // Every TrailingSlash is turned into Separator first, and then only the first
                // character of Separator is trimmed from both ends.
                normalizedLocation = normalizedLocation.Replace (UrlBuilder.TrailingSlash, UrlBuilder.Separator);
                normalizedLocation = normalizedLocation.Trim (UrlBuilder.Separator[0]);
            }
        }
    }
    public string FullPath {
        get {
            return fullPath ;
        }
        private set {
            fullPath = value ;
            if (!string.IsNullOrEmpty (value)) {
                // The trailing slash is recorded before the trim removes it, so that it can be
                // restored as exactly one slash afterwards. Leading slashes are not restored.
                bool endsWithSlash = fullPath.EndsWith (UrlBuilder.TrailingSlash);
                fullPath = fullPath.Replace (UrlBuilder.Separator, UrlBuilder.TrailingSlash);
                fullPath = fullPath.Trim (UrlBuilder.TrailingSlash[0]);

                if (endsWithSlash)
                    fullPath = UrlBuilder.EnsureTrailingSlash (fullPath);
            }
        }
    }

    public bool IsNameEmpty {
        get {
            return string.IsNullOrEmpty (Name);
        }
    }

    public bool IsPathEmpty {
        get {
            return string.IsNullOrEmpty (Path);
        }
    }
    /// <summary>
    /// These defaults stay in place for the private constructor, which means an entry with no
    /// access-key element still has non-null Credentials and Details.
    /// </summary>
    public StorageProvider Credentials = new AmazonS3Profile ();
    public SerializableOptions Details = new S3Options ();

    private StorageAccount() { }

    private static readonly string cipherKey = "default";

    public StorageAccount(StorageType type, string accessKey, string secretKey, string location, SerializableOptions options) {
        // Name is set before Path. Each setter rebuilds the derived strings, so they are complete
        // after the second assignment.
        this.Credentials = StorageProvider.Create (type);
        this.Credentials.AccessKey = accessKey;
        this.Credentials.SecretKey = secretKey;
        string name = null;
        string path = null;
        StorageAccount.SplitLocation (location, out name, out path);
        this.Name = name;
        this.Path = path;
        this.Details = options;
    }

    public StorageAccount(StorageAccount other) {
        this.Credentials = other.Credentials;
        this.Name = other.Name;
        this.Path = other.Path;
        this.Details = other.Details;
    }

    /// <summary>
    /// Treats the current Path as a whole location. Its text before the first TrailingSlash becomes
    /// the Name, and any previous Name is discarded. If Path holds no TrailingSlash, it becomes the
    /// Name and Path becomes null.
    /// </summary>
    public void ParseCombined() {
        string name = null;
        string path;
        StorageAccount.SplitLocation (this.Path, out name, out path);
        this.Name = name;
        this.Path = path;
    }

    /// <summary>
    /// Null or empty input is returned as it is. Otherwise Separators become TrailingSlashes,
    /// leading TrailingSlash characters are removed, and then whitespace is trimmed from both ends.
    /// Trailing slashes are kept.
    /// </summary>
    private static string NormalizePath(string value) {
        if (string.IsNullOrEmpty (value)) {
            return value;
        }

        string result = value.Replace (UrlBuilder.Separator, UrlBuilder.TrailingSlash);
        result = result.TrimStart (UrlBuilder.TrailingSlash[0]);

        return result.Trim();
    }

    private static void SplitLocation(string location, out string name, out string path) {
        name = null;
        path = null;
        if (string.IsNullOrEmpty (location)) {
            return ;
        }
        // Only a slash past position 0 splits the location. For "bucket" T "dir" T "f", with T
        // standing for TrailingSlash, name is "bucket" and path is "dir" T "f". A location that
        // starts with the slash, or has none, becomes the name alone.
        int index = location.IndexOf (UrlBuilder.TrailingSlash);
        if (index > 0)
        {
            name = location.Substring (0, index);
            path = location.Remove (0, index + 1);
        }
        else
        {
            name = location;
            path = null;
        }
    }

    /// <summary>
    /// Equality uses the Credentials operator and the normalized FullPath, so two Name/Path pairs
    /// that give the same FullPath compare equal.
    /// </summary>
    public override bool Equals(object obj) {
        return obj != null && this.Credentials == ((StorageAccount)obj).Credentials && ((StorageAccount)obj).FullPath == this.FullPath;
    }

    public override int GetHashCode() {
        return (this.Name ?? string.Empty).GetHashCode() + (this.Path ?? string.Empty).GetHashCode() + this.Credentials.GetHashCode();
    }

    public static bool operator ==(StorageAccount set1, StorageAccount set2) {
        // A null left operand is handled here, so that Equals is called only on a non-null
        // instance.
        return object.ReferenceEquals (set1, null) ? object.ReferenceEquals (set2, null) : set1.Equals (set2);
    }

    public static bool operator !=(StorageAccount set1, StorageAccount set2) {
        return !(set1 == set2);
    }

    public override string ToString() {
        return string.Format (Strings.Settings_SaveEntry, this.Name, this.Path, this.Credentials);
    }

    public string ToXml() {
        System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder ();
        stringBuilder.Append (Strings.Settings_SaveEntrySetBegin);
        stringBuilder.Append (this.Credentials.ToConfigString());
        // SecurityElement.Escape turns XML special characters into entities, so a name or path
        // cannot break the surrounding markup.
        stringBuilder.AppendFormat (Strings.Settings_SaveEntryDisplayID, System.Security.SecurityElement.Escape (this.Name));
        stringBuilder.AppendFormat (Strings.Settings_SaveEntryDisplayNS, System.Security.SecurityElement.Escape (this.Path));
        if (this.Details != null) {
            stringBuilder.Append (this.Details.Serialize());
        }
        stringBuilder.Append (Strings.Settings_SaveEntrySetEnd);
        return stringBuilder.ToString();
    }

    public string ToLegacyXml() {
        System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder ();
        stringBuilder.Append ("      <entry>\n");
        stringBuilder.Append (this.Credentials.ToConfigString());
        stringBuilder.AppendFormat ("        <identity>{0}</identity>\n", System.Security.SecurityElement.Escape (this.Name));
        stringBuilder.AppendFormat ("        <namespace>{0}</namespace>\n", System.Security.SecurityElement.Escape (this.Path));
        if (this.Details != null) {
            stringBuilder.Append (this.Details.Serialize());
        }
        stringBuilder.Append ("      </entry>\n");
        return stringBuilder.ToString();
    }

    public static StorageAccount FromXml(string xml) {
        XmlDocument xmlDocument = new XmlDocument ();
        // With no resolver, LoadXml does not fetch external DTDs or entities while it parses the
        // settings text.
        xmlDocument.XmlResolver = null;
        xmlDocument.LoadXml (xml);
        return StorageAccount.FromXmlNode (xmlDocument);
    }

    public static StorageAccount FromXmlNode(XmlNode node) {
        StorageAccount ret = new StorageAccount ();
        XmlNode keyNode = node ["accesskey"];
        if (keyNode == null) {
            return ret;
        }
        // Details starts as plain options and becomes S3Options only when an accesskeyid child is
        // present. CreateDefaultProvider depends on which of the two it is.
        ret.Details = new SerializableOptions ();
        if (keyNode ["accesskeyid"] != null) {
            ret.Details = S3Options.FromXml (keyNode ["accesskeyid"]);
        }
        ret.Credentials = StorageProvider.FromXml (keyNode);
        if (ret.Credentials == null) {
            ret.Credentials = StorageAccount.CreateDefaultProvider (ret.Details);
            XmlNode accessKeyNode = keyNode ["accesskey"];
            XmlNode secretKeyNode = keyNode ["secretkey"];
            // Keys are copied only when both child elements exist. Otherwise the fallback provider
            // keeps its default key values.
            if (accessKeyNode != null && secretKeyNode != null) {
                ret.Credentials.AccessKey = accessKeyNode.InnerText;
                ret.Credentials.SecretKey = secretKeyNode.InnerText;
            }
        }
        // The identity and namespace elements are read without a null check, so each parsed entry
        // must contain both.
        ret.Name = keyNode ["identity"].InnerText;
        ret.Path = keyNode ["namespace"].InnerText;
        return ret;
    }

    public static StorageAccount FromEncryptedXmlNode(XmlNode node) {
        StorageAccount ret = new StorageAccount ();
        XmlNode keyNode = node [Strings.Settings_AccessKeyElement];
        if (keyNode == null) {
            return ret;
        }
        ret.Details = new SerializableOptions ();
        // Here the options element name is the literal "accesskeyid", while the other element
        // names come from Strings.
        if (keyNode ["accesskeyid"] != null) {
            ret.Details = S3Options.FromXml (keyNode ["accesskeyid"]);
        }
        ret.Credentials = StorageProvider.FromXml (keyNode);
        if (ret.Credentials == null) {
            ret.Credentials = StorageAccount.CreateDefaultProvider (ret.Details);
            XmlNode accessKeyNode = keyNode [Strings.Settings_AccessKeyEntryKeyID];
            XmlNode secretKeyNode = keyNode [Strings.Settings_AccessKeyEntrySecretKey];
            if (accessKeyNode != null && secretKeyNode != null) {
                // Both keys are decrypted with the class-level cipherKey before they are assigned.
                ret.Credentials.AccessKey = Crypto.Decrypt (accessKeyNode.InnerText, cipherKey);
                ret.Credentials.SecretKey = Crypto.Decrypt (secretKeyNode.InnerText, cipherKey);
            }
        }
        ret.Name = keyNode [Strings.Settings_AccessKeyEntryIdentity].InnerText;
        ret.Path = keyNode [Strings.Settings_AccessKeyEntryNamespace].InnerText;
        return ret;
    }

    private static StorageProvider CreateDefaultProvider(SerializableOptions details) {
        S3Options options = details as S3Options;
        // An S3-compatible profile is chosen only when Details is S3Options, Encrypted is true and
        // RegionCode is non-empty. Every other case, including plain SerializableOptions, gives an
        // AmazonS3Profile.
        if (options != null && options.Encrypted && !string.IsNullOrEmpty (options.RegionCode)) {
            return new S3CompatibleProfile ();
        }
        return new AmazonS3Profile ();
    }
}
