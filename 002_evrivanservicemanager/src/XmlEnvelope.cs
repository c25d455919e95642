/*
 * Carries Id, Status, Path and Description as XML text: ToXml writes them between fixed opening
 * and closing fragments, and ParseXml reads them back from child elements of the root.
 */
using System.Linq;
using System.Security;
using System.Text;
using System.Xml;

public class XmlEnvelope
{
    public string Id;
    public string Status;
    public string Path;
    public string Description;
    public object Tag;
    /// <summary>
    /// Only the two error fields count; Id and Status are ignored.
    /// </summary>
    public bool HasError
    {
        get
        {
            return !string.IsNullOrEmpty(Path) || !string.IsNullOrEmpty(Description);
        }
    }

    /// <summary>
    /// The error code goes into Path and the error message into Description, the two fields
    /// HasError inspects.
    /// </summary>
    public XmlEnvelope(StorageRequest request)
    {
        Id = null;
        Status = request.Status;
        Path = request.ErrorCode;
        Description = request.ErrorMessage;
    }
    public XmlEnvelope(string id)
    {
        Id = id;
        Status = null;
        Path = null;
        Description = null;
    }
    protected XmlEnvelope()
    {
    }

    public string ToXml()
    {
        StringBuilder builder = new StringBuilder();
        builder.Append(ResourceLookup.GetString(16420));
        // A null field escapes to null and renders as empty text.
        builder.AppendFormat(ResourceLookup.GetString(17373), SecurityElement.Escape(Id));
        builder.AppendFormat(ResourceLookup.GetString(16475), SecurityElement.Escape(Status));
        builder.AppendFormat(ResourceLookup.GetString(17400), SecurityElement.Escape(Path));
        builder.AppendFormat(ResourceLookup.GetString(16413), SecurityElement.Escape(Description));
        builder.Append(ResourceLookup.GetString(16432));
        return builder.ToString();
    }
    public static XmlEnvelope ParseXml(string xml)
    {
        XmlDocument document = new XmlDocument();
        // A null resolver keeps LoadXml from fetching external DTDs or entities.
        document.XmlResolver = null;
        document.LoadXml(xml);
        XmlEnvelope envelope = new XmlEnvelope();
        // A missing element makes the indexer return null, so InnerText throws.
        envelope.Id = document.DocumentElement[ResourceLookup.GetString(17322)].InnerText;
        envelope.Status = document.DocumentElement[ResourceLookup.GetString(17292)].InnerText;
        envelope.Description = document.DocumentElement[ResourceLookup.GetString(17319)].InnerText;
        envelope.Path = document.DocumentElement[ResourceLookup.GetString(17337)].InnerText;
        return envelope;
    }
}
