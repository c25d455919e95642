/*
 * Describes one stored object: its key, ETag, size, owner, storage-class code and last-modified
 * time. FromXml builds one from a listing XML element and FromXmlString builds one from a
 * standalone XML string. ToJson writes it as a small JSON object. Equality, hashing and the == and
 * != operators use the six fields, with the owner compared by reference.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

public class S3Object
{
    public string Key;
    public string ETag;
    public long Size;
    public Grantee Owner;
    public int StorageClass;
    /// <summary>
    /// MinValue marks a time that was absent or empty in the source XML.
    /// </summary>
    public DateTime LastModified = DateTime.MinValue;

    public S3Object(string key)
	{
        Key = key;
    }

    /// <summary>
    /// creates an object from its xml node
    /// </summary>
    public static S3Object FromXml(XmlNode item)
    {
        // A Key child is required; without one, the InnerText access throws
        // NullReferenceException.
        S3Object result = new S3Object(item["Key"].InnerText);
            
        XmlElement etag = item["ETag"];
        if (etag != null)
        {
            result.ETag = etag.InnerText;
        }
    
        XmlNode last_modified = item["LastModified"];
        if (last_modified != null)
        {
            // DateTime.Parse uses the current culture and throws FormatException on text it cannot
            // read.
            if (!string.IsNullOrEmpty(last_modified.InnerText))
                result.LastModified = DateTime.Parse(last_modified.InnerText);
        }

        XmlNode size = item["Size"];
        if (size != null)
        {
            // Convert.ToInt64 throws on non-numeric text. Empty text leaves Size at 0.
            if (!string.IsNullOrEmpty(size.InnerText))
                result.Size = System.Convert.ToInt64(size.InnerText);
        }

        XmlNode storageClass = item["cachedaccess"]; 
        if (storageClass != null)
        {
            result.StorageClass = ObjectPermissionConverter.ParseStorageClass(storageClass.InnerText);
        }

        XmlNode owner = item["Owner"];
        if (owner != null)
        {
            result.Owner = Grantee.FromXml(owner);
        }

        return result;
    }
    
    /// <summary>
    /// function for serialization
    /// </summary>
    /// <returns>serialized string</returns>
    public string ToJson()
    {
        StringBuilder json = new StringBuilder();
        json.Append("{");
        // Backslashes are doubled before quotes are escaped. In the reverse order, the backslash
        // added before each quote would itself be doubled, so a"b would become a\\"b instead of
        // a\"b.
        json.AppendFormat(@"""prefix"":""{0}"", ", Key.Replace("\\", "\\\\").Replace("\"", "\\\""));
        // Size is emitted as a JSON string, not as a number.
        json.AppendFormat(@"""size"":""{0}"", ", Size.ToString());
        json.AppendFormat(@"""cachedaccess"":""{0}""", ObjectPermissionConverter.ToStorageClassName(StorageClass));
        json.Append("}");
        return json.ToString();
    }

    /// <summary>
    /// creates an object from a serialized xml string
    /// </summary>
    public static S3Object FromXmlString(string xml)
    {
        XmlDocument document = new XmlDocument();
        document.XmlResolver = null;
        document.LoadXml(xml);
        XmlNode root = document.DocumentElement;
        // The key, size and storage-class children are all required here. A missing one throws
        // NullReferenceException, and non-numeric size text makes long.Parse throw.
        S3Object result = new S3Object(root[ResourceLookup.GetString(8638)].InnerText);
        result.Size = long.Parse(root[ResourceLookup.GetString(8608)].InnerText);
        result.StorageClass = ObjectPermissionConverter.ParseStorageClass(root[ResourceLookup.GetString(8636)].InnerText);
        return result;
    }

    public bool IsFolder
    {
        get
        {
            // A null or empty key is never a folder.
            if (string.IsNullOrEmpty(Key))
                return false;

            return Key.EndsWith(UrlBuilder.FolderSuffix);
        }
    }

    public string RemovePrefix(string prefix)
    {
        if (string.IsNullOrEmpty(prefix))
            return Key;

        if (string.IsNullOrEmpty(Key))
            return Key;

        // Only a leading match is removed. Key photos/a.jpg with prefix photos/ gives a.jpg, while
        // prefix docs/ leaves the key unchanged.
        if (Key.StartsWith(prefix))
        {
            return Key.Remove(0, prefix.Length);
        }
        return Key;
    }

    public override bool Equals(object obj)
    {
        if (obj == null)
            return false;

        S3Object other = obj as S3Object;
        if (other == null)
            return false;
        if (Key != other.Key)
            return false;
        if (LastModified != other.LastModified)
            return false;
        if (ETag != other.ETag)
            return false;
        if (Size != other.Size)
            return false;
        // Owner is compared by reference, so two separately parsed objects with identical owner
        // XML are unequal.
        if ((object)Owner != (object)other.Owner)
            return false;
        return StorageClass == other.StorageClass;
    }

    public override int GetHashCode()
    {
        // Sums the hash of each field that Equals compares, skipping null references. Overflow
        // wraps because C# arithmetic is unchecked by default.
        int hashCode = 0;
        if (Key != null)
            hashCode += Key.GetHashCode();
        hashCode += LastModified.GetHashCode();
        if (ETag != null)
            hashCode += ETag.GetHashCode();
        hashCode += Size.GetHashCode();
        if (Owner != null)
            hashCode += Owner.GetHashCode();
        hashCode += StorageClass.GetHashCode();
        return hashCode;
    }

    public static bool operator ==(S3Object set1, S3Object set2)
    {
        // ReferenceEquals avoids calling this operator recursively. Two nulls are equal, and a
        // null left side never equals a non-null right side.
        if (ReferenceEquals(set1, null))
            return ReferenceEquals(set2, null);

        return set1.Equals(set2);
    }

    public static bool operator !=(S3Object set1, S3Object set2)
    {
        return !(set1 == set2);
    }

    public override string ToString()
    {
        return string.Format(ResourceLookup.GetString(8635), Key, LastModified, ETag, Size, ObjectPermissionConverter.ToStorageClassName(StorageClass));
    }

    public bool HasSameKey(S3Object other)
    {
        // other must be non-null, since its Key is read directly.
        return string.Equals(Key, other.Key);
    }
}
