/*
 * Holds a tree of named settings in which each node carries either a string value or a list of
 * uniquely named children, and converts that tree to and from XML. A leaf is written as a
 * self-closing element with a Value attribute and a branch as an element wrapping its children.
 * ReadXml rebuilds the same shape by reading the first attribute or by recursing into child
 * elements. Typed property setters store the text form and raise Changed, while constructors and
 * direct RawValue writes do not.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Security;
using System.Text;
using System.Xml;

public class SettingNode
{

    #region Constructors

    private SettingNode()
    {
    }

    public SettingNode(string name, string value)
    {
        Name = name;
        RawValue = value;
    }

    public SettingNode(string name, bool value)
    {
        Name = name;
        RawValue = value.ToString();
    }

    public SettingNode(string name, int value)
    {
        Name = name;
        RawValue = value.ToString();
    }

    #endregion Constructors


    #region Methods

    /// <summary>
    /// Replaces any existing child of the same name, so names stay unique, and puts the new child
    /// at the end of the list. A child with a null or empty name is dropped without notice.
    /// </summary>
    public void AddChild(SettingNode child)
    {
        if (string.IsNullOrEmpty(child.Name))
            return;

        foreach (SettingNode node in children)
        {
            if (node.Name == child.Name)
            {
                children.Remove(node);
                // Leaving the loop right after Remove means the foreach never continues over the
                // list it just changed, which would throw.
                break;
            }
        }
        children.Add(child);
    }

    public SettingNode FindChild(string name)
    {
        foreach (SettingNode node in children)
        {
            if (name == node.Name)
                return node;
        }
        return null;
    }

    /// <summary>
    /// A non-empty value wins over children, so a node holding both is written as a leaf. A node
    /// with neither returns null, which StringBuilder.Append ignores, so empty nodes vanish from
    /// their parent's output.
    /// </summary>
    public string ToXml()
    {
        // Issue cannot allow empty tags
        if (!string.IsNullOrEmpty(RawValue))
            return string.Format("<{0} Value=\"{1}\" />", Name, SecurityElement.Escape(RawValue));

        if (children.Count > 0)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("<{0}>", Name);
            foreach (SettingNode node in children)
            {
                sb.Append(node.ToXml());
            }
            sb.AppendFormat("</{0}>", Name);
            return sb.ToString();
        }
        return null;
    }

    public void ReadXml(XmlNode xml)
    {
        if (xml == null)
            return;

        if (xml.Attributes != null && xml.Attributes.Count > 0)
        {
            // Only the first attribute is read, whatever its name, which lines up with the single
            // Value attribute that ToXml writes.
            RawValue = xml.Attributes[0].InnerText;
        } else
        {
            foreach (XmlNode xmlNode in xml.ChildNodes)
            {
                // Each child starts with a null value and is filled in by the recursive call. It
                // then goes through AddChild, so when an element name repeats, only the last one
                // is kept.
                SettingNode child = new SettingNode(xmlNode.Name, null);
                child.ReadXml(xmlNode);
                this.AddChild(child);
            }
        }
    }

    #endregion Methods


    #region Properties

    public string Value
    {
        get { return RawValue; }
        set
        {
            RawValue = value;
            this.OnChanged();
        }
    }

    public int IntValue
    {
        // The text is parsed on every read and throws if RawValue is null or not a valid integer,
        // e.g. "42" gives 42.
        get { return int.Parse(RawValue); }
        set
        {
            RawValue = value.ToString();
            this.OnChanged();
        }
    }

    public long LongValue
    {
        get { return long.Parse(RawValue); }
        set
        {
            RawValue = value.ToString();
            this.OnChanged();
        }
    }

    public bool BoolValue
    {
        get { return bool.Parse(RawValue); }
        set
        {
            RawValue = value.ToString();
            this.OnChanged();
        }
    }

    #endregion Properties

    // Other
    public delegate void ChangedHandler();

    private ChangedHandler changedHandlers;
    public string Name;

    public string RawValue;
    private List<SettingNode> children = new List<SettingNode>();

    public event ChangedHandler Changed
    {
        // Add and remove are synchronized on the instance, so subscribers that register at the
        // same time do not lose updates to the shared delegate.
        [MethodImpl(MethodImplOptions.Synchronized)]
        add { changedHandlers += value; }
        [MethodImpl(MethodImplOptions.Synchronized)]
        remove { changedHandlers -= value; }
    }

    #region Other

    private void OnChanged()
    {
        if (changedHandlers != null)
            changedHandlers();
    }

    #endregion Other
}
