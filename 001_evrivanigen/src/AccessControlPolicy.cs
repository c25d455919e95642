/*
 * Reads an access control policy from XML into an owner grantee and an array of grants, and writes
 * it back out as an XML string. FromXmlString only loads the text into an XmlDocument and hands
 * off to FromXmlDocument. FromXmlDocument picks the element that holds the policy body and builds
 * the owner and grants through Grantee.FromXml and Grant.FromXml. ToXml reverses this by joining
 * fixed StringTable fragments with the owner identifier and each grant's own ToXml output.
 */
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
        // When the document element has either of two wrapper children, the body sits one level
        // deeper under a nested element; otherwise the document element itself is the body.
        if (document.DocumentElement[StringTable.Get(56145)] != null)
            root = document.DocumentElement[StringTable.Get(56145)][StringTable.Get(56182)];
        else if (document.DocumentElement[StringTable.Get(56090)] != null)
            root = document.DocumentElement[StringTable.Get(56090)][StringTable.Get(56182)];
        else
            root = document.DocumentElement;
        grants = new List<Grant>();
        // Only direct children of the body are checked, so a later owner element replaces an
        // earlier one, and grant nodes are collected in document order while other names are
        // ignored.
        foreach (XmlNode child in root.ChildNodes) {
            if (StringTable.Get(55511) == child.Name)
                policy.Owner = Grantee.FromXml(child);
            else if (StringTable.Get(56127) == child.Name) {
                foreach (XmlNode grantNode in child.ChildNodes)
                    if (StringTable.Get(56513) == grantNode.Name)
                        grants.Add(Grant.FromXml(grantNode));
            }
        }
        // After parsing, Grants is never null; it is an empty array when no grant element was
        // found.
        policy.Grants = grants.ToArray();
        return policy;
    }

    public string ToXml() {
        StringBuilder builder = new StringBuilder();
        builder.Append(StringTable.Get(56519));
        if (Owner != null) {
            builder.Append(StringTable.Get(56477));
            builder.AppendFormat(StringTable.Get(55800), Owner.Identifier);
            builder.Append(StringTable.Get(56469));
        }
        // The grant list wrapper is always written, even when Grants is null; only the owner
        // section is dropped when Owner is null.
        builder.Append(StringTable.Get(56494));
        if (Grants != null) {
            foreach (Grant grant in Grants)
                builder.Append(grant.ToXml());
        }
        builder.Append(StringTable.Get(56498));
        builder.Append(StringTable.Get(56391));
        return builder.ToString();
    }
}
