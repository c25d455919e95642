/*
 * Holds a cached item's key, size, attribute flags and three timestamps, and LastTouched records
 * in-process use through Touch. SetTimes merges new values and skips unset ones. SerializeFields
 * writes the set fields as ToBinary numbers between a fixed prefix and suffix. FromXml reads an
 * entry back from a child element of an XmlNode using DateTime.FromBinary. DateTime.MinValue and a
 * zero Flags mean "not set" throughout, so such values are never written or copied over. FileRange
 * pairs a byte offset with a length.
 */
using System;
using System.Text;
using System.Xml;

public partial class CacheEntry
{
    public string Key;
    public long Size;
    public uint Flags;
    public bool Shared;
    public DateTime Created = DateTime.MinValue;
    public DateTime Modified = DateTime.MinValue;
    public DateTime Accessed = DateTime.MinValue;
    /// <summary>
    /// Set when the instance is built, unlike the other times, which start at MinValue.
    /// </summary>
    public DateTime LastTouched = DateTime.Now;
    public bool IsDurable = true;

    public CacheEntry(string Name, uint Attributes, DateTime LastAccess, long Length)
    {
        Key = Name;
        Accessed = LastAccess;
        Size = Length;
        Flags = Attributes;
    }

    public CacheEntry(string Name, bool Durable)
    {
        Key = Name;
        this.IsDurable = Durable;
    }

    /// <summary>
    /// Sets FileTime attributes
    /// </summary>
    /// <param name="Creation"></param>
    /// <param name="LastWrite"></param>
    /// <param name="LastAccess"></param>
    /// <param name="Attributes"></param>
    public void SetTimes(DateTime Creation, DateTime LastWrite, DateTime LastAccess, uint Attributes)
    {
        // Each argument replaces the stored value only when it is set. For example,
        // SetTimes(MinValue, t, MinValue, 0) changes only Modified, and Flags can never be cleared
        // to zero through this method.
        if (Creation > DateTime.MinValue)
            this.Created = Creation;

        if (LastWrite > DateTime.MinValue)
            this.Modified = LastWrite;

        if (LastAccess > DateTime.MinValue)
            this.Accessed = LastAccess;

        if (Attributes > 0)
            Flags = Attributes;
    }

    public void Touch()
    {
        this.LastTouched = DateTime.Now;
    }


    public bool IsDirectory
    {
        get
        {
            // Tests bit 0x10 of Flags: Flags 0x30 gives true and 0x20 gives false.
            return ((Flags & (0x10)) != 0);
        }
    }

    /// <summary>
    /// takes the filetime informations in serialized form
    /// </summary>
    /// <returns></returns>
    public string SerializeFields()
    {
        try
        {
            StringBuilder Sb = new StringBuilder();
            // The prefix and suffix are always appended, so an entry with nothing set yields just
            // those two pieces.
            Sb.Append(StringTable.Get(49906));
            if (Created > DateTime.MinValue)
                Sb.AppendFormat(StringTable.Get(49800), Created.ToBinary());
            if (this.Modified > DateTime.MinValue)
                Sb.AppendFormat(StringTable.Get(49797), this.Modified.ToBinary());
            if (this.Accessed > DateTime.MinValue)
                Sb.AppendFormat(StringTable.Get(49812), this.Accessed.ToBinary());
            if (Flags > 0)
                Sb.AppendFormat(StringTable.Get(49827), Flags);
            Sb.Append(StringTable.Get(49854));
            return Sb.ToString();
        }
        catch (XmlException Ex)
        {
            Logger.Instance.Warning(StringTable.Get(49845) + Ex.ToString());
            throw;
        }
    }

    public static CacheEntry FromXml(XmlNode Node)
    {
        try
        {
            // If that child element is missing, the entry comes back with default values rather
            // than an error.
            XmlElement Info = Node[StringTable.Get(49749)];
            CacheEntry entry = new CacheEntry((string)null, 0U, true);
            if (Info == null)
                return entry;
            if (Info[StringTable.Get(49769)] != null)
                entry.Created = DateTime.FromBinary(long.Parse(Info[StringTable.Get(49769)].InnerText));
            if (Info[StringTable.Get(49772)] != null)
                entry.Modified = DateTime.FromBinary(long.Parse(Info[StringTable.Get(49772)].InnerText));
            if (Info[StringTable.Get(49760)] != null)
                entry.Accessed = DateTime.FromBinary(long.Parse(Info[StringTable.Get(49760)].InnerText));
            if (Info[StringTable.Get(49764)] != null)
                entry.Flags = uint.Parse(Info[StringTable.Get(49764)].InnerText);
            return entry;
        }
        catch (XmlException Ex)
        {
            Logger.Instance.Warning(StringTable.Get(49766) + Ex.ToString());
            throw;
        }
    }

    public override string ToString()
    {
        return string.Format(StringTable.Get(49688), Key, Size, Created, this.Modified, this.Accessed, Flags);
    }

}

public struct FileRange
{
    public long Offset;
    public int Length;

    public FileRange(long offset, int length)
    {
        Offset = offset;
        Length = length;
    }
}
