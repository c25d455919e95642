/*
 * Parses an access control policy from XML into an owner plus an array of grants, and writes it
 * back out as an XML string built from looked-up fragments. FromXmlString loads the text and
 * passes the document to FromXmlDocument. FromXmlDocument finds the policy node and hands each
 * owner and grant element to Grantee.FromXml and Grant.FromXml. ToXml writes the same shape back
 * out, taking each grant's markup from Grant.ToXml.
 */
using System.Collections.Generic;
using System.Text;
using System.Xml;

/// <summary>
/// Acl Setting data class for serialization
/// </summary>
public class AccessControlPolicy
{
    public Grantee Owner;
    public Grant[] Grants;

    public static AccessControlPolicy FromXmlString(string xml)
    {
        XmlDocument document = new XmlDocument();
        // With no resolver, external resources that the XML refers to are not fetched while it
        // loads.
        document.XmlResolver = null;
        document.LoadXml(xml);
        return FromXmlDocument(document);
    }

    public static AccessControlPolicy FromXmlDocument(XmlDocument document)
    {
        AccessControlPolicy policy = new AccessControlPolicy();
        List<Grant> grants = new List<Grant>();

        // The policy node is the named child of one of two wrapper elements, tried in order, or
        // else the document element itself. If a wrapper exists without that child, policyNode
        // stays null and the loop below throws.
        XmlNode policyNode = null;
        if (document.DocumentElement[ResourceLookup.GetString(8826)] != null)
        {
            policyNode = document.DocumentElement[ResourceLookup.GetString(8826)][ResourceLookup.GetString(8791)];
        }
        else if (document.DocumentElement[ResourceLookup.GetString(8739)] != null)
        {
            policyNode = document.DocumentElement[ResourceLookup.GetString(8739)][ResourceLookup.GetString(8791)];
        }
        else
        {
            policyNode = document.DocumentElement;
        }

        // Children that match neither name are skipped. A repeated Owner element overwrites the
        // earlier one.
        foreach (XmlNode child in policyNode.ChildNodes)
        {
            if ("Owner" == child.Name)
            {
                policy.Owner = Grantee.FromXml(child);
            }
            else if (ResourceLookup.GetString(8732) == child.Name)
            {
                foreach (XmlNode grantItem in child.ChildNodes)
                {
                    if (ResourceLookup.GetString(9706) == grantItem.Name)
                    {
                        grants.Add(Grant.FromXml(grantItem));
                    }
                }
            }
        }

        // Grants is always set, and is an empty array when no grant elements were found.
        policy.Grants = grants.ToArray();
        return policy;
    }

    /// <summary>
    /// function for serialization
    /// </summary>
    /// <returns>serialized string</returns>
    public string ToXml()
    {
        System.Text.StringBuilder xmlString = new System.Text.StringBuilder();

        xmlString.Append(ResourceLookup.GetString(9700));

        // owner info
        if (this.Owner != null)
        {
            xmlString.Append(ResourceLookup.GetString(9662));
            // Only the owner's Identifier is written; its DisplayName is not serialized.
            xmlString.AppendFormat(ResourceLookup.GetString(8389), this.Owner.Identifier);
            xmlString.Append(ResourceLookup.GetString(9654));
        }

        xmlString.Append(ResourceLookup.GetString(9615));

        // grants
        if (this.Grants != null)
        {
            foreach (Grant grant in this.Grants)
            {
                xmlString.Append(grant.ToXml());
            }
        }

        // ending
        xmlString.Append(ResourceLookup.GetString(9627));
        xmlString.Append(ResourceLookup.GetString(9572));

        return xmlString.ToString();
    }
}
