/*
 * Holds one grant that pairs a grantee with an integer permission code, and converts it to and
 * from XML. FromXml reads the optional grantee and permission children, leaving missing ones at
 * null and 0. ToXml writes the grant back and omits the grantee fragment when it is null.
 */
using System.Text;
using System.Xml;

public class Grant {
    public Grantee Grantee;
    public int Permission;

    public Grant() {
    }

    public Grant(Grantee grantee, int permission) {
        Grantee = grantee;
        Permission = permission;
    }

    public static Grant FromXml(XmlNode node) {
        Grant grant = new Grant();
        XmlElement granteeElement = node[StringTable.Get(56208)];
        if (granteeElement != null)
            grant.Grantee = Grantee.FromXml(granteeElement);
        XmlNode permissionNode = node[StringTable.Get(56232)];
        if (permissionNode != null)
            grant.Permission = GrantPermissionConverter.FromName(permissionNode.InnerText);
        return grant;
    }

    public string ToXml() {
        StringBuilder builder = new StringBuilder();
        builder.Append(StringTable.Get(56227));
        if (Grantee != null)
            builder.Append(Grantee.ToXml());
        builder.AppendFormat(StringTable.Get(56251), GrantPermissionConverter.ToName(Permission));
        builder.Append(StringTable.Get(56152));
        return builder.ToString();
    }
}
