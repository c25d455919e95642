/*
 * Models the subject of a grant and reads and writes its XML form. Setting Identifier always runs
 * DetectType, which compares the value with three StringTable entries. A match sets GranteeType to
 * 1, 2 or 3 and overwrites DisplayName; anything else sets type 0. ToXml chooses its builder from
 * that type, and the three subclasses only construct a Grantee with one of the three special
 * identifiers.
 */
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

public class Grantee {
    protected const string AuthenticatedUsersUri = "http://acs.amazonaws.com/groups/global/AuthenticatedUsers";
    protected const string AllUsersUri = "http://acs.amazonaws.com/groups/global/AllUsers";
    protected const string LogDeliveryUri = "http://acs.amazonaws.com/groups/s3/LogDelivery";
    public int GranteeType;
    private string identifier;
    public string DisplayName;

    public string Identifier {
        get {
            return identifier;
        }
        set {
            identifier = value;
            this.DetectType(value);
        }
    }

    public Grantee() {
    }

    public Grantee(string identifier) {
        // DisplayName is set before Identifier so that DetectType can replace it for a special
        // identifier; swapping the two lines would keep the raw identifier as the name.
        this.DisplayName = identifier;
        Identifier = identifier;
    }

    public static Grantee FromXml(XmlNode node) {
        Grantee grantee = new Grantee();
        XmlElement idElement = node[StringTable.Get(55483)];
        if (idElement != null)
            grantee.Identifier = idElement.InnerText;
        // When both child elements are present, the second one wins, because each assignment to
        // Identifier reruns DetectType.
        XmlNode uriNode = node[StringTable.Get(55487)];
        if (uriNode != null)
            grantee.Identifier = uriNode.InnerText;
        // This is read after the identifier, so a name element in the XML overrides any display
        // name that DetectType supplied.
        XmlNode nameNode = node[StringTable.Get(55474)];
        if (nameNode != null)
            grantee.DisplayName = nameNode.InnerText;
        return grantee;
    }

    public string ToXml() {
        if (this.GranteeType == 0)
            return this.BuildUserGranteeXml();
        return this.BuildTypedGranteeXml();
    }

    private string BuildUserGranteeXml() {
        Regex regex = new Regex(StringTable.Get(55374));
        string typeName, valueXml;
        // The identifier's match against the StringTable pattern decides both the type name and
        // the value fragment; a null Identifier makes IsMatch throw ArgumentNullException.
        if (regex.IsMatch(Identifier)) {
            typeName = StringTable.Get(55331);
            valueXml = string.Format(StringTable.Get(55753), Identifier);
        } else {
            typeName = StringTable.Get(55786);
            valueXml = string.Format(StringTable.Get(55800), Identifier);
        }
        StringBuilder builder = new StringBuilder();
        builder.Append(valueXml);
        builder.Append(StringTable.Get(55797));
        builder.AppendFormat(StringTable.Get(55680), typeName);
        return builder.ToString();
    }

    private string BuildTypedGranteeXml() {
        StringBuilder builder = new StringBuilder();
        builder.AppendFormat(StringTable.Get(55647), Identifier);
        builder.Append(StringTable.Get(55797));
        builder.Append(StringTable.Get(55662));
        return builder.ToString();
    }

    private void DetectType(string value) {
        if (value == StringTable.Get(55615)) {
            this.GranteeType = 1;
            this.DisplayName = StringTable.Get(55896);
        } else if (value == StringTable.Get(56057)) {
            this.GranteeType = 2;
            this.DisplayName = StringTable.Get(55916);
        } else if (value == StringTable.Get(55977)) {
            this.GranteeType = 3;
            this.DisplayName = StringTable.Get(55910);
        } else {
            // Any other value, null included, resets the type to 0 but leaves DisplayName
            // unchanged, so a grantee that moves off a special identifier keeps its old display
            // name.
            this.GranteeType = 0;
        }
    }
}

public class GroupUriGrantee : Grantee {
    public GroupUriGrantee() : base(StringTable.Get(55615)) {
    }
}

public class EmailAddressGrantee : Grantee {
    public EmailAddressGrantee() : base(StringTable.Get(56057)) {
    }
}

public class CanonicalUserGrantee : Grantee {
    public CanonicalUserGrantee() : base(StringTable.Get(55977)) {
    }
}
