using System.Collections.Generic;
using System.Text;
using System.Xml;

public class AccessControlPolicy {
    public Grantee Owner;
    public Grant[] Grants;
    public static AccessControlPolicy FromXmlString(string xml) {
        XmlDocument document = new XmlDocument();
        document.LoadXml(xml);
        return FromXmlDocument(document);
    }

    public static AccessControlPolicy FromXmlDocument(XmlDocument document) {
        List<Grant> grants;
        AccessControlPolicy policy = new AccessControlPolicy();
        XmlNode root;
        XmlElement policyElement = document.DocumentElement[StringTable.a(56145)];
        if (policyElement != null)
            root = document.DocumentElement[StringTable.a(56145)][StringTable.a(56182)];
        else if (document.DocumentElement[StringTable.a(56090)] != null)
            root = document.DocumentElement[StringTable.a(56090)][StringTable.a(56182)];
        else
            root = document.DocumentElement;
        grants = new List<Grant>();
        foreach (XmlNode child in root.ChildNodes) {
            if (StringTable.a(55511) == child.Name)
                policy.Owner = Grantee.FromXml(child);
            else if (StringTable.a(56127) == child.Name) {
                foreach (XmlNode grantNode in child.ChildNodes)
                    if (StringTable.a(56513) == grantNode.Name)
                        grants.Add(Grant.FromXml(grantNode));
            }
        }
        policy.Grants = grants.ToArray();
        return policy;
    }

    public string ToXml() {
        StringBuilder builder = new StringBuilder();
        builder.Append(StringTable.a(56519));
        Grantee owner = Owner;
        if (owner != null) {
            builder.Append(StringTable.a(56477));
            builder.AppendFormat(StringTable.a(55800), (object)Owner.Identifier);
            builder.Append(StringTable.a(56469));
        }
        builder.Append(StringTable.a(56494));
        if (Grants != null) {
            Grant[] grants = Grants;
            foreach (Grant grant in grants)
                builder.Append(grant.ToXml());
        }
        builder.Append(StringTable.a(56498));
        builder.Append(StringTable.a(56391));
        return builder.ToString();
    }
}
