/*
 * Holds one grantee and permission pair, read from an XML grant element and written back as XML.
 * The permission is kept as an integer code, converted by GrantPermissionConverter in both
 * directions.
 */
using System.Text;
using System.Xml;

/// <summary>
/// Acl Grant data class for serialization
/// </summary>
public class Grant
{
    /// <summary>
    /// The grantee this permission is given to
    /// </summary>
    public Grantee Grantee;

    /// <summary>
    /// The granted permission
    /// </summary>
    public int Permission;

    public Grant()
    {
    }

    public Grant(Grantee grantee, int permission)
    {
        this.Grantee = grantee;
        this.Permission = permission;
    }

    /// <summary>
    /// Missing child elements leave the defaults: a null Grantee and permission code 0.
    /// Unrecognized permission text becomes code 5.
    /// </summary>
    public static Grant FromXml(XmlNode item)
    {
        Grant grant = new Grant();

        XmlElement granteeNode = item[ResourceLookup.GetString(8893)];
        if (granteeNode != null)
        {
            grant.Grantee = Grantee.FromXml(granteeNode);
        }

        XmlNode permissionNode = item[ResourceLookup.GetString(8885)];
        if (permissionNode != null)
        {
            grant.Permission = GrantPermissionConverter.ParseGrantPermission(permissionNode.InnerText);
        }

        return grant;
    }

    public string ToXml()
    {
        StringBuilder xmlString = new StringBuilder();
        xmlString.Append(ResourceLookup.GetString(8840));
        if (this.Grantee != null)
        {
            xmlString.Append(this.Grantee.ToXml());
        }
        // The permission element is always written, even when Grantee is null and its markup is
        // left out.
        xmlString.AppendFormat(ResourceLookup.GetString(8832), GrantPermissionConverter.ToGrantPermissionName(this.Permission));
        xmlString.Append(ResourceLookup.GetString(8805));
        return xmlString.ToString();
    }
}
