using System;
using System.Security;
using System.Text;
using System.Xml;

public class StoredEntry
{
    public StorageConnection Identity;
    public CacheEntry Entry;
    public string LocalPath;
    public long TotalBytes;
    public long BytesTransferred;
    public int State;
    public long BytesPerSecond;
    public string UploadId;
    public string Label;
    public string Error;

    public StoredEntry(CacheFile item)
    {
        Identity = item.Request;
        Entry = item.Entry;
        LocalPath = item.FilePath;
        if (item.HasUpload)
        {
            TotalBytes = item.Upload.TotalBytes;
            BytesTransferred = item.Upload.BytesTransferred;
            State = item.Upload.State;
            BytesPerSecond = item.Upload.BytesPerSecond;
            UploadId = item.Upload.UploadId;
            if (State == 6)
            {
                Error = item.Upload.ErrorCode + StringTable.Get(50074) + item.Upload.ErrorMessage;
            }
        }
        Label = item.Label;
    }

    private StoredEntry()
    {
    }

    public string ToXml()
    {
        try
        {
            StringBuilder xml = new StringBuilder();
            xml.Append(StringTable.Get(50090));
            xml.Append(Identity.ToXmlVariant().Replace(Environment.NewLine, string.Empty));
            xml.Append(Entry.Serialize());
            xml.AppendFormat(StringTable.Get(50109), SecurityElement.Escape(LocalPath));
            xml.AppendFormat(StringTable.Get(49991), TotalBytes);
            xml.AppendFormat(StringTable.Get(50004), BytesTransferred);
            xml.AppendFormat(StringTable.Get(50077), State);
            xml.AppendFormat(StringTable.Get(49994), BytesPerSecond);
            xml.AppendFormat(StringTable.Get(50094), SecurityElement.Escape(UploadId));
            xml.AppendFormat(StringTable.Get(50017), SecurityElement.Escape(Label));
            if (!string.IsNullOrEmpty(Error))
            {
                xml.AppendFormat(StringTable.Get(50032), SecurityElement.Escape(Error));
            }
            xml.Append(StringTable.Get(49933));
            return xml.ToString();
        }
        catch (XmlException e)
        {
            FileLogger.Instance.Warn(StringTable.Get(49922) + e.ToString());
            throw;
        }
    }

    public static StoredEntry FromXml(string xml)
    {
        try
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(xml);
            StoredEntry entry = new StoredEntry();
            entry.Identity = StorageConnection.FromProtectedXmlNode(doc.DocumentElement);
            entry.Entry = CacheEntry.Deserialize(doc.DocumentElement);
            entry.LocalPath = doc.DocumentElement[StringTable.Get(49978)].InnerText;
            entry.TotalBytes = long.Parse(doc.DocumentElement[StringTable.Get(49981)].InnerText);
            entry.BytesTransferred = long.Parse(doc.DocumentElement[StringTable.Get(49966)].InnerText);
            entry.State = int.Parse(doc.DocumentElement[StringTable.Get(49959)].InnerText);
            entry.BytesPerSecond = long.Parse(doc.DocumentElement[StringTable.Get(49953)].InnerText);
            entry.UploadId = doc.DocumentElement[StringTable.Get(49968)].InnerText;
            entry.Label = doc.DocumentElement[StringTable.Get(49962)].InnerText;
            if (doc.DocumentElement[StringTable.Get(49956)] != null)
            {
                entry.Error = doc.DocumentElement[StringTable.Get(49956)].InnerText;
            }
            return entry;
        }
        catch (XmlException e)
        {
            FileLogger.Instance.Warn(StringTable.Get(49972) + e.ToString() + xml);
            throw;
        }
    }
}
