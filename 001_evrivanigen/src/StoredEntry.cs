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
                Error = item.Node.ErrorCode + StringTable.a(50074) + item.Node.ErrorMessage;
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
            xml.Append(StringTable.a(50090));
            xml.Append(Identity.ToXmlVariant().Replace(Environment.NewLine, string.Empty));
            xml.Append(Payload.Serialize());
            xml.AppendFormat(StringTable.a(50109), SecurityElement.Escape(Name));
            xml.AppendFormat(StringTable.a(49991), Total);
            xml.AppendFormat(StringTable.a(50004), Position);
            xml.AppendFormat(StringTable.a(50077), Priority);
            xml.AppendFormat(StringTable.a(49994), Elapsed);
            xml.AppendFormat(StringTable.a(50094), SecurityElement.Escape(Status));
            xml.AppendFormat(StringTable.a(50017), SecurityElement.Escape(Note));
            if (!string.IsNullOrEmpty(Error))
            {
                xml.AppendFormat(StringTable.a(50032), SecurityElement.Escape(Error));
            }
            xml.Append(StringTable.a(49933));
            return xml.ToString();
        }
        catch (XmlException e)
        {
            FileLogger.Instance.Warn(StringTable.a(49922) + e.ToString());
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
            state.Name = doc.DocumentElement[StringTable.a(49978)].InnerText;
            state.Total = long.Parse(doc.DocumentElement[StringTable.a(49981)].InnerText);
            state.Position = long.Parse(doc.DocumentElement[StringTable.a(49966)].InnerText);
            state.Priority = int.Parse(doc.DocumentElement[StringTable.a(49959)].InnerText);
            state.Elapsed = long.Parse(doc.DocumentElement[StringTable.a(49953)].InnerText);
            state.Status = doc.DocumentElement[StringTable.a(49968)].InnerText;
            state.Note = doc.DocumentElement[StringTable.a(49962)].InnerText;
            if (doc.DocumentElement[StringTable.a(49956)] != null)
            {
                state.Error = doc.DocumentElement[StringTable.a(49956)].InnerText;
            }
            return state;
        }
        catch (XmlException e)
        {
            FileLogger.Instance.Warn(StringTable.a(49972) + e.ToString() + xml);
            throw;
        }
    }
}
