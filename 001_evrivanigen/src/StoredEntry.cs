using System;
using System.Security;
using System.Text;
using System.Xml;

public class StoredEntry
{
    public StorageConnection Identity;
    public CacheEntry Payload;
    public string Name;
    public long Total;
    public long Position;
    public int Priority;
    public long Elapsed;
    public string Status;
    public string Note;
    public string Error;

    public StoredEntry(CacheFile item)
    {
        Identity = item.Request;
        Payload = item.Entry;
        Name = item.FilePath;
        if (item.HasNode)
        {
            Total = item.Node.BytesRemaining;
            Position = item.Node.BytesTotal;
            Priority = ((StorageRequest)item.Node).State;
            Elapsed = item.Node.BytesDone;
            Status = item.Node.RemoteName;
            if (Priority == 6)
            {
                Error = item.Node.ErrorCode + StringTable.Get(50074) + item.Node.ErrorMessage;
            }
        }
        Note = item.Label;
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
            xml.Append(Payload.Serialize());
            xml.AppendFormat(StringTable.Get(50109), SecurityElement.Escape(Name));
            xml.AppendFormat(StringTable.Get(49991), Total);
            xml.AppendFormat(StringTable.Get(50004), Position);
            xml.AppendFormat(StringTable.Get(50077), Priority);
            xml.AppendFormat(StringTable.Get(49994), Elapsed);
            xml.AppendFormat(StringTable.Get(50094), SecurityElement.Escape(Status));
            xml.AppendFormat(StringTable.Get(50017), SecurityElement.Escape(Note));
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
            StoredEntry state = new StoredEntry();
            state.Identity = StorageConnection.FromProtectedXmlNode(doc.DocumentElement);
            state.Payload = CacheEntry.Deserialize(doc.DocumentElement);
            state.Name = doc.DocumentElement[StringTable.Get(49978)].InnerText;
            state.Total = long.Parse(doc.DocumentElement[StringTable.Get(49981)].InnerText);
            state.Position = long.Parse(doc.DocumentElement[StringTable.Get(49966)].InnerText);
            state.Priority = int.Parse(doc.DocumentElement[StringTable.Get(49959)].InnerText);
            state.Elapsed = long.Parse(doc.DocumentElement[StringTable.Get(49953)].InnerText);
            state.Status = doc.DocumentElement[StringTable.Get(49968)].InnerText;
            state.Note = doc.DocumentElement[StringTable.Get(49962)].InnerText;
            if (doc.DocumentElement[StringTable.Get(49956)] != null)
            {
                state.Error = doc.DocumentElement[StringTable.Get(49956)].InnerText;
            }
            return state;
        }
        catch (XmlException e)
        {
            FileLogger.Instance.Warn(StringTable.Get(49972) + e.ToString() + xml);
            throw;
        }
    }
}
