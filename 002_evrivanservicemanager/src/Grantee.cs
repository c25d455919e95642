/*
 * Represents the party an ACL entry applies to, identified by an Identifier whose setter also
 * sorts it into a GranteeKind. Kind 0 is an individual, and kinds 1 to 3 are three recognized
 * group values, each with its own DisplayName. FromXml builds a grantee from ID, URI and
 * DisplayName elements, and ToXml emits individual or group markup depending on the kind. The
 * three subclasses only pass one recognized group value to the string constructor.
 */
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

/// <summary>
/// Base class for S3 ACL grant objects
/// </summary>
public class Grantee
{
    protected const string AuthenticatedUsersUri = "http://acs.amazonaws.com/groups/global/AuthenticatedUsers";
    protected const string AllUsersUri = "http://acs.amazonaws.com/groups/global/AllUsers";
    protected const string LogDeliveryUri = "http://acs.amazonaws.com/groups/s3/LogDelivery";

    /// <summary>
    /// The type of ACL this grant entry belongs to
    /// </summary>
    public int GranteeKind;

    private string identifier;

    /// <summary>
    /// Display name of this grantee
    /// </summary>
    public string DisplayName;

    /// <summary>
    /// access string
    /// </summary>
    public string Identifier
    {
        get { return this.identifier; }
        // Setting the identifier reclassifies the grantee and may overwrite DisplayName, so assign
        // DisplayName after Identifier to keep a custom name.
        set
        {
            this.identifier = value;
            this.GetTypeFromACLValue(value);
        }
    }

    public Grantee()
    {
    }

    /// <summary>
    /// Constructor that takes an ACL access string as it's value
    /// </summary>
    public Grantee(string value)
    {
        // DisplayName is set first, so for the recognized group values the setter below replaces
        // it with the group's name. Other values keep the raw string as their display name.
        this.DisplayName = value;
        Identifier = value;
    }

    public static Grantee FromXml(XmlNode item)
    {
        Grantee grantee = new Grantee();

        XmlElement idElement = item["ID"];
        if (idElement != null)
        {
            grantee.Identifier = idElement.InnerText;
        }
        // When both ID and URI are present, the URI wins because it is assigned second.
        XmlNode uriNode = item["URI"];
        if (uriNode != null)
        {
            grantee.Identifier = uriNode.InnerText;
        }
        // This is read last, so an explicit DisplayName element overrides any name the Identifier
        // setter assigned.
        XmlNode nameNode = item["DisplayName"];
        if (nameNode != null)
        {
            grantee.DisplayName = nameNode.InnerText;
        }

        return grantee;
    }

    /// <summary>
    /// helper function for serialization
    /// </summary>
    /// <returns>serialized string</returns>
    public string ToXml()
    {
        if (this.GranteeKind == 0)
        {
            return this.ToIndividualXml();
        }

        return this.ToGroupXml();
    }

    private string ToIndividualXml()
    {
        // Identifier must be non-null here, because Regex.IsMatch throws ArgumentNullException on
        // null. A null identifier still gives kind 0 and so is routed to this method.
        Regex pattern = new Regex(ResourceLookup.GetString(8559));
        string granteeType = null;
        string content = null;
        // An identifier that matches the looked-up pattern gets one grantee type and content
        // format; any other identifier gets the alternative pair. Both share the closing fragment.
        if (pattern.IsMatch(Identifier))
        {
            granteeType = ResourceLookup.GetString(8456);
            content = string.Format(ResourceLookup.GetString(8466), Identifier);
        }
        else
        {
            granteeType = ResourceLookup.GetString(8435);
            content = string.Format(ResourceLookup.GetString(8389), Identifier);
        }

        StringBuilder xmlString = new StringBuilder();
        xmlString.AppendFormat(ResourceLookup.GetString(8365), granteeType);
        xmlString.Append(content);
        xmlString.Append(ResourceLookup.GetString(8406));
        return xmlString.ToString();
    }

    private string ToGroupXml()
    {
        StringBuilder xmlString = new StringBuilder();
        xmlString.Append(ResourceLookup.GetString(8271));
        xmlString.AppendFormat(ResourceLookup.GetString(8316), Identifier);
        xmlString.Append(ResourceLookup.GetString(8406));
        return xmlString.ToString();
    }

    /// <summary>
    /// Set the type of ACL this grant entry belongs to
    /// </summary>
    /// <param name="check">ACL access string</param>
    private void GetTypeFromACLValue(string check)
    {
        // Null and unmatched values both fall back to kind 0.
        if (check == null)
        {
            this.GranteeKind = 0;
        }
        else if (check == ResourceLookup.GetString(8220))
        {
            this.GranteeKind = 1;
            this.DisplayName = ResourceLookup.GetString(9061);
        }
        else if (check == ResourceLookup.GetString(9154))
        {
            this.GranteeKind = 2;
            this.DisplayName = ResourceLookup.GetString(9073);
        }
        else if (check == ResourceLookup.GetString(9138))
        {
            this.GranteeKind = 3;
            this.DisplayName = ResourceLookup.GetString(9031);
        }
        else
        {
            this.GranteeKind = 0;
        }
    }
}

public class AuthenticatedUsersGrantee : Grantee
{
    public AuthenticatedUsersGrantee() : base(ResourceLookup.GetString(8220))
    {
    }
}

public class AllUsersGrantee : Grantee
{
    public AllUsersGrantee() : base(ResourceLookup.GetString(9154))
    {
    }
}

public class LogDeliveryGrantee : Grantee
{
    public LogDeliveryGrantee() : base(ResourceLookup.GetString(9138))
    {
    }
}
